namespace BrassUnity
{
	/// <summary>
	/// Popup shown while a connection to a host is being established.
	/// </summary>
	public class ConnectingView : GenericPopupController
	{
		public override void HidePopup()
		{
			// do not allow hide the connectin popup, because it will block input until the connection will be crashed by unreachable host.
			// the popup will be hiden after connection to host will be esteblished (in JoinOnlineGameCreateMenuExiting)
			IsPopupVisible = true;
			base.HidePopup();
		}
	}
}
