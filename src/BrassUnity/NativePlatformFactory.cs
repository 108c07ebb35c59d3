namespace BrassUnity
{
	public static class NativePlatformFactory
	{
		/// <summary>
		/// The platform services of the device the game runs on.
		/// </summary>
		public static INativePlatform CreateNativePlatform()
		{
			return new NativePlatform();
		}
	}
}
