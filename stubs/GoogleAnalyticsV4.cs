// Stand-in for the Google Analytics for Unity plug-in (GoogleAnalyticsV4 component): nothing is sent anywhere;
// the hits are recorded in the order they are logged.
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
	internal readonly List<string> hits = new List<string>();

	public void LogScreen(string title)
	{
		hits.Add("screen\t" + title);
	}

	public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
	{
		hits.Add("event\t" + eventCategory + "\t" + eventAction + "\t" + eventLabel + "\t" + value);
	}
}
