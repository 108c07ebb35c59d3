/*
 * Plays the board and UI animations for game actions using HOTween sequences and tk2d sprites, and
 * hands control back through completion callbacks. Public entry points scroll the map with
 * BoardScrollController where needed, then chain smaller steps: flash a building's outline, move a
 * cloned or prefab icon along a path, pop a floating money, income or VP label, and update the
 * money summary. Each step starts the next from its callback, so an action's onComplete runs only
 * after the steps before it. Some sequences call onComplete partway through while the rest of the
 * animation keeps playing. Awake must run first, because it finds the money summary that the
 * confirm and loan methods update.
 */
namespace BrassUnity
{
    using BrassInternals;
    using Holoville.HOTween;
    using Holoville.HOTween.Core;
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using Action = System.Action;

    public class AnimationController : MonoBehaviour
    {
        /// <summary>
        /// Prefab spawned and moved along the map path for coal deliveries.
        /// </summary>
        public GameObject CoalIconPrefab;

        /// <summary>
        /// Prefab spawned for iron deliveries along a path and for deliveries from a building to
        /// the checklist.
        /// </summary>
        public GameObject IronIconPrefab;

        /// <summary>
        /// Prefab spawned and moved along the map path for cotton deliveries.
        /// </summary>
        public GameObject CottonIconPrefab;

        /// <summary>
        /// Prefab for the floating money label; AnimateObjectPop needs a tk2dTextMesh in its
        /// children to show any text.
        /// </summary>
        public GameObject MoneyChangePrefab;

        /// <summary>
        /// Prefab for the floating income label, filled with the signed income amount.
        /// </summary>
        public GameObject IncomeChangePrefab;

        /// <summary>
        /// Prefab for the floating VP label, used both by VP pops and by the repeating VP peek on
        /// connection icons.
        /// </summary>
        public GameObject VPChangePrefab;

        /// <summary>
        /// Played when a money label pops.
        /// </summary>
        public AudioClip MoneyPopSound;

        /// <summary>
        /// Played when an income label pops.
        /// </summary>
        public AudioClip IncomePopSound;

        /// <summary>
        /// Played when a VP label pops, unless the caller passes playSound false.
        /// </summary>
        public AudioClip VPPopSound;

        /// <summary>
        /// Played between the fade-out and fade-in halves of the turn-to-gold animation.
        /// </summary>
        public AudioClip BuildingFlipSound;

        private GameObject IronIcon;

        /// <summary>
        /// Found by name in Awake; the build, connect and loan confirmations send their money
        /// change to it after the pop.
        /// </summary>
        private MoneySummaryController MoneySummaryController;

        /// <summary>
        /// Runs before any Start, so the money summary reference exists before game code asks for
        /// an animation.
        /// </summary>
        void Awake()
        {
            this.PrepareReferences();
        }

        /// <summary>
        /// Flies a copy of a market icon to a board location in two legs, growing it to 2.5x at the
        /// midpoint, pausing, then shrinking back to normal size at the destination. When a
        /// destination slot is given, its outline is flashed before onComplete runs.
        /// </summary>
        public void AnimateDeliveryFromMarket(GameObject marketIconGameObject, Transform destination, Transform parent, BuildingSlot destinationBuildingSlot, Action onComplete)
        {
            // The original market icon stays in place; the copy starts at the same world position
            // and is activated in case the source is hidden.
            GameObject icon = Instantiate(marketIconGameObject, marketIconGameObject.transform.position, Quaternion.identity);
            icon.SetActive(true);
            // Setting transform.parent keeps the world position, so the copy does not jump when it
            // is put under the board parent, and local coordinates can be used below.
            icon.transform.parent = parent;

            Sequence sequence = new Sequence();
            // Midpoint in the parent's local space; for a start of (0,0) and a destination of
            // (200,100) the copy first moves to (100,50).
            Vector3 midPosition = icon.transform.localPosition + (destination.localPosition - icon.transform.localPosition) / 2;
            // The first leg keeps the copy's own depth; only the final leg snaps it to the shared
            // icon depth.
            midPosition.z = icon.transform.localPosition.z;
            sequence.Append(HOTween.To(icon.transform, GameUIProperties.MarketDeliveryDuration, new TweenParms().Prop("localPosition", midPosition).Prop("localScale", new Vector3(2.5f, 2.5f, 1f)).Ease(EaseType.EaseInOutQuad)));
            // Pause at the midpoint while the icon is enlarged, before the second leg starts.
            sequence.AppendInterval(GameUIProperties.DeliveryBreakDuration);
            Vector3 destinationPosition = destination.localPosition;
            destinationPosition.z = GameUIProperties.IconPositionZ;
            sequence.Append(HOTween.To(icon.transform, GameUIProperties.MarketDeliveryDuration, new TweenParms().Prop("localPosition", destinationPosition).Prop("localScale", Vector3.one).Ease(EaseType.EaseInOutQuad)));
            // The copy is removed before the highlight begins, so the slot flash plays without the
            // icon over it.
            sequence.AppendCallback(() =>
            {
                Destroy(icon);
                if (destinationBuildingSlot != null)
                {
                    // The slot is looked up by its UnityID path; onComplete waits for the outline
                    // to finish brightening, which happens before it fades again.
                    this.AnimateBuildingHighlight(GameObject.Find(destinationBuildingSlot.UnityID + "/IndustrySlot"), () =>
                    {
                        Destroy(icon);
                        onComplete();
                    });
                }
                else
                {
                    onComplete();
                }
            });

            sequence.Play();
        }

        /// <summary>
        /// Scrolls to the first path point, flashes the source building, moves a coal icon along
        /// the path, then flashes the destination building if one is given. The whole chain starts
        /// only when a source slot is given.
        /// </summary>
        public void AnimateDeliverCoal(BuildingSlot source, BuildingSlot destination, List<Transform> animationPath, Transform parent, BoardScrollController boardScrollController, Action onComplete)
        {
            if (source != null)
            {
                boardScrollController.ScrollMapToLocation(animationPath[0], () =>
                {
                    this.AnimateBuildingHighlight(GameObject.Find(source.UnityID + "/IndustrySlot"), () =>
                    {
                        // A path with fewer than two points skips the movement and goes straight
                        // to the destination highlight.
                        this.AnimateCoalDeliveryPath(animationPath, parent, boardScrollController, () =>
                        {
                            if (destination != null)
                            {
                                this.AnimateBuildingHighlight(GameObject.Find(destination.UnityID + "/IndustrySlot"), () =>
                                {
                                    onComplete();
                                });
                            }
                            else
                            {
                                onComplete();
                            }
                        });
                    });
                });
            }
        }

        /// <summary>
        /// Moves a coal icon from the first transform of the path through each later one in order.
        /// Each leg lasts DeliverCoalDuration, so a path of four points takes three legs.
        /// </summary>
        private void AnimateCoalDeliveryPath(List<Transform> animationPath, Transform parent, BoardScrollController boardScrollController, Action onComplete)
        {
            if (animationPath.Count > 1)
            {
                // A new coal icon, not a market copy, placed at the first waypoint at the shared
                // icon depth.
                GameObject icon = Instantiate(CoalIconPrefab);
                icon.transform.parent = parent;
                Vector3 startPosition = animationPath[0].localPosition;
                startPosition.z = GameUIProperties.IconPositionZ;
                icon.transform.localPosition = startPosition;

                Sequence sequence = new Sequence();
                // Index 0 is the start position, so the legs begin at index 1.
                for (int i = 1; i < animationPath.Count; i++)
                {
                    // Each callback needs its own copy of the index; a lambda that captured i
                    // would read it after the loop, when it equals Count and is out of range.
                    int closure = i;
                    // The camera scroll is started as a callback just before each leg and is not
                    // awaited, so map scrolling and icon movement overlap.
                    sequence.AppendCallback(() => { boardScrollController.ScrollMapToLocation(animationPath[closure]); });
                    Vector3 position = animationPath[i].localPosition;
                    position.z = GameUIProperties.IconPositionZ;
                    sequence.Append(HOTween.To(icon.transform, GameUIProperties.DeliverCoalDuration, new TweenParms().Prop("localPosition", position).Ease(EaseType.EaseInOutQuad)));
                }

                // The icon is removed before onComplete so the next step does not see it.
                sequence.AppendCallback(() =>
                {
                    Destroy(icon);
                    onComplete();
                });
                sequence.Play();
            }
            else
            {
                // With zero or one waypoint there is nowhere to move, so the caller continues at
                // once.
                onComplete();
            }
        }

