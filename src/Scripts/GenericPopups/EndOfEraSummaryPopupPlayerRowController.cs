/*
 * Fills one row of the end-of-era table with a player's avatar and four VP figures, and can make
 * every element transparent and then fade it back in after a delay. Awake records the avatar and
 * text colors as set in the prefab, before anything hides them. FadeIn tweens back to those
 * recorded colors, so HideRow followed by FadeIn gives a fade from invisible to the original look.
 * Player must be assigned before UpdatePlayer is called.
 */
using BrassInternals;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;

namespace BrassUnity
{
    /// <summary>
    /// Controls the End-Of-Era-Summary Popup player rows in the table.
    /// </summary>
    public class EndOfEraSummaryPopupPlayerRowController : MonoBehaviour
    {
        // Properties.
        public Player Player { get; set; }

        // Decoration stuff.
        private Color avatarOriginalColor;
        /// <summary>
        /// Taken from totalVP only, and used as the fade-in target for all four text meshes.
        /// </summary>
        private Color textOriginalColor;
        /// <summary>
        /// Length in seconds of each color tween started by FadeIn.
        /// </summary>
        private readonly float fadeInDuration = 1f;

        // References.
        private tk2dSprite playerAvatar;
        private tk2dTextMesh buildingsVP;
        private tk2dTextMesh connectionsVP;
        private tk2dTextMesh moneyVP;
        private tk2dTextMesh totalVP;

        // ----------------------------------------------------------------------
        /// <summary>
        /// Awake.
        /// </summary>
        private void Awake()
        {
            PrepareReferences();

            // The colors must be captured before any HideRow call. Captured later, they would be
            // the transparent color, and FadeIn would fade to nothing.
            avatarOriginalColor = playerAvatar.color;
            textOriginalColor = totalVP.color;
        }

        /// <summary>
        /// Update player.
        /// </summary>
        public void UpdatePlayer()
        {
            // Set player avatar image.
            playerAvatar.SetSprite(
                UIHelper.GetPlayerAvatarImageName(Player)
            );

            // Set name as the player's name (just for easier debug).
            gameObject.name = Player.Name;

            // Updates the text in the table.
            buildingsVP.text = string.Empty + Player.VPIndustry;
            // Concatenating with string.Empty turns each integer into its text form.
            connectionsVP.text = string.Empty + Player.VPConnections;
            moneyVP.text = string.Empty + Player.VPCash;
            totalVP.text = string.Empty + Player.VP;
        }

        /// <summary>
        /// Hide row (all elements with 0 alpha).
        /// </summary>
        public void HideRow()
        {
            // White with zero alpha. The RGB values are replaced as well, so any original tint
            // only comes back through FadeIn.
            var invisibleColor = new Color(1f, 1f, 1f, 0f);
            playerAvatar.color = invisibleColor;
            buildingsVP.color = invisibleColor;
            connectionsVP.color = invisibleColor;
            moneyVP.color = invisibleColor;
            totalVP.color = invisibleColor;
        }


        /// <summary>
        /// Fade in row.
        /// </summary>
        /// <param name="delay"></param>
        public void FadeIn(float delay)
        {
            // The sequence waits for delay seconds, then runs a callback that starts five separate
            // tweens, each fadeInDuration seconds long.
            Sequence s = new Sequence();
            s.AppendInterval(delay);
            s.AppendCallback(new TweenDelegate.TweenCallback(() =>
            {
                // Each element tweens its color property to the value recorded in Awake.
                HOTween.To(playerAvatar, fadeInDuration, new TweenParms().Prop("color", avatarOriginalColor));
                HOTween.To(buildingsVP, fadeInDuration, new TweenParms().Prop("color", textOriginalColor));
                HOTween.To(connectionsVP, fadeInDuration, new TweenParms().Prop("color", textOriginalColor));
                HOTween.To(moneyVP, fadeInDuration, new TweenParms().Prop("color", textOriginalColor));
                HOTween.To(totalVP, fadeInDuration, new TweenParms().Prop("color", textOriginalColor));
            }));
            s.Play();
        }

        // ----------------------------------------------------------------------
        /// <summary>
        /// Prepare references.
        /// </summary>
        private void PrepareReferences()
        {
            // Children are found by exact name. A missing child makes GetComponent throw here,
            // inside Awake.
            playerAvatar = gameObject.transform.Find("PlayerAvatar").GetComponent<tk2dSprite>();
            buildingsVP = gameObject.transform.Find("BuildingsVP").GetComponent<tk2dTextMesh>();
            connectionsVP = gameObject.transform.Find("ConnectionsVP").GetComponent<tk2dTextMesh>();
            moneyVP = gameObject.transform.Find("MoneyVP").GetComponent<tk2dTextMesh>();
            totalVP = gameObject.transform.Find("TotalVP").GetComponent<tk2dTextMesh>();
        }
    }
}
