namespace BrassUnity
{
	/// <summary>
	/// A popup that the Escape key closes, when it is the top-most one.
	/// </summary>
	public interface IKeyboardClosablePopup
	{
		void ClosePopupFromKeyboard();
	}
}
