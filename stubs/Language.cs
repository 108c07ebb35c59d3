// Stand-in for the Language localisation plug-in (M2H Localization: global static Language, LanguageCode).
// No translation tables ship, so the language is English and Get gives the key back.
public enum LanguageCode
{
	EN
}

public static class Language
{
	public static string Get(string key, string sheetTitle)
	{
		return key;
	}

	public static LanguageCode CurrentLanguage()
	{
		return LanguageCode.EN;
	}
}
