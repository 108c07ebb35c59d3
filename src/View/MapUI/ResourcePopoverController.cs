/*
 * Shows a popover for one building's resource. Assigning one of the four building properties fills
 * in the resource icon, the count, the region name and the owner avatar. It also records the
 * building slot's transform and local position, which are looked up in the scene by UIHelper's
 * path. Exactly one icon is active after each assignment. Assigning one property leaves the other
 * three building fields holding whatever they held before. Awake blanks the display and marks it
 * not visible. AnimateResourceCounterChange lowers the shown count by one with a spin animation. A
 * click raises ResourcePopoverClicked with this controller.
 */
using System;
using UnityEngine;
using BrassInternals;
using Holoville.HOTween;

namespace BrassUnity
{
    public class ResourcePopoverController : MonoBehaviour
    {
        /// <summary>
        /// The event starts with an empty delegate, so a click without subscribers does not throw.
        /// </summary>
        public event ResourcePopoverClickedHandler ResourcePopoverClicked = delegate { };
		public delegate void ResourcePopoverClickedHandler(ResourcePopoverController resourcePopover);

		tk2dTextMesh RegionName;
        GameObject CoalIcon;
        GameObject IronIcon;
		GameObject CottonIcon;
		GameObject PortIcon;
        /// <summary>
        /// Tracks the count currently displayed. The setters set it, and only
        /// AnimateResourceCounterChange lowers it.
        /// </summary>
        int Number;
        tk2dTextMesh NumberString;
        tk2dSpriteAnimator NumberAnimated01;

        tk2dSprite PlayerIcon;

        GameObject RotationAnchor;

        void Awake()
        {
            PrepareReferences();

			// The text, icons, spinner and avatar are cleared here, so a popover that has not been
			// given a building shows nothing.
			RegionName.text = String.Empty;
			CoalIcon.SetActive(false);
			IronIcon.SetActive(false);
			CottonIcon.SetActive(false);
			PortIcon.SetActive(false);
			NumberString.text = "0";
            NumberAnimated01.gameObject.SetActive(false);
            PlayerIcon.SetSprite("Transparent");
    
            IsVisible = false;
        }

        /// <summary>
        /// Assigning a mine shows its coal count. GameObject.Find must locate the slot object, or
        /// reading its transform throws.
        /// </summary>
        public CoalMine CoalMine
        {
            get
            {
                return coalMine;
            }
            set
            {
                coalMine = value;
                SetCoalNumber(coalMine.AvailableCoal);
                SetRegionName(coalMine.GetRegion().Name);
                SetPlayerIcon(coalMine.owner);
                GameObject industrySlotGameObject = GameObject.Find(UIHelper.GetGameObjectSearchPathForBuildingSlot(value.GetBuildingSlot()));
                IndustrySlot = industrySlotGameObject.transform;
                IndustrySlotLocalPosition = industrySlotGameObject.transform.localPosition;
            }
        }

        public IronWorks IronWorks
        {
            get
            {
                return ironWorks;
            }
            set
            {
                ironWorks = value;
                SetIronNumber(ironWorks.AvailableIron);
                SetRegionName(ironWorks.GetRegion().Name);
                SetPlayerIcon(ironWorks.owner);
                GameObject industrySlotGameObject = GameObject.Find(UIHelper.GetGameObjectSearchPathForBuildingSlot(value.GetBuildingSlot()));
                IndustrySlot = industrySlotGameObject.transform;
                IndustrySlotLocalPosition = industrySlotGameObject.transform.localPosition;
            }
        }

		public CottonMill CottonMill
		{
			get
			{
				return cottonMill;
			}
			set
			{
				cottonMill = value;
				// A cotton mill and a port always show a count of 1 rather than a stored amount.
				SetCottonNumber(1);
				SetRegionName(cottonMill.GetRegion().Name);
				SetPlayerIcon(cottonMill.owner);
				GameObject industrySlotGameObject = GameObject.Find(UIHelper.GetGameObjectSearchPathForBuildingSlot(value.GetBuildingSlot()));
				IndustrySlot = industrySlotGameObject.transform;
                IndustrySlotLocalPosition = industrySlotGameObject.transform.localPosition;
			}
		}

		public Port Port
		{
			get
			{
				return port;
			}
			set
			{
				port = value;
				SetPortNumber(1);
				SetRegionName(port.GetRegion().Name);
				SetPlayerIcon(port.owner);
				GameObject industrySlotGameObject = GameObject.Find(UIHelper.GetGameObjectSearchPathForBuildingSlot(value.GetBuildingSlot()));
				IndustrySlot = industrySlotGameObject.transform;
                IndustrySlotLocalPosition = industrySlotGameObject.transform.localPosition;
			}
		}

