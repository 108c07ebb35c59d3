using UnityEngine;

namespace BrassUnity
{
	/// <summary>
	/// Class to report events to Google Analytics
	/// </summary>
	/// <remarks>
	/// I tried implementing it as singleton, but I couldn't find how to have the finalizer call from the background thread.
	/// Everytime the finalizer was called it'd say:
	/// "Unity destroys objects from the finalizer thread. We will disable destroying behaviour in subthreads, but please fix your code"
	/// Therefore I used static classes instead
	/// </remarks>
	public class Analytics
	{
		private static GoogleAnalyticsV4 GA;

		/// <summary>
		/// This runs once, on the first use of the class. If "GAv4" is not in the scene at that
		/// moment, GA stays null and every call is a no-op for the rest of the run, even if the
		/// object appears later.
		/// </summary>
		static Analytics()
		{
			GameObject gaGo = GameObject.Find("GAv4");
			if (gaGo != null)
			{
				GA = gaGo.GetComponent<GoogleAnalyticsV4>();
			}
		}

		public static void LogEvent(string eventCategory, string eventAction)
		{
			// No label and a value of 0.
			LogEvent(eventCategory, eventAction, null, 0);
		}

		public static void LogEvent(string eventCategory, string eventAction, string eventLabel, long value = 0)
		{
			if (GA != null)
			{
				GA.LogEvent(eventCategory, eventAction, eventLabel, value);
			}
		}

		public static void LogScreen(string title)
		{
			if (GA != null)
			{
				GA.LogScreen(title);
			}
		}
	}
}
