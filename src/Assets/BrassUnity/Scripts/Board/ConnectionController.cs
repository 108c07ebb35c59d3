/*
 * Drives the look of one connection on the board from a game-logic Connection. SetConnection picks
 * sprites and colours. It sets recolouring parameters on the main graphic's material according to
 * the owner and the current period. It shows the owner's avatar or hides the highlight, and writes
 * the tooltip text. EnableHighlight shows the highlight with the generic connection icon, while
 * DisableHighlight hides it only for unowned connections. The construction-site methods simply
 * forward to these. Child objects are found once in Awake by fixed names.
 */
using System;
using UnityEngine;
using BrassInternals;

namespace BrassUnity
{
    public class ConnectionController : MonoBehaviour
    {
        private SpriteRenderer ConnectionGraphicsMain;
        private SpriteRenderer ConnectionGraphicsSupporting;

        private GameObject Highlight;
        private tk2dSprite Icon;

        private tk2dSprite Background;

        private SpriteTooltip Tooltip;

        public delegate void ConnectionClickedHandler(GameObject connection);

        public event ConnectionClickedHandler ConnectionClicked = delegate {};


        private void Awake()
        {
            PrepareReferences();
        }

        private void Start()
        {
            DisableHighlight();
        }

        public Connection Connection { get; set; }

        public void SetConnection(Connection connection)
        {
            Connection = connection;


            // This runs before the owner branch below, so an unowned connection's highlight is
            // hidden here. An owned connection's highlight is hidden by that branch instead.
            DisableConstructionSite();


            String[] ConnectionImageNames = UIHelper.GetConnectionImageNames(connection);

            // Sprites come from the folder matching the tk2d platform, and the scale makes up for
            // the art resolution. 4x uses 50, 2x uses 100, and anything else uses 1x art at 200,
            // which multiplies out to 200 in every case.
            if (tk2dSystem.CurrentPlatform.Equals("4x"))
            {
                ConnectionGraphicsMain.sprite = Resources.Load<Sprite>("MapElements/4x/" + ConnectionImageNames[0]);
                ConnectionGraphicsSupporting.sprite = Resources.Load<Sprite>("MapElements/4x/" + ConnectionImageNames[1]);
                ConnectionGraphicsMain.gameObject.transform.localScale = new Vector3(50, 50, 50);
                ConnectionGraphicsSupporting.gameObject.transform.localScale = new Vector3(50, 50, 50);
            }
            else if (tk2dSystem.CurrentPlatform.Equals("2x"))
            {
                ConnectionGraphicsMain.sprite = Resources.Load<Sprite>("MapElements/2x/" + ConnectionImageNames[0]);
                ConnectionGraphicsSupporting.sprite = Resources.Load<Sprite>("MapElements/2x/" + ConnectionImageNames[1]);
                ConnectionGraphicsMain.gameObject.transform.localScale = new Vector3(100, 100, 100);
                ConnectionGraphicsSupporting.gameObject.transform.localScale = new Vector3(100, 100, 100);
            }
            else
            {
                ConnectionGraphicsMain.sprite = Resources.Load<Sprite>("MapElements/1x/" + ConnectionImageNames[0]);
                ConnectionGraphicsSupporting.sprite = Resources.Load<Sprite>("MapElements/1x/" + ConnectionImageNames[1]);
                ConnectionGraphicsMain.gameObject.transform.localScale = new Vector3(200, 200, 200);
                ConnectionGraphicsSupporting.gameObject.transform.localScale = new Vector3(200, 200, 200);
            }

            // Index 0 colours the main graphic and index 1 the supporting one, matching the order
            // of the image names.
            Color[] colors = UIHelper.GetConnectionColors(connection);
            ConnectionGraphicsMain.material.color = colors[0];
            ConnectionGraphicsSupporting.material.color = colors[1];


            if (connection.Owner != null)
            {
                
                Highlight.SetActive(false);
                // Half scale here, against unit scale in EnableHighlight.
                Highlight.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
                
                Icon.SetSprite(UIHelper.GetPlayerAvatarImageName(connection.Owner));
                // The pattern colour and range differ by period. Channel uses a lighter pattern
                // colour with range 0.6, and other periods use a darker one with 0.2. _NewColor
                // comes from the owner's colour in both cases.
                if (GameState.Instance.Period.Equals(Periods.Channel))
                {
                    ConnectionGraphicsMain.material.SetColor("_PatCol", new Color (212f/255f, 199f/255f, 162f/255f));
                    ConnectionGraphicsMain.material.SetColor("_NewColor", UIHelper.GetConnectionUnityColorFromText(connection.Owner.Color));
                    ConnectionGraphicsMain.material.SetFloat("_Range", 0.6f);
                }
                else
                {
                    ConnectionGraphicsMain.material.SetColor("_PatCol", new Color (128f/255f, 123f/255f, 114f/255f));
                    ConnectionGraphicsMain.material.SetColor("_NewColor", UIHelper.GetConnectionUnityColorFromText(connection.Owner.Color));
                    ConnectionGraphicsMain.material.SetFloat("_Range", 0.2f);
                }
            }
            else
            {
                // Unowned connections get a white pattern colour and range 0. _NewColor keeps
                // whatever value the material already had.
                ConnectionGraphicsMain.material.SetColor("_PatCol", Color.white);
                ConnectionGraphicsMain.material.SetFloat("_Range", 0f);
            }

            SetupTooltip(connection);
        }