        /// <summary>
        /// Same two-leg flight as AnimateDeliveryFromMarket, but in world space and without
        /// reparenting, for destinations on the checklist rather than on the board.
        /// </summary>
        public void AnimateDeliveryFromMarketToChecklist(GameObject marketIconGameObject, Transform destination, Action onComplete)
        {
            GameObject icon = Instantiate(marketIconGameObject, marketIconGameObject.transform.position, Quaternion.identity);
            icon.SetActive(true);

            var sequence = new Sequence();
            // World-space midpoint; both legs keep the copy's starting depth, so it is not pushed
            // behind or in front of the checklist.
            Vector3 midPosition = icon.transform.position + (destination.position - icon.transform.position) / 2;
            midPosition.z = icon.transform.position.z;
            sequence.Append(HOTween.To(icon.transform, GameUIProperties.MarketDeliveryDuration, new TweenParms().Prop("position", midPosition).Prop("localScale", new Vector3(2.5f, 2.5f, 1f)).Ease(EaseType.EaseInOutQuad)));
            sequence.AppendInterval(GameUIProperties.DeliveryBreakDuration);
            Vector3 destinationPosition = destination.position;
            destinationPosition.z = icon.transform.position.z;
            sequence.Append(HOTween.To(icon.transform, GameUIProperties.MarketDeliveryDuration, new TweenParms().Prop("position", destinationPosition).Prop("localScale", Vector3.one).Ease(EaseType.EaseInOutQuad)));
            sequence.AppendCallback(() =>
            {
                Destroy(icon);
                onComplete();
            });

            sequence.Play();
        }

        /// <summary>
        /// Iron version of the delivery chain: scroll to the start, flash the source, fly the iron
        /// icon, then flash the destination if any. It too starts only when a source slot is given.
        /// </summary>
        public void AnimateDeliverIron(BuildingSlot source, BuildingSlot destination, List<Transform> animationPath, Transform parent, BoardScrollController boardScrollController, Action onComplete)
        {
            if (source != null)
            {
                boardScrollController.ScrollMapToLocation(animationPath[0], () =>
                {
                    this.AnimateBuildingHighlight(GameObject.Find(source.UnityID + "/IndustrySlot"), () =>
                    {
                        this.AnimateIronDeliveryPath(animationPath, parent, boardScrollController, () =>
                        {
                            if (destination != null)
                            {
                                this.AnimateBuildingHighlight(GameObject.Find(destination.UnityID + "/IndustrySlot"), () =>
                                {
                                    onComplete();
                                });
                            }
                            else
                            {
                                onComplete();
                            }
                        });
                    });
                });
            }
        }

        /// <summary>
        /// Moves an iron icon from the first path point to the second, ignoring any later points.
        /// The icon grows to 2.5x at the midpoint, the map scrolls to the target, and only then
        /// does the second leg run.
        /// </summary>
        private void AnimateIronDeliveryPath(List<Transform> animationPath, Transform parent, BoardScrollController boardScrollController, Action onComplete)
        {
            if (animationPath.Count > 1)
            {
                GameObject icon = Instantiate(this.IronIconPrefab);
                icon.transform.parent = parent;
                Vector3 startPosition = animationPath[0].localPosition;
                startPosition.z = GameUIProperties.IconPositionZ;
                icon.transform.localPosition = startPosition;

                Sequence sequence = new Sequence();
                // Midpoint between path[0] and path[1]; for (0,0) and (80,-40) the icon first
                // moves to (40,-20).
                Vector3 midPosition = icon.transform.localPosition + (animationPath[1].localPosition - icon.transform.localPosition) / 2;
                midPosition.z = GameUIProperties.IconPositionZ;
                sequence.Append(HOTween.To(icon.transform, GameUIProperties.TakeIronDuration, new TweenParms().Prop("localPosition", midPosition).Prop("localScale", new Vector3(2.5f, 2.5f, 1f)).Ease(EaseType.EaseInOutQuad)));
                // The second leg is started inside the scroll callback rather than appended, so it
                // waits for the map to finish scrolling to path[1].
                sequence.AppendCallback(() =>
                {
                    boardScrollController.ScrollMapToLocation(animationPath[1], () =>
                    {
                        Vector3 destinationPosition = animationPath[1].localPosition;
                        destinationPosition.z = GameUIProperties.IconPositionZ;
                        // The second tween carries its own OnComplete, because it is not part of
                        // the sequence that was played.
                        HOTween.To(icon.transform, GameUIProperties.TakeIronDuration, new TweenParms().Prop("localPosition", destinationPosition).Prop("localScale", Vector3.one).Ease(EaseType.EaseInOutQuad).OnComplete(() =>
                        {
                            Destroy(icon);
                            onComplete();
                        }));
                    });
                });

                sequence.Play();
            }
            else
            {
                // Paths with fewer than two points give no target, so the caller continues at
                // once.
                onComplete();
            }
        }

        /// <summary>
        /// Scrolls to a source building, flashes its outline without waiting, and flies an iron
        /// icon from that building to a checklist position in world space. The icon grows at the
        /// midpoint and shrinks back on arrival.
        /// </summary>
        public void AnimateDeliveryToChecklist(Transform source, Transform destination, BoardScrollController boardScrollController, BuildingSlot sourceBuildingSlot, Action onComplete)
        {
            boardScrollController.ScrollMapToLocation(source, () =>
            {
                if (sourceBuildingSlot != null)
                {
                    // The highlight runs alongside the flight; its callback is empty, so nothing
                    // waits on it.
                    this.AnimateBuildingHighlight(GameObject.Find(sourceBuildingSlot.UnityID + "/IndustrySlot"), () =>
                    {
                    });
                }
                // The icon is not reparented, so it is placed and moved in world coordinates.
                GameObject icon = Instantiate(this.IronIconPrefab);
                Vector3 startPosition = source.position;
                startPosition.z = GameUIProperties.IconPositionZ;
                icon.transform.position = startPosition;

                Sequence sequence = new Sequence();
                // The flight's depth is taken from the destination, so both legs end at the
                // checklist's z.
                Vector3 midPosition = icon.transform.position + (destination.position - icon.transform.position) / 2;
                midPosition.z = destination.position.z;
                sequence.Append(HOTween.To(icon.transform, GameUIProperties.MarketDeliveryDuration, new TweenParms().Prop("position", midPosition).Prop("localScale", new Vector3(2.5f, 2.5f, 1f)).Ease(EaseType.EaseInOutQuad)));
                sequence.AppendInterval(GameUIProperties.DeliveryBreakDuration);
                Vector3 destinationPosition = destination.position;
                destinationPosition.z = destination.position.z;
                sequence.Append(HOTween.To(icon.transform, GameUIProperties.MarketDeliveryDuration, new TweenParms().Prop("position", destinationPosition).Prop("localScale", Vector3.one).Ease(EaseType.EaseInOutQuad)));
                sequence.AppendCallback(() =>
                {
                    Destroy(icon);
                    onComplete();
                });

                sequence.Play();
            });
        }

        /// <summary>
        /// Cotton version of the delivery chain: scroll, flash the source, fly the cotton icon
        /// along the path, then flash the destination if any. It too starts only when a source slot
        /// is given.
        /// </summary>
        public void AnimateDeliverCotton(BuildingSlot source, BuildingSlot destination, List<Transform> animationPath, Transform parent, BoardScrollController boardScrollController, Action onComplete)
        {
            if (source != null)
            {
                boardScrollController.ScrollMapToLocation(animationPath[0], () =>
                {
                    this.AnimateBuildingHighlight(GameObject.Find(source.UnityID + "/IndustrySlot"), () =>
                    {
                        this.AnimateCottonDeliveryPath(animationPath, parent, boardScrollController, () =>
                        {
                            if (destination != null)
                            {
                                this.AnimateBuildingHighlight(GameObject.Find(destination.UnityID + "/IndustrySlot"), () =>
                                {
                                    onComplete();
                                });
                            }
                            else
                            {
                                onComplete();
                            }
                        });
                    });
                });
            }
        }

