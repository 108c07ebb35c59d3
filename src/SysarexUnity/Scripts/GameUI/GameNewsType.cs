namespace BrassUnity
{
	/// <summary>
	/// The news a new-turn newspaper carries beside the turn (NONE and NO_INFO are one value: no news).
	/// </summary>
	public enum GameNewsType : int
	{
		NONE = 0,
		NO_INFO = NONE,
		FIRST_ROUND_CHANNEL_ERA_INFO = 1,
		FIRST_ROUND_RAIL_ERA_INFO = 2,
		LAST_TURN_IN_CHANNEL_PERIOD_INFO = 3,
		LAST_TURN_IN_RAIL_PERIOD_INFO = 4,
		LAST_TURN_TO_TAKE_A_LOAN_INFO = 5
	}
}
