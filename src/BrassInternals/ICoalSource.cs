namespace BrassInternals
{
	/// <summary>
	/// Something coal can be taken from: a coal mine or a port (the coal market).
	/// </summary>
	public interface ICoalSource
	{
		bool HasCoal { get; }

		int CoalPrice(int amount);
	}

	public interface ICoalSourceInternal
	{
		void BurnCoal();
	}
}