        /// <summary>
        /// Moves a cotton icon through every waypoint after the first, scrolling the map to each
        /// one as its leg begins.
        /// </summary>
        private void AnimateCottonDeliveryPath(List<Transform> animationPath, Transform parent, BoardScrollController boardScrollController, Action onComplete)
        {
            if (animationPath.Count > 1)
            {
                GameObject icon = Instantiate(this.CottonIconPrefab);
                icon.transform.parent = parent;
                Vector3 startPosition = animationPath[0].localPosition;
                startPosition.z = GameUIProperties.IconPositionZ;
                icon.transform.localPosition = startPosition;

                Sequence sequence = new Sequence();
                for (int i = 1; i < animationPath.Count; i++)
                {
                    int closure = i;
                    sequence.AppendCallback(() => { boardScrollController.ScrollMapToLocation(animationPath[closure]); });
                    Vector3 position = animationPath[i].localPosition;
                    position.z = GameUIProperties.IconPositionZ;
                    // Cotton legs use the same per-leg duration as coal.
                    sequence.Append(HOTween.To(icon.transform, GameUIProperties.DeliverCoalDuration, new TweenParms().Prop("localPosition", position).Ease(EaseType.EaseInOutQuad)));
                }

                sequence.AppendCallback(() =>
                {
                    Destroy(icon);
                    onComplete();
                });
                sequence.Play();
            }
            else
            {
                onComplete();
            }
        }

        /// <summary>
        /// Waits one second and then calls onComplete. The tween moves the object to the position
        /// it already has, so nothing visible changes.
        /// </summary>
        public void AnimateDummyConfirmAction(Action onComplete)
        {
            HOTween.To(this.gameObject.transform, 1.0f, new TweenParms().Prop("localPosition", this.gameObject.transform.localPosition).OnComplete(() =>
            {
                onComplete();
            }));
        }

        /// <summary>
        /// Flashes the new building's outline, pops the cost as a negative money label, then
        /// applies the same change to the money summary. For a cost of 15 the label reads "£-15"
        /// and the summary changes by -15.
        /// </summary>
        public void AnimateConfirmBuildAction(int totalCost, GameObject buildingSlotGameObject, Action onComplete)
        {
            // Costs arrive positive and are negated so the pop and the summary both show a loss.
            totalCost *= -1;
            this.AnimateBuildingHighlight(buildingSlotGameObject, () =>
            {
                this.AnimateMoneyPop(totalCost, buildingSlotGameObject, () =>
                {
                    this.MoneySummaryController.AnimateMoneyUpdate(totalCost, onComplete);
                });
            });
        }

        /// <summary>
        /// Replaces a connection's look with the player's colour and then reports its cost and VP.
        /// onComplete runs mid-sequence, once the old icon and connection have faded, and
        /// onComplete2 runs after the money summary update at the very end.
        /// </summary>
        public void AnimateConfirmConnectAction(int totalCost, int vp, SpriteRenderer connectionSprite, Color playerColor, GameObject connectionIcon, GameObject popAnchor, Action onComplete, Action onComplete2)
        {
            totalCost *= -1;
            Sequence replaceAnimationSequence = new Sequence();
            // The icon shrink, bounce and fade takes 9+3+4+6 = 22 frames, and the old connection
            // fade adds 16 more.
            this.AppendConnectionIconFadeOutSequence(replaceAnimationSequence, connectionIcon);
            this.AppendOldConnectionFadeOutSequence(replaceAnimationSequence, connectionSprite, Color.white);
            // The connection icon is hidden here, after its animated copy has already been
            // destroyed.
            replaceAnimationSequence.AppendCallback(() =>
                {
                    onComplete();
                    connectionIcon.SetActive(false);
                }
            );
            // Adds 4 frames of wait plus a 42-frame window in which the player-colour tint fades
            // to white.
            this.AppendNewConnectionFadeInSequence(replaceAnimationSequence, connectionSprite, playerColor);
            replaceAnimationSequence.AppendCallback(() =>
                {
                    this.AnimateMoneyPop(totalCost, popAnchor, () =>
                    {
                        // A VP pop is shown only for positive VP; either way the money summary
                        // update comes last and carries onComplete2.
                        if (vp > 0)
                        {
                            this.AnimateVPPop(vp, popAnchor, () =>
                            {
                                this.MoneySummaryController.AnimateMoneyUpdate(totalCost, () =>
                                {
                                    onComplete2();
                                });
                            }, true);
                        }
                        else
                        {
                            this.MoneySummaryController.AnimateMoneyUpdate(totalCost, () =>
                            {
                                onComplete2();
                            });
                        }
                    });
                });
            replaceAnimationSequence.Play();
        }

        /// <summary>
        /// Appends a shrink-and-fade of a connection icon to an existing sequence, playing it on a
        /// copy so the original keeps its scale and colours. When the appended steps run, the
        /// original is hidden and the copy is destroyed at the end.
        /// </summary>
        public void AppendConnectionIconFadeOutSequence(Sequence sequence, GameObject icon)
        {
            Vector3 originalScale = icon.transform.localScale;
            // Scale steps: down to 79%, up to 107%, back to 100%, then down to 95% while fading.
            Vector3 scaleDown = 0.79f * originalScale;
            Vector3 scaleDownSmaller = 0.95f * originalScale;
            Vector3 scaleUp = 1.07f * originalScale;
            Color transparent = new Color(1, 1, 1, 0);
            // The copy is made now but stays inactive until the sequence reaches this step.
            GameObject iconCopy = Instantiate(icon, icon.transform.position, icon.transform.rotation);
            iconCopy.transform.parent = icon.transform.parent;
            iconCopy.SetActive(false);
            // The swap happens when the sequence reaches this point, not when the steps are
            // appended.
            sequence.AppendCallback(() =>
            {
                icon.SetActive(false);
                iconCopy.SetActive(true);
            });
            sequence.Append(HOTween.To(iconCopy.transform, 9 * GameUIProperties.FrameDuration, new TweenParms().Prop("localScale", scaleDown).Ease(EaseType.EaseOutCubic)));
            sequence.Append(HOTween.To(iconCopy.transform, 3 * GameUIProperties.FrameDuration, new TweenParms().Prop("localScale", scaleUp)));
            sequence.Append(HOTween.To(iconCopy.transform, 4 * GameUIProperties.FrameDuration, new TweenParms().Prop("localScale", originalScale)));
            // The child sprite fades start here but run outside the sequence; they take 6 frames,
            // the same as the final shrink appended after them, so the two finish together.
            sequence.AppendCallback(() =>
            {
                tk2dBaseSprite[] sprites = iconCopy.GetComponentsInChildren<tk2dBaseSprite>();
                foreach (tk2dBaseSprite sprite in sprites)
                {
                    HOTween.To(sprite, 6 * GameUIProperties.FrameDuration, new TweenParms().Prop("color", transparent));
                }
            });
            sequence.Append(HOTween.To(iconCopy.transform, 6 * GameUIProperties.FrameDuration, new TweenParms().Prop("localScale", scaleDownSmaller).Ease(EaseType.EaseOutCubic)));
            sequence.AppendCallback(() =>
            {
                Destroy(iconCopy);
            });
        }

        /// <summary>
        /// Appends a 16-frame tween that moves the connection highlight colour to transparent
        /// white, fading the current connection look through the highlighter wrapper.
        /// </summary>
        public void AppendOldConnectionFadeOutSequence(Sequence sequence, SpriteRenderer connectionSprite, Color playerColor)
        {
            SpriteRendererHighlighter connectionHighlighter = new SpriteRendererHighlighter(connectionSprite);
            Color transparentToBrighten = new Color(1, 1, 1, 0);
            sequence.Append(HOTween.To(connectionHighlighter, 16 * GameUIProperties.FrameDuration, new TweenParms().Prop("HighlightColor", transparentToBrighten).Ease(EaseType.EaseInCubic)));
        }

