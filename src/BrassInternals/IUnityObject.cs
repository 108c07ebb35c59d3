namespace BrassInternals
{
	/// <summary>
	/// A game object that has a counterpart in the Unity scene, found there by its UnityID.
	/// </summary>
	public interface IUnityObject
	{
		string UnityID { get; }
	}
}
