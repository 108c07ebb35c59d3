/*
 * Stores two yes/no flags as PlayerPrefs integers, 1 for true and 0 for false. A key that was
 * never written reads as false, and each write is saved at once.
 */
using UnityEngine;

namespace BrassUnity
{
	/// <summary>
	/// What the player has already answered to the platform's questions, kept through PlayerPrefs.
	/// </summary>
	public static class NativePlatformSettings
	{
		private const string DidAskUserToAcceptPushKey = "DidAskUserToAcceptPush";
		private const string DidRateOrDeclineToRateTheAppKey = "DidRateOrDeclineToRateTheApp";

		public static bool DidAskUserToAcceptPush
		{
			get { return PlayerPrefs.GetInt(DidAskUserToAcceptPushKey, 0) == 1; }
			set { Set(DidAskUserToAcceptPushKey, value); }
		}

		public static bool DidRateOrDeclineToRateTheApp
		{
			get { return PlayerPrefs.GetInt(DidRateOrDeclineToRateTheAppKey, 0) == 1; }
			set { Set(DidRateOrDeclineToRateTheAppKey, value); }
		}

		private static void Set(string key, bool value)
		{
			PlayerPrefs.SetInt(key, value ? 1 : 0);
			// Writes to disk right away instead of waiting for Unity's own save of PlayerPrefs.
			PlayerPrefs.Save();
		}
	}
}