        /// <summary>
        /// Appends a 46-frame block: a 4-frame wait, then a tint that starts at the player colour
        /// and fades to white over 23 frames.
        /// </summary>
        public void AppendNewConnectionFadeInSequence(Sequence sequence, SpriteRenderer connectionSprite, Color playerColor)
        {
            sequence.AppendInterval(4 * GameUIProperties.FrameDuration);
            // The tint tween runs outside the sequence, started by this callback, so a new
            // highlighter is made at play time with its colour already set to the player colour.
            sequence.AppendCallback(() =>
            {
                HOTween.To(new SpriteRendererHighlighter(connectionSprite) { HighlightColor = playerColor }, 23 * GameUIProperties.FrameDuration, new TweenParms().Prop("HighlightColor", Color.white).Ease(EaseType.EaseOutCubic));
            });
            // Holds the sequence for 42 frames so later steps wait past the 23-frame tint.
            sequence.AppendInterval(42 * GameUIProperties.FrameDuration);
        }

        /// <summary>
        /// Appends a fade-in and pop of a connection icon: a copy fades its sprites in while
        /// growing to 130%, then shrinks back, after which the original is shown again and the copy
        /// destroyed.
        /// </summary>
        public void AppendConnectionIconFadeInSequence(Sequence sequence, GameObject icon)
        {
            // All setup happens at play time, so the icon's scale is read as it is then, not when
            // the step is appended.
            sequence.AppendCallback(() =>
            {
                Vector3 originalScale = icon.transform.localScale;
                Vector3 scaleUpSmaller = 1.3f * originalScale;
                Color transparent = new Color(1, 1, 1, 0);
                GameObject iconCopy = Instantiate(icon, icon.transform.position, icon.transform.rotation);
                iconCopy.transform.parent = icon.transform.parent;
                icon.SetActive(false);
                iconCopy.SetActive(true);
                // Each child sprite starts fully transparent; the one named "Background" fades to
                // black and every other one fades to white.
                tk2dBaseSprite[] sprites = iconCopy.GetComponentsInChildren<tk2dBaseSprite>();
                foreach (tk2dBaseSprite sprite in sprites)
                {
                    sprite.color = transparent;
                    HOTween.To(sprite, 5 * GameUIProperties.FrameDuration, new TweenParms().Prop("color", sprite.name == "Background" ? Color.black : Color.white));
                }
                // Growing takes 5 frames and shrinking back 12, chained through OnComplete outside
                // the sequence.
                HOTween.To(iconCopy.transform, 5 * GameUIProperties.FrameDuration, new TweenParms().Prop("localScale", scaleUpSmaller).Ease(EaseType.EaseInCubic).OnComplete(() =>
                {
                    HOTween.To(iconCopy.transform, 12 * GameUIProperties.FrameDuration, new TweenParms().Prop("localScale", originalScale).Ease(EaseType.EaseOutCubic).OnComplete(() =>
                    {
                        icon.SetActive(true);
                        Destroy(iconCopy);
                    }));
                }));
            });
            // Reserves the 5+12 = 17 frames of the pop so later steps in the sequence start after
            // it.
            sequence.AppendInterval(17 * GameUIProperties.FrameDuration);
        }

        /// <summary>
        /// Loans add money, so the amount is not negated: 30 pops as "£+30" and raises the summary
        /// by 30.
        /// </summary>
        public void AnimateConfirmLoanAction(int loanAmount, GameObject checklistConfirmButton, Action onComplete)
        {
            this.AnimateMoneyPop(loanAmount, checklistConfirmButton, () =>
            {
                this.MoneySummaryController.AnimateMoneyUpdate(loanAmount, onComplete);
            });
        }

        /// <summary>
        /// Scrolls to the resupply source and flies the market icons there without flashing the
        /// port first.
        /// </summary>
        public void AnimateResupplyCoalToMarket(BuildingSlot port, GameObject[] marketIcons, Transform source, BoardScrollController boardScrollController, Action onComplete)
        {
            boardScrollController.ScrollMapToLocation(source, () =>
            {
                GameObject portBuildingSlot = GameObject.Find(port.UnityID + "/IndustrySlot");
                this.AnimateResupplyToMarket(portBuildingSlot, marketIcons, source, onComplete);
            });
        }

        /// <summary>
        /// Scrolls to the source, flashes the port's outline, then flies the market icons; unlike
        /// the coal version, the flight waits for the flash.
        /// </summary>
        public void AnimateResupplyIronToMarket(BuildingSlot port, GameObject[] marketIcons, Transform source, BoardScrollController boardScrollController, Action onComplete)
        {
            boardScrollController.ScrollMapToLocation(source, () =>
            {
                GameObject portBuildingSlot = GameObject.Find(port.UnityID + "/IndustrySlot");
                this.AnimateBuildingHighlight(portBuildingSlot, () =>
                {
                    this.AnimateResupplyToMarket(portBuildingSlot, marketIcons, source, onComplete);
                });
            });
        }

        /// <summary>
        /// Flies one copy of each market icon from the source position to that icon's place on the
        /// market, one after another. Each copy takes two MarketDeliveryDuration legs plus a
        /// DeliveryBreakDuration pause, so three icons take three times that.
        /// </summary>
        private void AnimateResupplyToMarket(GameObject portBuildingSlot, GameObject[] marketIcons, Transform source, Action onComplete)
        {
            Debug.Log(source);
            GameObject[] icons = new GameObject[marketIcons.Length];
            Sequence sequence = new Sequence();
            for (int i = 0; i < marketIcons.Length; i++)
            {
                // All copies are created and shown at once, so the later ones wait at the source
                // until their turn in the sequence.
                GameObject icon = Instantiate(marketIcons[i], source.position, Quaternion.identity);
                var startingPos = icon.transform.position;
                // Each copy keeps its market icon's depth, so it ends level with the icon it lands
                // on.
                startingPos.z = marketIcons[i].transform.position.z;
                icon.transform.position = startingPos;
                icon.SetActive(true);
                icons[i] = icon;

                // World-space midpoint between the source and the market icon, where the copy
                // reaches 2.5x scale.
                Vector3 midPosition = icon.transform.position + (marketIcons[i].transform.position - icon.transform.position) / 2;
                midPosition.z = icon.transform.position.z;
                sequence.Append(HOTween.To(icon.transform, GameUIProperties.MarketDeliveryDuration, new TweenParms().Prop("position", midPosition).Prop("localScale", new Vector3(2.5f, 2.5f, 1f)).Ease(EaseType.EaseInOutQuad)));
                sequence.AppendInterval(GameUIProperties.DeliveryBreakDuration);
                Vector3 destinationPosition = marketIcons[i].transform.position;
                sequence.Append(HOTween.To(icon.transform, GameUIProperties.MarketDeliveryDuration, new TweenParms().Prop("position", destinationPosition).Prop("localScale", Vector3.one).Ease(EaseType.EaseInOutQuad)));
            }
            // onComplete runs first and the copies are destroyed right after in the same callback,
            // so the real market icons are shown under them.
            sequence.AppendCallback(() =>
            {
                onComplete();
                for (int i = 0; i < icons.Length; i++)
                {
                    Destroy(icons[i]);
                }
            });

            sequence.Play();
        }

        /// <summary>
        /// Scrolls to the building when a scroll controller is given, otherwise animates in place,
        /// then plays the flip with its income and VP pops.
        /// </summary>
        public void AnimateIndustryFlipped(int incomeAmount, int vpAmount, GameObject buildingSlotGameObject, List<KeyValuePair<GameObject, int>> playerConnectionsPopAnchorsAndVP, BoardScrollController boardScrollController, Action onComplete)
        {
            if (boardScrollController != null) {
                boardScrollController.ScrollMapToLocation(buildingSlotGameObject.transform, () =>
                {
                    this.AnimateIndustryFlippedPostScroll(incomeAmount, vpAmount, buildingSlotGameObject, playerConnectionsPopAnchorsAndVP, onComplete);
                });
            }
            else {
                this.AnimateIndustryFlippedPostScroll(incomeAmount, vpAmount, buildingSlotGameObject, playerConnectionsPopAnchorsAndVP, onComplete);
            }
        }

