/*
 * Loops a start-menu demo in which coal and iron are delivered to a construction site that then
 * becomes a cotton mill. After startDelay, the coal icon tweens to the site plus iconsOffset and
 * vanishes. The iron icon then travels halfway while growing, pauses, and finishes the trip
 * shrinking back to normal size. The site is then swapped for the cotton mill, the coal mine flips
 * and then the iron works flips. After the flips, the scene is reset and the coal shipment starts
 * again without waiting for startDelay.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;

namespace BrassUnity
{
	public class CoalIronAnimation : MonoBehaviour
	{
		public GameObject coalMine;
		public GameObject ironWorks;
		public GameObject cottonMill;
		public GameObject constructionSite;
		public GameObject coal;
		public GameObject iron;

		public float startDelay;
		public Vector3 iconsOffset;
		
		AnimationController animationController;
		
		void Start ()
		{
			animationController = GameObject.Find ("01_UI").GetComponent<AnimationController> ();

			StartCoroutine (AnimationCoroutine ());
		}

		IEnumerator AnimationCoroutine()
		{
			SetupAnimation ();

			yield return new WaitForSeconds (startDelay);

			StartCoalShipment ();
		}

		private void SetupAnimation()
		{
			cottonMill.SetActive (false);
			coal.SetActive (false);
			iron.SetActive (false);
			constructionSite.SetActive (true);

			// The icons are put back at fixed start positions on every loop, so each delivery path
			// is the same.
			iron.transform.localPosition = new Vector3(250f, 0f, -0.1f);
			coal.transform.localPosition = new Vector3 (-250f, 50f, -0.1f);

			cottonMill.transform.Find ("IndustryGraphics").GetComponent<tk2dSprite> ().SetSprite ("Building_CottonMill_Map");
			coalMine.transform.Find ("IndustryGraphics").GetComponent<tk2dSprite> ().SetSprite ("Building_CoalMine_Map");
			ironWorks.transform.Find ("IndustryGraphics").GetComponent<tk2dSprite> ().SetSprite ("Building_IronWorks_Map");
		}

		private void StartCoalShipment()
		{
			coal.SetActive (true);

			HOTween.To (coal.transform, 
			           GameUIProperties.DeliverCoalDuration,
			           new TweenParms ()
			           .Prop ("localPosition", constructionSite.transform.localPosition + iconsOffset)
			           .Ease(EaseType.EaseInOutQuad)
			           .OnComplete(delegate {

						coal.SetActive (false);
						StartIronShipment ();
					}));
		}

		private void StartIronShipment()
		{
			iron.SetActive (true);

			Sequence s = new Sequence ();
			Vector3 targetPosition = constructionSite.transform.localPosition + iconsOffset;
			// The midpoint between the iron and the target. For example, starting at (250, 0,
			// -0.1) with a target of (0, 0, 0), it is (125, 0, -0.05).
			Vector3 goToBreakPosition = iron.transform.localPosition + (constructionSite.transform.localPosition + iconsOffset - iron.transform.localPosition) / 2f;
			s.Append (HOTween.To (iron.transform,
			        GameUIProperties.TakeIronDuration,
			        new TweenParms ()
			        .Prop ("localPosition", goToBreakPosition)
					.Prop ("localScale", new Vector3(2.5f, 2.5f, 1f))
			        .Ease(EaseType.EaseInOutQuad)));
			// The iron is held at the midpoint, enlarged, for the break duration before finishing
			// the trip.
			s.AppendInterval (GameUIProperties.DeliveryBreakDuration);
			s.Append (HOTween.To (iron.transform,
			        GameUIProperties.TakeIronDuration,
			        new TweenParms ()
			        .Prop ("localPosition", targetPosition)
			        .Prop ("localScale", Vector3.one)
			        .Ease(EaseType.EaseInOutQuad)
			        .OnComplete(delegate {

						iron.SetActive (false);
						BuildCottonMill ();
					})));
			s.Play ();
		}

		private void BuildCottonMill()
		{
			constructionSite.SetActive (false);
			cottonMill.SetActive (true);

			FlipIndustries ();
		}

		private void FlipIndustries()
		{
			if (coalMine != null) 
			{
				// The loop goes on only while both industries exist. If either is gone, the chain
				// stops after the flip before it.
				animationController.AnimateIndustryFlipped (4, 1, coalMine, null, null, delegate {
					if (ironWorks != null) {
						animationController.AnimateIndustryFlipped (3, 3, ironWorks, null, null, delegate {
							// The restart skips startDelay, so later loops follow straight on from
							// the flips.
							SetupAnimation ();
							StartCoalShipment();
						});
					}
				});
			}
		}
	}
}
