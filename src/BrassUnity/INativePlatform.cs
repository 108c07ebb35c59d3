namespace BrassUnity
{
	/// <summary>
	/// The services of the phone platform the game runs on: sign-in, achievements, leaderboards,
	/// push notifications and the rating prompt.
	/// </summary>
	public interface INativePlatform
	{
		string PushNotificationDeviceId { get; }

		void Login();

		void RetriveDevicePushId();

		void ShowLeaderboards();

		void ShowRatePopup();

		void SubmitScore(string leaderboardId, int score);

		void UnlockAchievement(string achievementId);

		float GetAchievementPercentage(string achievementId);

		void IncrementAchievement(string achievementId, float percentage);
	}
}