        /// <summary>
        /// Turns the building gold, then shows income, building VP and connection VP, choosing the
        /// chain by which amounts are nonzero. For income 2, VP 0 and two connections, "+2" pops
        /// first, then both connection VP labels pop together and onComplete follows the first one.
        /// </summary>
        private void AnimateIndustryFlippedPostScroll(int incomeAmount, int vpAmount, GameObject buildingSlotGameObject, List<KeyValuePair<GameObject, int>> playerConnectionsPopAnchorsAndVP, Action onComplete)
        {
            this.AnimateTurnGold(buildingSlotGameObject, () =>
            {
                // Income is popped without the outline flash, since the gold flip has just drawn
                // attention to the building.
                if (incomeAmount != 0)
                {
                    this.AnimateScoreIncomeForBuilding(incomeAmount, buildingSlotGameObject, () =>
                    {
                        // When the building has VP, its pop plays the sound and ends the chain,
                        // while the connection pops play silently alongside it.
                        if (vpAmount != 0)
                        {
                            this.AnimateScoreVPForBuilding(vpAmount, buildingSlotGameObject, onComplete, false, true);
                            this.AnimateScoreVPForConnections(playerConnectionsPopAnchorsAndVP, () => { }, false);
                        }
                        else
                        {
                            // With no building VP, the first connection pop plays the sound and
                            // carries onComplete.
                            this.AnimateScoreVPForConnections(playerConnectionsPopAnchorsAndVP, onComplete, true);
                        }
                    }, false);
                }
                else if (vpAmount != 0)
                {
                    this.AnimateScoreVPForBuilding(vpAmount, buildingSlotGameObject, onComplete, false, true);
                    this.AnimateScoreVPForConnections(playerConnectionsPopAnchorsAndVP, () => { }, false);
                }
                else
                {
                    this.AnimateScoreVPForConnections(playerConnectionsPopAnchorsAndVP, onComplete, true);
                }
            });
        }

        /// <summary>
        /// Runs the fade-out half, plays the flip sound, then runs the fade-in half, which swaps
        /// the sprite to its gold version.
        /// </summary>
        private void AnimateTurnGold(GameObject buildingSlotGameObject, Action onComplete)
        {
            // The slot must have children named "IndustryGraphics" and "IndustryGraphicsOutline"
            // with tk2d sprites.
            tk2dBaseSprite buildingSprite = buildingSlotGameObject.transform.Find("IndustryGraphics").GetComponent<tk2dBaseSprite>();
            
            tk2dBaseSprite highlightSprite = buildingSlotGameObject.transform.Find("IndustryGraphicsOutline").GetComponent<tk2dBaseSprite>();
            
            this.AnimateTurnToGoldFadeOut(buildingSprite, highlightSprite, () =>
                {
                    World.Instance.AudioController.PlaySound(BuildingFlipSound);
                    this.AnimateTurnToGoldFadeIn(buildingSprite, highlightSprite, onComplete);
                }
            );
        }

        /// <summary>
        /// Starts four sequences together: the building and outline each shrink to 90% and bounce
        /// back, the outline flashes white then clears, and the building's highlight brightens then
        /// clears. Only the last one calls onComplete, after 21+9+5+1 = 36 frames.
        /// </summary>
        private void AnimateTurnToGoldFadeOut(tk2dBaseSprite buildingSprite, tk2dBaseSprite highlightSprite, Action onComplete)
        {
            Vector3 originalScale = buildingSprite.transform.localScale;
            var scaleDownSmaller = 0.90f * originalScale;
            var bounceSequence = new Sequence();
            // Both bounces wait 15 frames, shrink over 6 and recover over 9, finishing at frame
            // 30.
            bounceSequence.AppendInterval(15 * GameUIProperties.FrameDuration);
            bounceSequence.Append(HOTween.To(buildingSprite.transform, 6 * GameUIProperties.FrameDuration, new TweenParms().Prop("localScale", scaleDownSmaller)));
            bounceSequence.Append(HOTween.To(buildingSprite.transform, 9 * GameUIProperties.FrameDuration, new TweenParms().Prop("localScale", originalScale).Ease(EaseType.EaseOutQuad)));
            bounceSequence.Play();

            Vector3 originalHighlightScale = highlightSprite.transform.localScale;
            var scaleDownHighlightSmaller = 0.90f * originalHighlightScale;
            var bounceHighlightSequence = new Sequence();
            bounceHighlightSequence.AppendInterval(15 * GameUIProperties.FrameDuration);
            bounceHighlightSequence.Append(HOTween.To(highlightSprite.transform, 6 * GameUIProperties.FrameDuration, new TweenParms().Prop("localScale", scaleDownHighlightSmaller)));
            bounceHighlightSequence.Append(HOTween.To(highlightSprite.transform, 9 * GameUIProperties.FrameDuration, new TweenParms().Prop("localScale", originalHighlightScale).Ease(EaseType.EaseOutQuad)));
            bounceHighlightSequence.Play();

            // The outline flash starts at frame 21, reaches white at 30 and is clear again at 35.
            Color highlightTransparent = new Color(1, 1, 1, 0);
            var highlightSequence = new Sequence();
            highlightSequence.AppendInterval(21 * GameUIProperties.FrameDuration);
            highlightSequence.Append(HOTween.To(highlightSprite, 9 * GameUIProperties.FrameDuration, new TweenParms().Prop("color", Color.white)));
            highlightSequence.Append(HOTween.To(highlightSprite, 5 * GameUIProperties.FrameDuration, new TweenParms().Prop("color", highlightTransparent)));
            highlightSequence.Play();
            
            // The highlighter wrapper brightens the building sprite toward white over the same
            // frames as the outline flash.
            tk2dHighlighter spriteHighlighter = new tk2dHighlighter(buildingSprite);
            var brightenstoUnbrighten = new Sequence();
            brightenstoUnbrighten.AppendInterval(21 * GameUIProperties.FrameDuration);
            brightenstoUnbrighten.Append(HOTween.To(spriteHighlighter, 9 * GameUIProperties.FrameDuration, new TweenParms().Prop("HighlightColor", Color.white)));
            brightenstoUnbrighten.Append(HOTween.To(spriteHighlighter, 5 * GameUIProperties.FrameDuration, new TweenParms().Prop("Color", highlightTransparent)));
            // The extra frame leaves one frame after both fades before the sprite swap.
            brightenstoUnbrighten.AppendInterval(GameUIProperties.FrameDuration);
            brightenstoUnbrighten.AppendCallback(() =>
                {
                    onComplete();
                }
            );
            brightenstoUnbrighten.Play();
        }

