/*
 * Models a board region as a named set of building slots with bonus victory points and its
 * connections. It answers distance questions from Connection.currentRoutes, which is keyed by
 * source region and indexed by the destination's position in GameState.Instance.Regions. A null
 * route means the destination cannot be reached, and route length is the number of regions in the
 * list. The nearest-search methods keep every candidate tied at the shortest length. BorderRegion
 * is a region with a single border-port slot and 2 extra VP.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using BrassInternals;
using UnityEngine;

namespace BrassInternals
{
    [Serializable]
    [XmlInclude(typeof(BorderRegion))]
    public class Region
    {
        #region Fields

        /// <summary>
        /// Excluded from XML, so a deserialized region starts with an empty list.
        /// </summary>
        [XmlIgnore]
        public List<Connection> Connections = new List<Connection>();

        #endregion // Fields

        #region Constructors

        public Region(string name, BuildingSlot[] emptySlots, int extraVP)
        {
            Name = name;
            Slots = emptySlots;
            ExtraVP = extraVP;
        }

        #endregion // Constructors
        #region Private Constructors - Public Constructors Make Call To Those

        protected Region() { } // Serialization only

        #endregion // Private Constructors - Public Constructors Make Call To Those

        #region Properties

        public string Name { get; set; }

        public int ExtraVP { get; set; }

        public BuildingSlot[] Slots { get; set; }

        #endregion // Properties

        #region Methods

        /// <summary>
        /// Keeps, in slot order, the slots whose CanBuild accepts the type; an empty list means
        /// nothing of that type fits here.
        /// </summary>
        public List<BuildingSlot> GetMatchingSlots(Type bType)
        {
            List<BuildingSlot> result = new List<BuildingSlot>();
            foreach (BuildingSlot slot in Slots)
            {
                if (slot.CanBuild(bType))
                {
                    result.Add(slot);
                }
            }
            return result;
        }

        /// <summary>
        /// Linear search by reference over the global region array. Returns -1 if this instance is
        /// not in it, for example a region object that is not part of the current board.
        /// </summary>
        public int GetRegionIndex() {
            for (int i = 0; i < GameState.Instance.Regions.Length; i++) {
                if (this == GameState.Instance.Regions[i]) {
                    return i;
                }
            }
            return -1;
        }



        /// <summary>
        /// dest must be in GameState.Instance.Regions for its index to be valid; a null entry means
        /// there is no current route.
        /// </summary>
        public List<Region> GetRouteTo(Region dest) {
            return Connection.currentRoutes[this][dest.GetRegionIndex()];
        }

        public Connection GetConnectionTo(Region neighbor) {
            foreach (Connection connection in Connections) {
                if (connection.GetOtherEnd(this) == neighbor) {
                    return connection;
                }
            }
            return null;
        }

        /// <summary>
        /// Tracks the shortest route seen so far: longer routes are skipped, a strictly shorter
        /// route clears the list, and equal ones are added. With routes of 3, 2, 2 and 4 regions,
        /// the result is the two mines at 2. Unreachable mines never count, and if none are
        /// reachable the list is empty.
        /// </summary>
        public List<CoalMine> GetNearestCoalMines() {

            List<CoalMine> nearestCoalMines = new List<CoalMine>();
            List<CoalMine> currentCoalMines = GameLogic.GetAllActiveCoalMines();
            int shortestDistance = System.Int32.MaxValue;

            foreach (CoalMine currentCoalMine in currentCoalMines) {
                Region currentCoalMineRegion = currentCoalMine.GetRegion();
                List<Region> currentRoute = GetRouteTo(currentCoalMineRegion);

                if (currentRoute == null || currentRoute.Count > shortestDistance) {
                    continue;
                }
                else {
                    if (currentRoute.Count < shortestDistance) {
                        shortestDistance = currentRoute.Count;
                        nearestCoalMines.Clear();
                    }
                    nearestCoalMines.Add(currentCoalMine);
                }
            }

            return nearestCoalMines;
        }

        /// <summary>
        /// Every port with any route is kept at first. Among border ports, only those at the
        /// shortest border-route length remain: border ports 3 and 5 regions away leave only the
        /// one at 3. Non-border ports are kept at any distance.
        /// </summary>
        public List<Port> GetReachablePorts() {
            List<Port> reachablePorts = new List<Port>();
            List<Port> allPorts = GameLogic.GetAllPorts();
            foreach (Port currentPort in allPorts) {
                List<Region> currentRoute = GetRouteTo(currentPort.GetRegion());
                if (currentRoute != null) {
                    reachablePorts.Add(currentPort);
                }
            }

            int smallestBorderRouteDistance = Int32.MaxValue;
            foreach (Port currentPort in reachablePorts) {
                if (currentPort is BorderPort) {
                    List<Region> currentRoute = GetRouteTo(currentPort.GetRegion());
                    if (currentRoute.Count < smallestBorderRouteDistance) {
                        smallestBorderRouteDistance = currentRoute.Count;
                    }
                }
            }

            if (smallestBorderRouteDistance < Int32.MaxValue) {
                // Walking backwards lets RemoveAt delete entries without shifting the ones not yet
                // visited.
                for (int i = reachablePorts.Count - 1; i >= 0; i--) {
                    Port currentPort = reachablePorts[i];
                    if (currentPort is BorderPort && GetRouteTo(currentPort.GetRegion()).Count > smallestBorderRouteDistance) {
                        reachablePorts.RemoveAt(i);
                    }
                }
            }

            return reachablePorts;
        }

        /// <summary>
        /// Uses the same tie-keeping minimum as GetNearestCoalMines, applied to the result of
        /// GetReachablePorts.
        /// </summary>
        public List<Port> GetNearestReachablePorts() {
            List<Port> nearestReachablePorts = new List<Port>();
            int shortestDistance = System.Int32.MaxValue;
            List<Port> reachablePorts = GetReachablePorts();
            foreach (Port currentPort in reachablePorts) {
                Region neighbor = currentPort.GetRegion();
                List<Region> currentRoute = GetRouteTo(neighbor);
                if (currentRoute == null || currentRoute.Count > shortestDistance) {
                    continue;
                }
                else {
                    if (currentRoute.Count < shortestDistance) {
                        shortestDistance = currentRoute.Count;
                        nearestReachablePorts.Clear();
                    }
                    nearestReachablePorts.Add(currentPort);
                }
            }
            
            return nearestReachablePorts;
        }

        public List<Region> GetReachableRegions() {
            List<Region> reachableRegions = new List<Region>();
            foreach (Region r in GameState.Instance.Regions) {
                if (GetRouteTo(r) != null) {
                    reachableRegions.Add(r);
                }
            }
            return reachableRegions;
        }

        #endregion // Methods
    }

    [Serializable]
    public class BorderRegion : Region
    {
        /// <summary>
        /// Creates the single slot and fills it with a BorderPort tied to this region, so every
        /// border region starts with a port and 2 extra VP.
        /// </summary>
        public BorderRegion(string name) : base(name, new BuildingSlot[] { BuildingSlot.Create(typeof(BorderPort)) }, 2) {
            Slots[0].Building = new BorderPort(this);
        }

        #region Private Constructors - Public Constructors Make Call To Those

        private BorderRegion() { } // Serialization only

        #endregion // Private Constructors - Public Constructors Make Call To Those
    }
}
