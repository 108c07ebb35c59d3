namespace BrassInternals
{
	/// <summary>
	/// Something iron can be taken from: an iron works or a port (the iron market).
	/// </summary>
	public interface IIronSource
	{
		bool HasIron { get; }

		int IronPrice(int amount);
	}

	public interface IIronSourceInternal
	{
		void BurnIron();
	}
}
