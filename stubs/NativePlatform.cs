// Stand-in for the phone platform services behind BrassUnity.INativePlatform (Game Center / Google Play:
// sign-in, achievements, leaderboards, push notifications, the store's rating prompt). They are not rebuilt:
// here the player is never signed in and no device id for push is had; achievements and scores are kept in
// memory for this run, and the platform's own screens are only announced in the log.
using System.Collections.Generic;

namespace BrassUnity
{
	public class NativePlatform : INativePlatform
	{
		private readonly Dictionary<string, float> achievements = new Dictionary<string, float>();
		private readonly Dictionary<string, int> scores = new Dictionary<string, int>();

		public string PushNotificationDeviceId { get; private set; }

		public IDictionary<string, float> Achievements { get { return achievements; } }

		public IDictionary<string, int> Scores { get { return scores; } }

		public void Login()
		{
			Log.Debug("NativePlatform: no platform sign-in here");
		}

		public void RetriveDevicePushId()
		{
			NativePlatformSettings.DidAskUserToAcceptPush = true;
		}

		public void ShowLeaderboards()
		{
			Log.Debug("NativePlatform: leaderboards " + string.Join(", ", scores));
		}

		public void ShowRatePopup()
		{
			Log.Debug("NativePlatform: rating prompt");
			NativePlatformSettings.DidRateOrDeclineToRateTheApp = true;
		}

		public void SubmitScore(string leaderboardId, int score)
		{
			int best;
			if (!scores.TryGetValue(leaderboardId, out best) || score > best)
			{
				scores[leaderboardId] = score;
			}
		}

		public void UnlockAchievement(string achievementId)
		{
			achievements[achievementId] = 100f;
		}

		public float GetAchievementPercentage(string achievementId)
		{
			float percentage;
			return achievements.TryGetValue(achievementId, out percentage) ? percentage : 0f;
		}

		public void IncrementAchievement(string achievementId, float percentage)
		{
			achievements[achievementId] = System.Math.Min(100f, System.Math.Max(GetAchievementPercentage(achievementId), percentage));
		}
	}
}