        /// <summary>
        /// Swaps the building sprite to its gold version and plays a grow-shrink-settle bounce on
        /// both sprites. onComplete runs when the building bounce ends after 4+6+20 = 30 frames.
        /// </summary>
        private void AnimateTurnToGoldFadeIn(tk2dBaseSprite buildingSprite, tk2dBaseSprite highlightSprite, Action onComplete)
        {
            // The gold sprite is found by appending "_Gold" to the current sprite's name, so a
            // sprite named "Mill" becomes "Mill_Gold"; the collection must contain that name.
            string initialSpriteName = buildingSprite.CurrentSprite.name;
            string goldSpriteName = initialSpriteName + "_Gold";
            buildingSprite.SetSprite(goldSpriteName);

            // Brings the building sprite back to plain white over 4 frames after the fade-out
            // tint.
            var baseFadeInSequence = new Sequence();
            baseFadeInSequence.Append(HOTween.To(buildingSprite, 4 * GameUIProperties.FrameDuration, new TweenParms().Prop("color", Color.white)));
            baseFadeInSequence.Play();

            // The outline shows white for 4 frames, holds 16, then clears over 4, 24 frames in
            // all.
            Color highlightTransparent = new Color(1, 1, 1, 0);
            var highlightSequence = new Sequence();
            highlightSequence.Append(HOTween.To(highlightSprite, 4 * GameUIProperties.FrameDuration, new TweenParms().Prop("color", Color.white)));
            highlightSequence.AppendInterval(16 * GameUIProperties.FrameDuration);
            highlightSequence.Append(HOTween.To(highlightSprite, 4 * GameUIProperties.FrameDuration, new TweenParms().Prop("color", highlightTransparent)));
            highlightSequence.Play();

            // Bounce to 110%, down to 90%, then back to the original scale; the outline and
            // building use the same timings.
            Vector3 originalHighlightScale = highlightSprite.transform.localScale;
            var scaleUpHighlightSmaller = 1.1f * originalHighlightScale;
            var scaleDownHighlightSmaller = 0.9f * originalHighlightScale;
            var bounceHighlightSequence = new Sequence();
            bounceHighlightSequence.Append(HOTween.To(highlightSprite.transform, 4 * GameUIProperties.FrameDuration, new TweenParms().Prop("localScale", scaleUpHighlightSmaller)));
            bounceHighlightSequence.Append(HOTween.To(highlightSprite.transform, 6 * GameUIProperties.FrameDuration, new TweenParms().Prop("localScale", scaleDownHighlightSmaller)));
            bounceHighlightSequence.Append(HOTween.To(highlightSprite.transform, 20 * GameUIProperties.FrameDuration, new TweenParms().Prop("localScale", originalHighlightScale)));
            bounceHighlightSequence.Play();

            Vector3 originalScale = buildingSprite.transform.localScale;
            var scaleUpSmaller = 1.1f * originalScale;
            var scaleDownSmaller = 0.9f * originalScale;
            var bounceSequence = new Sequence();
            bounceSequence.Append(HOTween.To(buildingSprite.transform, 4 * GameUIProperties.FrameDuration, new TweenParms().Prop("localScale", scaleUpSmaller)));
            bounceSequence.Append(HOTween.To(buildingSprite.transform, 6 * GameUIProperties.FrameDuration, new TweenParms().Prop("localScale", scaleDownSmaller)));
            bounceSequence.Append(HOTween.To(buildingSprite.transform, 20 * GameUIProperties.FrameDuration, new TweenParms().Prop("localScale", originalScale)));
            bounceSequence.AppendCallback(() =>
            {
                onComplete();
            });
            bounceSequence.Play();
        }

        /// <summary>
        /// Pops the income amount on the building, optionally after flashing its outline;
        /// onComplete runs when the pop ends.
        /// </summary>
        public void AnimateScoreIncomeForBuilding(int incomeAmount, GameObject buildingSlotGameObject, Action onComplete, bool enableHighlight = true)
        {
            if (enableHighlight)
            {
                this.AnimateBuildingHighlight(buildingSlotGameObject, () =>
                {
                    this.AnimateIncomePop(incomeAmount, buildingSlotGameObject, () =>
                    {
                        onComplete();
                    });
                });
            }
            else
            {
                this.AnimateIncomePop(incomeAmount, buildingSlotGameObject, () =>
                {
                    onComplete();
                });
            }
        }

        /// <summary>
        /// Pops a VP label on each given anchor at once, each with its own amount. Only the first
        /// pop may play the sound and only it calls onComplete; a null or empty list calls
        /// onComplete immediately.
        /// </summary>
        public void AnimateScoreVPForConnections(List<KeyValuePair<GameObject, int>> playerConnectionsPopAnchorsAndVP, Action onComplete, bool playSound)
        {
            if (playerConnectionsPopAnchorsAndVP == null || playerConnectionsPopAnchorsAndVP.Count == 0)
            {
                onComplete();
                return;
            }
            for (int i = 0; i < playerConnectionsPopAnchorsAndVP.Count; i++)
            {
                GameObject buildingSlotGameObject = playerConnectionsPopAnchorsAndVP[i].Key;
                int vpAmount = playerConnectionsPopAnchorsAndVP[i].Value;
                // All pops have the same length, so following the first is enough to know they
                // have all ended.
                if (i == 0)
                {
                    this.AnimateVPPop(vpAmount, buildingSlotGameObject, onComplete, playSound);
                }
                else
                {
                    this.AnimateVPPop(vpAmount, buildingSlotGameObject, () => { }, false);
                }
            }
        }

        /// <summary>
        /// Pops the building's VP, optionally after its outline flash, passing through the caller's
        /// sound choice.
        /// </summary>
        public void AnimateScoreVPForBuilding(int vpAmount, GameObject buildingSlotGameObject, Action onComplete, bool enableHighlight, bool playSound)
        {
            if (enableHighlight)
            {
                this.AnimateBuildingHighlight(buildingSlotGameObject, () =>
                {
                    this.AnimateVPPop(vpAmount, buildingSlotGameObject, onComplete, playSound);
                });
            }
            else
            {
                this.AnimateVPPop(vpAmount, buildingSlotGameObject, onComplete, playSound);
            }
        }

        /// <summary>
        /// Builds the money text with a pound sign and an explicit plus for gains: 5 gives "£+5",
        /// -12 gives "£-12" and 0 gives "£0".
        /// </summary>
        public void AnimateMoneyPop(int amount, GameObject buildingGameObject, Action onComplete)
        {
            GameObject objectToPop = Instantiate(MoneyChangePrefab);
            string textToAdd = "£";
            if (amount > 0)
            {
                textToAdd += "+";
            }
            textToAdd += amount;
            this.AnimateObjectPop(textToAdd, objectToPop, buildingGameObject, this.MoneyPopSound, onComplete);
        }

        /// <summary>
        /// Income text carries a plus for gains and no prefix otherwise: 3 gives "+3", -1 gives
        /// "-1".
        /// </summary>
        public void AnimateIncomePop(int amount, GameObject buildingGameObject, Action onComplete)
        {
            GameObject objectToPop = Instantiate(IncomeChangePrefab);
            string textToAdd = string.Empty;
            if (amount > 0)
            {
                textToAdd += "+";
            }
            textToAdd += amount;
            this.AnimateObjectPop(textToAdd, objectToPop, buildingGameObject, this.IncomePopSound, onComplete);
        }

        /// <summary>
        /// VP text uses a leading space instead of a plus for zero or less: 4 gives "+4", 0 gives "
        /// 0". Without sound a null clip is passed to the audio controller.
        /// </summary>
        public void AnimateVPPop(int amount, GameObject buildingGameObject, Action onComplete, bool playSound = true)
        {
            GameObject objectToPop = Instantiate(VPChangePrefab);
            string textToAdd = string.Empty;
            if (amount > 0)
            {
                textToAdd += "+";
            }
            else
            {
                textToAdd += " ";
            }
            textToAdd += amount;
            this.AnimateObjectPop(textToAdd, objectToPop, buildingGameObject, playSound ? this.VPPopSound : null, onComplete);
        }

