/*
 * Binds each board connection object to its game-logic Connection and forwards their clicks
 * through one ConnectionClicked event. Children are found by the name R1_R2, built from the
 * connection's regions. UpdateConnections can be called again to refresh all of them.
 */
using System;
using UnityEngine;
using BrassInternals;

namespace BrassUnity
{
    public class ConnectionsController : MonoBehaviour
    {

        public delegate void ConnectionClickedHandler(GameObject connection);

        public event ConnectionClickedHandler ConnectionClicked = delegate {};

        void Awake()
        {
            EnableDelegates();
        }

        void OnDestroy()
        {
            DisableDelegates();
        }

        void Start()
        {
            UpdateConnections();
        }


        public void UpdateConnections()
        {

            foreach (Connection connection in Connection.allConnections)
            {
                string searchPath = GetGameObjectSearchPathForConnection(connection);
                GameObject cc = transform.Find(searchPath).gameObject;
                cc.GetComponent<ConnectionController>().SetConnection(connection);
                // Removing the handler before adding it keeps a single subscription when
                // UpdateConnections runs more than once.
                cc.GetComponent<ConnectionController>().ConnectionClicked -= OnConnectionClicked;
                cc.GetComponent<ConnectionController>().ConnectionClicked += OnConnectionClicked;
            }

        }


        public ConnectionController GetConnectionController(Connection connection)
        {
            return transform.Find(GetGameObjectSearchPathForConnection(connection)).GetComponent<ConnectionController>();
        }

        private void OnConnectionClicked(GameObject connection)
        {
            ConnectionClicked(connection);
        }

        private void HandleConnectionBuilt(Connection c)
        {
        }

        /// <summary>
        /// This follows the same R1_R2 convention that BoardScrollController uses under
        /// Board/Connections. The name must match the child exactly, or Find returns null.
        /// </summary>
        private string GetGameObjectSearchPathForConnection(Connection connection)
        {
            String SearchPath = String.Empty;
            SearchPath += connection.R1.Name + "_" + connection.R2.Name;
            return SearchPath;
        }

        /*
         * Event handling
         * */
        private void EnableDelegates()
        {
            // The handler is subscribed in Awake and removed in OnDestroy, so a destroyed
            // controller does not stay attached to the event.
            GameStateEvents.ConnectionBuilt += HandleConnectionBuilt;
        }

        private void DisableDelegates()
        {
            GameStateEvents.ConnectionBuilt -= HandleConnectionBuilt;
        }
    }
}
