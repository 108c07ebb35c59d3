namespace BrassInternals
{
	/// <summary>
	/// The eras of the game, in order. Canal and Channel are one era under two names.
	/// </summary>
	public enum Periods
	{
		Canal = 0,
		Channel = Canal,
		Rail = 1,
		Endgame = 2
	}
}