        /// <summary>
        /// Shows a faint VP range over a connection icon while the icon itself fades out, then
        /// repeats for as long as playAgain returns true. Equal amounts show as "  5"; different
        /// ones as "3-5".
        /// </summary>
        public void AnimateVPPeek(int amount, int maxAmount, GameObject connectionHighlightIcon, Func<bool> playAgain, float delay = 0)
        {
            if (connectionHighlightIcon == null)
            {
                return;
            }
            tk2dBaseSprite connectionHighlightIconSprite = connectionHighlightIcon.GetComponent<tk2dBaseSprite>();
            // If the icon's sprite is already tweening, a peek is still playing on it and this
            // call does nothing, which stops overlapping labels.
            if (!HOTween.IsTweening(connectionHighlightIconSprite))
            {
                GameObject vpChange = Instantiate(VPChangePrefab);
                vpChange.transform.parent = connectionHighlightIcon.transform.parent;
                vpChange.transform.localPosition = connectionHighlightIcon.transform.localPosition;
                // The label is placed on the icon in its parent's space at 40% size.
                vpChange.transform.localScale = 0.4f * Vector3.one;
                tk2dTextMesh textMesh = vpChange.GetComponentInChildren<tk2dTextMesh>();
                tk2dBaseSprite vpPointSprite = vpChange.GetComponentInChildren<tk2dBaseSprite>();
                // Without a text mesh and a sprite the label cannot be shown, so the instance is
                // removed at once and no peek runs.
                if (textMesh == null || vpPointSprite == null)
                {
                    DestroyImmediate(vpChange);
                    return;
                }
                textMesh.color = GameUIProperties.NormalTextColor;
                vpPointSprite.color = GameUIProperties.NormalTextColor;
                string stringToSet = string.Empty;
                if (amount == maxAmount)
                {
                    stringToSet += "  " + amount;
                }
                else
                {
                    stringToSet += amount;
                    stringToSet += "-";
                    stringToSet += maxAmount;
                }
                textMesh.text = stringToSet;
                
                // Each colour is kept with a fully transparent copy, so tweens can fade to alpha 0
                // and back to the stored colour.
                Color textColor = textMesh.color;
                Color textColorHighlighted = textColor;
                textColorHighlighted.a = 0;

                Color vpPointColor = vpPointSprite.color;
                Color vpPointColorHighlighted = vpPointColor;
                vpPointColorHighlighted.a = 0;

                Color source = connectionHighlightIconSprite.color;
                var sourceHighlighted = source;
                sourceHighlighted.a = 0;

                // The label starts invisible and fades in during the text and sprite sequences.
                textMesh.color = textColorHighlighted;
                vpPointSprite.color = vpPointColorHighlighted;

                // Text and VP sprite: wait delay plus 10 frames, fade in over 10, hold 20, fade
                // out over 10, ending at delay plus 50 frames.
                Sequence sequenceText = new Sequence();
                sequenceText.AppendInterval(delay);
                sequenceText.AppendInterval(10 * GameUIProperties.FrameDuration);
                sequenceText.Append(HOTween.To(textMesh, 10 * GameUIProperties.FrameDuration, new TweenParms().Prop("color", textColor)));
                sequenceText.AppendInterval(20 * GameUIProperties.FrameDuration);
                sequenceText.Append(HOTween.To(textMesh, 10 * GameUIProperties.FrameDuration, new TweenParms().Prop("color", textColorHighlighted)));

                Sequence sequenceSprite = new Sequence();
                sequenceSprite.AppendInterval(delay);
                sequenceSprite.AppendInterval(10 * GameUIProperties.FrameDuration);
                sequenceSprite.Append(HOTween.To(vpPointSprite, 10 * GameUIProperties.FrameDuration, new TweenParms().Prop("color", vpPointColor)));
                sequenceSprite.AppendInterval(20 * GameUIProperties.FrameDuration);
                sequenceSprite.Append(HOTween.To(vpPointSprite, 10 * GameUIProperties.FrameDuration, new TweenParms().Prop("color", vpPointColorHighlighted)));

                // The icon fades out over the first 10 frames, stays hidden for 40 and fades back
                // over 10, so it is hidden while the label shows.
                Sequence iconSpriteSequence = new Sequence();
                iconSpriteSequence.AppendInterval(delay);
                iconSpriteSequence.Append(HOTween.To(connectionHighlightIconSprite, 10 * GameUIProperties.FrameDuration, new TweenParms().Prop("color", sourceHighlighted)));
                iconSpriteSequence.AppendInterval(40 * GameUIProperties.FrameDuration);
                iconSpriteSequence.Append(HOTween.To(connectionHighlightIconSprite, 10 * GameUIProperties.FrameDuration, new TweenParms().Prop("color", source)));

                // The label is destroyed once it has faded, and the next check comes 2 seconds
                // later.
                sequenceSprite.AppendCallback(() =>
                {
                    Destroy(vpChange);
                });
                sequenceSprite.AppendInterval(2.0f);
                sequenceSprite.AppendCallback(() =>
                {
                    // playAgain is checked each round, so the caller stops the loop by making it
                    // return false.
                    if (playAgain())
                    {
                        // Stopping the icon sequence first ends any icon tween that is still
                        // running, so the IsTweening check in the next call does not skip the
                        // replay. Later rounds use no delay.
                        iconSpriteSequence.Kill();
                        this.AnimateVPPeek(amount, maxAmount, connectionHighlightIcon, playAgain, 0);
                    }
                });

                sequenceText.Play();
                sequenceSprite.Play();
                iconSpriteSequence.Play();
            }
        }

        /// <summary>
        /// Brightens the building toward white over 28 frames, fades it to transparent over 30,
        /// calls onComplete, then restores the sprite's original colour over another 30 frames.
        /// </summary>
        public void AnimateBuildingRetirement(GameObject buildingSlotGameObject, Action onComplete)
        {
            Sequence buildingRetireSequence = new Sequence();
            tk2dBaseSprite buildingSprite = buildingSlotGameObject.transform.Find("IndustryGraphics").GetComponent<tk2dBaseSprite>();
            Color original = buildingSprite.color;
            Color toFadeOut = new Color(0, 0, 0, 0);
            tk2dHighlighter buildingHighlighter = new tk2dHighlighter(buildingSprite);
            // The tweens go through a highlighter wrapper, while the final restore works on the
            // sprite's own colour.
            buildingRetireSequence.Append(HOTween.To(buildingHighlighter, 28 * GameUIProperties.FrameDuration, new TweenParms().Prop("HighlightColor", Color.white).Ease(EaseType.EaseInCubic)));
            buildingRetireSequence.Append(HOTween.To(buildingHighlighter, 30 * GameUIProperties.FrameDuration, new TweenParms().Prop("Color", toFadeOut).Ease(EaseType.EaseOutCubic)));
            // Callers continue once the building has vanished; the restore that follows returns
            // the slot sprite to its first colour.
            buildingRetireSequence.AppendCallback(() =>
            {
                onComplete();
            });
            buildingRetireSequence.Append(HOTween.To(buildingSprite, 30 * GameUIProperties.FrameDuration, new TweenParms().Prop("color", original).Ease(EaseType.EaseInCubic)));
            buildingRetireSequence.Play();
        }

        /// <summary>
        /// Waits 60 frames, fades the connection's highlight to transparent black over 30, calls
        /// onComplete, then resets the highlight to white almost at once.
        /// </summary>
        public void AnimateConnectionRetirement(GameObject connectionObject, Action onComplete)
        {
            Sequence connectionRetireSequence = new Sequence();
            SpriteRenderer connection = connectionObject.GetComponent<SpriteRenderer>();
            // The material colour is read here but no tween uses it.
            Color original = connection.material.color;
            Color toFadeOut = new Color(0, 0, 0, 0);
            SpriteRendererHighlighter connectionHiglighter = new SpriteRendererHighlighter(connection);
            connectionRetireSequence.AppendInterval(60 * GameUIProperties.FrameDuration);
            connectionRetireSequence.Append(HOTween.To(connectionHiglighter, 30 * GameUIProperties.FrameDuration, new TweenParms().Prop("HighlightColor", toFadeOut).Ease(EaseType.EaseOutCubic)));
            connectionRetireSequence.AppendCallback(() =>
            {
                onComplete();
            });
            // A tiny fraction of a frame makes the reset effectively immediate, after callers have
            // been told the connection is gone.
            connectionRetireSequence.Append(HOTween.To(connectionHiglighter, 0.01f * GameUIProperties.FrameDuration, new TweenParms().Prop("HighlightColor", Color.white).Ease(EaseType.EaseInCubic)));
            connectionRetireSequence.Play();
        }

        /// <summary>
        /// Shows the cotton market, updates the tracks one second later, hides the markets after
        /// another second, and calls onComplete after a third, three seconds in all.
        /// </summary>
        public void AnimateMarketRefill(MarketsController marketsController, Action onComplete)
        {
            marketsController.ShowCottonTab();
            Sequence sequence = new Sequence();
            sequence.AppendInterval(1.0f);
            sequence.AppendCallback(() => marketsController.UpdateTracks());
            sequence.AppendInterval(1.0f);
            sequence.AppendCallback(() => marketsController.HideMarkets());
            sequence.AppendInterval(1.0f);
            sequence.AppendCallback(() =>
            {
                onComplete();
            });
            sequence.Play();
        }

