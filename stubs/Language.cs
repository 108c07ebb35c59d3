// Stand-in for the Language localisation plug-in (M2H Localization: global static Language, LanguageCode).
// The language is English: Get looks the key up in the sheet Resources/Languages/<sheet>.txt (KEY=text lines),
// read once per sheet; a key the sheet does not hold comes back as the key.
using System.Collections.Generic;

public enum LanguageCode
{
	EN
}

public static class Language
{
	private static readonly Dictionary<string, Dictionary<string, string>> sheets = new Dictionary<string, Dictionary<string, string>>();

	public static string Get(string key, string sheetTitle)
	{
		Dictionary<string, string> sheet;
		if (!sheets.TryGetValue(sheetTitle, out sheet))
		{
			sheet = new Dictionary<string, string>();
			UnityEngine.TextAsset asset = UnityEngine.Resources.Load<UnityEngine.TextAsset>("Languages/" + sheetTitle);
			foreach (string line in asset != null ? asset.text.Split('\n') : new string[0])
			{
				int equals = line.IndexOf('=');
				if (equals > 0)
				{
					sheet[line.Substring(0, equals)] = line.Substring(equals + 1).TrimEnd('\r');
				}
			}
			sheets[sheetTitle] = sheet;
		}
		string text;
		return sheet.TryGetValue(key, out text) ? text : key;
	}

	public static LanguageCode CurrentLanguage()
	{
		return LanguageCode.EN;
	}
}