        public void EnableHighlight()
        {
            Highlight.SetActive(true);
            Highlight.transform.localScale = Vector3.one;
            Icon.SetSprite(UIHelper.GetConnectionIconImageName());
        }

        public void DisableHighlight()
        {
            // Owned connections are never hidden here, so a highlight shown by EnableHighlight on
            // an owned connection stays visible.
            if (Connection == null || Connection.Owner == null)
            {
                Highlight.SetActive(false);
            }
        }

        public void EnableConstructionSite()
        {
            EnableHighlight();
        }

        public void DisableConstructionSite()
        {
            DisableHighlight();
        }

        private void OnConnectionClicked()
        {
            ConnectionClicked(gameObject);
        }

        private void PrepareReferences()
        {
            ConnectionGraphicsMain = gameObject.transform.Find("ConnectionGraphicsMain").GetComponent<SpriteRenderer>();
            ConnectionGraphicsSupporting = gameObject.transform.Find("ConnectionGraphicsSupporting").GetComponent<SpriteRenderer>();

            Highlight = gameObject.transform.Find("Highlight").gameObject;
            Icon = gameObject.transform.Find("Highlight/Background/Icon").GetComponent<tk2dSprite>();
            Background = gameObject.transform.Find("Highlight/Background").GetComponent<tk2dSprite>();

            Tooltip = gameObject.GetComponent<SpriteTooltip>();
        }

        private void SetupTooltip(Connection connection)
        {
            // The tooltip component is optional, and without it no text is set.
            if (Tooltip != null)
            {
                String period = String.Empty;
                if (GameState.Instance.Period.Equals(Periods.Channel))
                {
                    period = Language.Get("CHANNEL", "Game");
                }
                else
                {
                    period = Language.Get("RAIL", "Game");
                }


                if (connection.Owner != null)
                {
                    // The second argument is the connection's current VPs and its maximum, written
                    // as current/ max. The owned form adds the owner's colour as a tk2d colour
                    // prefix, followed by the translated colour name.
                    Tooltip.Text = String.Format(Language.Get("CONNECTION_BUILT", "Tooltips"), period, String.Empty + GameLogic.CalculateVPsForConnection(connection) + "/ " + GameLogic.CalculateMaxVPsForConnection(connection), UIHelper.Gettk2dTextMeshPlayerColor(connection.Owner.Color) + UIHelper.GetTranslatedPlayerColorText(connection.Owner.Color));
                }
                else
                {
                    Tooltip.Text = String.Format(Language.Get("CONNECTION_EMPTY", "Tooltips"), period, String.Empty + GameLogic.CalculateVPsForConnection(connection) + "/ " + GameLogic.CalculateMaxVPsForConnection(connection));
                }
            }
        }

    }
}