        /// <summary>
        /// Makes an inactive object appear with a small bump: down 8 units over one frame, back up
        /// 8 over four, ending where it started. Objects that are already active skip the bump and
        /// onComplete runs at once.
        /// </summary>
        public static void StartMoveObjectDownAnimation(GameObject gameObject, Action onComplete)
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
                Sequence seq = new Sequence(new SequenceParms().OnComplete(() => onComplete()));
                // The true flag makes the positions relative, so both moves are offsets from the
                // current position.
                seq.Append(HOTween.To(gameObject.transform, 1 * GameUIProperties.FrameDuration, new TweenParms().Prop("localPosition", new Vector3(0, -8, 0), true).Ease(EaseType.Linear)));
                seq.Append(HOTween.To(gameObject.transform, 4 * GameUIProperties.FrameDuration, new TweenParms().Prop("localPosition", new Vector3(0, 8, 0), true).Ease(EaseType.Linear)));
                seq.Play();
            }
            else
            {
                onComplete();
            }
        }

        /// <summary>
        /// Finds the "MoneySummary" object by name; when it is missing, the money summary
        /// controller stays null.
        /// </summary>
        private void PrepareReferences()
        {
            GameObject moneySummaryGameObject = GameObject.Find("MoneySummary");
            if (moneySummaryGameObject != null)
            {
                this.MoneySummaryController = moneySummaryGameObject.GetComponent<MoneySummaryController>();
            }
        }

        /// <summary>
        /// Flashes a building slot's outline: it starts transparent, brightens to white over 14
        /// frames, calls onComplete, then fades out over 29 frames. Callers continue while the fade
        /// is still playing.
        /// </summary>
        private void AnimateBuildingHighlight(GameObject buildingSlotGameObject, Action onComplete)
        {
            tk2dSprite buildingHighlightSprite = buildingSlotGameObject.transform.Find("IndustryGraphicsOutline").GetComponent<tk2dSprite>();
            // Starting from transparent gives every flash the same look, whatever state an earlier
            // flash left.
            buildingHighlightSprite.color = GameUIProperties.TransparentColor;
            var brightenstoUnbrighten = new Sequence();
            brightenstoUnbrighten.Append(HOTween.To(buildingHighlightSprite, GameUIProperties.FrameDuration * 14, new TweenParms().Prop("color", Color.white, false).Ease(EaseType.EaseOutCubic)));
            brightenstoUnbrighten.AppendCallback(() =>
                {
                    onComplete();
                }
            );
            brightenstoUnbrighten.Append(HOTween.To(buildingHighlightSprite, GameUIProperties.FrameDuration * 29, new TweenParms().Prop("color", new Color(1, 1, 1, 0), false).Ease(EaseType.EaseInSine)));
            brightenstoUnbrighten.Play();
        }

        /// <summary>
        /// Floats a text label up from a building while it grows and fades in, then destroys it.
        /// onComplete runs when the sequence ends, after the destroy callback; if the object or its
        /// text mesh is missing, onComplete runs at once.
        /// </summary>
        private void AnimateObjectPop(string text, GameObject objectToPop, GameObject buildingGameObject, AudioClip audioClip, Action onComplete)
        {
            if (objectToPop == null)
            {
                onComplete();
                return;
            }
            // The label is parented to the building, starts just in front of it at local z -10,
            // and starts at zero scale.
            objectToPop.transform.parent = buildingGameObject.transform;
            objectToPop.transform.localPosition = new Vector3(0, 0, -10);
            objectToPop.transform.localScale = Vector3.zero;
            tk2dTextMesh textMesh = objectToPop.GetComponentInChildren<tk2dTextMesh>();
            if (textMesh == null)
            {
                onComplete();
                return;
            }
            textMesh.text = text;
            // The text starts hidden and fades to white over the same 7 frames as the scale-up.
            textMesh.color = GameUIProperties.TransparentColor;
            World.Instance.AudioController.PlaySound(audioClip);
            // The completion handler belongs to the movement sequence, so it fires after the last
            // move and the destroy.
            Sequence objectPop = new Sequence(new SequenceParms().OnComplete(() => onComplete()));
            // Relative moves of 100 up over 7 frames, 24 over 17 and 118 over 4, 242 units over 28
            // frames in all.
            objectPop.Append(HOTween.To(objectToPop.transform, GameUIProperties.FrameDuration * 7, new TweenParms().Prop("localPosition", new Vector3(0, 100, 0), true).Ease(EaseType.Linear)));
            objectPop.Append(HOTween.To(objectToPop.transform, GameUIProperties.FrameDuration * 17, new TweenParms().Prop("localPosition", new Vector3(0, 24, 0), true).Ease(EaseType.Linear)));
            objectPop.Append(HOTween.To(objectToPop.transform, GameUIProperties.FrameDuration * 4, new TweenParms().Prop("localPosition", new Vector3(0, 118, 0), true).Ease(EaseType.Linear)));
            objectPop.AppendCallback(() =>
                {
                    Destroy(objectToPop);
                }
            );
            objectPop.Play();

            // Scaling runs in its own sequence alongside the movement, so it does not delay
            // onComplete.
            Vector3 scaleUp = Vector3.one;
            Sequence objectScale = new Sequence();
            objectScale.Append(HOTween.To(objectToPop.transform, GameUIProperties.FrameDuration * 7, new TweenParms().Prop("localScale", scaleUp, false).Ease(EaseType.EaseOutQuad)));
            objectScale.Play();

            Color textColor = Color.white;
            Sequence textFade = new Sequence();
            textFade.Append(HOTween.To(textMesh, GameUIProperties.FrameDuration * 7, new TweenParms().Prop("color", textColor, false).Ease(EaseType.EaseInOutSine)));
            textFade.Play();
        }

        /// <summary>
        /// Fades the first tk2dSprite under the target from transparent to full alpha, keeping its
        /// RGB; with no such sprite the callback runs at once.
        /// </summary>
        public void SpriteFadeIn(GameObject target, float duration, TweenDelegate.TweenCallback callback)
        {
            tk2dSprite sprite = target.GetComponentInChildren<tk2dSprite>();
            if (sprite != null) {
                Color newColor = sprite.color;
                // Alpha is forced to 0 first, so the fade always starts from invisible.
                newColor.a = 0;
                sprite.color = newColor;
                Color endColor = newColor;
                endColor.a = 1;
                HOTween.To(sprite, duration, new TweenParms().Prop("color", endColor).OnComplete(callback));
            }
            else {
                callback();
            }
        }

        /// <summary>
        /// Fades the first tk2dSprite under the target from its current alpha to 0; with no such
        /// sprite the callback runs at once.
        /// </summary>
        public void SpriteFadeOut(GameObject target, float duration, TweenDelegate.TweenCallback callback)
        {
            tk2dSprite sprite = target.GetComponentInChildren<tk2dSprite>();
            if (sprite != null) {
                Color newColor = sprite.color;
                newColor.a = 0;
                HOTween.To(sprite, duration, new TweenParms().Prop("color", newColor).OnComplete(callback));
            }
            else {
                callback();
            }
        }

        /// <summary>
        /// Makes the first tk2dSprite under the target fully opaque at once; does nothing if there
        /// is none.
        /// </summary>
        public void SpriteShow(GameObject target)
        {
            tk2dSprite sprite = target.GetComponentInChildren<tk2dSprite>();
            if (sprite != null) {
                Color newColor = sprite.color;
                newColor.a = 1;
                sprite.color = newColor;
            }
        }

        /// <summary>
        /// Makes the first tk2dSprite under the target fully transparent at once; does nothing if
        /// there is none.
        /// </summary>
        public void SpriteHide(GameObject target)
        {
            tk2dSprite sprite = target.GetComponentInChildren<tk2dSprite>();
            if (sprite != null) {
                Color newColor = sprite.color;
                newColor.a = 0;
                sprite.color = newColor;
            }
        }
    }
}