		public Transform IndustrySlot
		{
			get;
			private set;
		}

		/// <summary>
		/// Awake sets this to false and no shown code sets it otherwise, so it is for outside code
		/// to maintain.
		/// </summary>
		public bool IsVisible
		{
			get;
			set;
		}

        public Vector3 IndustrySlotLocalPosition
        {
            get;
            set;
        }

		CoalMine coalMine;
		IronWorks ironWorks;
		CottonMill cottonMill;
		Port port;

        /// <summary>
        /// The angle is in degrees around the z axis, and only RotationAnchor turns, not the Offset
        /// content.
        /// </summary>
        public void SetArrowRotation(float angle)
        {
            RotationAnchor.transform.localEulerAngles = new Vector3(0, 0, angle);
        }

        public void AnimateResourceCounterChange()
        {
            // This decrements and displays in one step; with Number at 3 the text becomes "2" and
            // Number holds 2.
            NumberString.text = string.Empty + (Number -= 1);
            NumberString.gameObject.SetActive(false);
            NumberAnimated01.gameObject.SetActive(true);
            NumberAnimated01.Play("NumberSpinx1");

            // Assigning the callback replaces any earlier one. When the spin ends the spinner is
            // hidden and the number object is moved down.
            NumberAnimated01.AnimationCompleted = (animator, clip) =>
            {
                NumberAnimated01.gameObject.SetActive(false);

                AnimationController.StartMoveObjectDownAnimation(NumberString.gameObject, () => { });
            };
        }

        public void StartBlinking()
        {
            // This acts on the first ButtonHighlightComponent found on this object or its
            // children.
            GetComponentInChildren<ButtonHighlightComponent>().StartBlinking();
        }

        public void StopBlinking()
        {
            GetComponentInChildren<ButtonHighlightComponent>().StopBlinking();
        }

        void OnResourcePopoverClicked()
        {
            ResourcePopoverClicked(this);
        }

        private void PrepareReferences()
        {
            // Every part except RotationAnchor lives under the "Offset" child, and a missing path
            // throws as soon as .gameObject or GetComponent is reached.
            CoalIcon = transform.Find("Offset/CoalIcon").gameObject;
            IronIcon = transform.Find("Offset/IronIcon").gameObject;
			CottonIcon = transform.Find("Offset/CottonIcon").gameObject;
			PortIcon = transform.Find("Offset/PortIcon").gameObject;        
            NumberString = transform.Find("Offset/Number").GetComponent<tk2dTextMesh>();
            NumberAnimated01 = transform.Find("Offset/NumberAnimated/NumberSpin01").GetComponent<tk2dSpriteAnimator>();
			RegionName = transform.Find("Offset/RegionName").GetComponent<tk2dTextMesh>();
            PlayerIcon = transform.Find("Offset/PlayerIcon").GetComponent<tk2dSprite>();
            RotationAnchor = transform.Find("RotationAnchor").gameObject;
        }
        

        /// <summary>
        /// Each of these four setters switches on exactly one icon and writes both the stored and
        /// the displayed count.
        /// </summary>
        void SetCoalNumber(int coalNumber)
        {
            Number = coalNumber;
            CoalIcon.SetActive(true);
            IronIcon.SetActive(false);
			CottonIcon.SetActive(false);
			PortIcon.SetActive(false);
            NumberString.text = string.Empty + coalNumber;
        }

        void SetIronNumber(int ironNumber)
        {
            Number = ironNumber;
            CoalIcon.SetActive(false);
            IronIcon.SetActive(true);
			CottonIcon.SetActive(false);
			PortIcon.SetActive(false);
            NumberString.text = string.Empty + ironNumber;
        }

		void SetCottonNumber(int cottonNumber)
		{
			Number = cottonNumber;
			CoalIcon.SetActive(false);
			IronIcon.SetActive(false);
			CottonIcon.SetActive(true);
			PortIcon.SetActive(false);
			NumberString.text = string.Empty + cottonNumber;
		}

		void SetPortNumber(int portNumber)
		{
			Number = portNumber;
			CoalIcon.SetActive(false);
			IronIcon.SetActive(false);
			CottonIcon.SetActive(false);
			PortIcon.SetActive(true);
			NumberString.text = string.Empty + portNumber;
		}

        void SetRegionName(string regionName)
        {
			RegionName.text = regionName;
        }

        void SetPlayerIcon(Player player)
        {
            PlayerIcon.SetSprite(UIHelper.GetPlayerAvatarImageName(player));
        }
    }
}
