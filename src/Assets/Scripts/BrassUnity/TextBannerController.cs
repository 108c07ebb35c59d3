/*
 * Slides a text banner to local y 220 to show it and to y 768 to hide it. IsTextBannerVisible is
 * set only when a slide completes. Lock freezes the text, stops hiding and stops the flash pulse,
 * but showing still works. SwitchOrientation repositions the hidden banner relative to the
 * upper-center anchor.
 */
using UnityEngine;
using Holoville.HOTween;

namespace BrassUnity
{
	public class TextBannerController : MonoBehaviour
	{
		private GameObject Banner;
		private tk2dTextMesh Text;

		private bool isLocked;
		/// <summary>
		/// Computed and used only in SwitchOrientation.
		/// </summary>
		private float PopoupYLocalPosition { get; set; }

		private void Awake()
		{
			PrepareReferences();
			isLocked = false;
		}

		public bool IsTextBannerVisible { get; set; }

		public void ShowTextBanner()
		{
			// The flag is still false while the banner is sliding in, so a Hide during that slide
			// does nothing.
			if (!IsTextBannerVisible) {
				HOTween.To (Banner.transform, 
					GameUIProperties.TextBannerShowTime, 
					new TweenParms ()
				.Prop ("localPosition", new Vector3 (Banner.transform.localPosition.x, 220f, Banner.transform.localPosition.z), false)
					.Ease (EaseType.EaseInOutQuad)
					.OnComplete (ShowTextBannerComplete));
			}
		}

		public void HideTextBanner()
		{
			// A lock stops hiding but not showing.
			if (IsTextBannerVisible && !isLocked) {
				HOTween.To (Banner.transform, 
					GameUIProperties.TextBannerShowTime, 
					new TweenParms ()
				.Prop ("localPosition", new Vector3 (Banner.transform.localPosition.x, 768f, Banner.transform.localPosition.z), false)
					.Ease (EaseType.EaseInOutQuad)
					.OnComplete (HideTextBannerComplete));
			}
		}

		public void SetText(string textKey, string textSheet)
		{
			if(!isLocked)
				Text.text = Language.Get(textKey, textSheet); 
		}

		public void SetText(string text)
		{
			if(!isLocked)
				Text.text = text;
		}

		/// <summary>
		/// Pulses the banner up to the flash scale and back to 1, as two steps of one sequence.
		/// </summary>
		public void FlashTextBanner()
		{
			if (!isLocked) {
				Sequence sequence = new Sequence ();
				sequence.Append (HOTween.To (Banner.transform,
					GameUIProperties.TextBannerFlashTime,
					new TweenParms ()
						.Prop ("localScale", GameUIProperties.TextBannerFlashScale)
						.Ease (EaseType.EaseInOutQuad)));
				sequence.Append (HOTween.To (Banner.transform,
					GameUIProperties.TextBannerFlashTime,
					new TweenParms ()
						.Prop ("localScale", Vector3.one)
						.Ease (EaseType.EaseInOutQuad)));
				sequence.Play ();
			}
		}

		public void Lock()
		{
			isLocked = true;
		}

		public void Unlock()
		{
			isLocked = false;
		}

		public void SwitchOrientation()
		{
			GameObject ResourcePanel = GameObject.Find ("02. Anchor (UpperCenter)").gameObject; 
			float resourcePanelHeight = 32f;
			// The banner is placed 52 units (32 + 20) above the anchor's y. For example, an anchor
			// at y 300 gives 352. Only a hidden banner is moved.
			PopoupYLocalPosition = ResourcePanel.transform.localPosition.y + resourcePanelHeight + 20f;
			if (!IsTextBannerVisible) {
				Banner.transform.localPosition = new Vector3 (Banner.transform.localPosition.x, PopoupYLocalPosition,Banner.transform.localPosition.z);
			}
		}

		private void PrepareReferences()
		{
			Banner = gameObject.transform.Find("Banner").gameObject;
			Text = gameObject.transform.Find("Banner/Text").GetComponent<tk2dTextMesh>();
		}

		private void ShowTextBannerComplete()
		{
			IsTextBannerVisible = true;
		}

		private void HideTextBannerComplete()
		{
			IsTextBannerVisible = false;
		}
	}
}
