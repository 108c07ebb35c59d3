/*
 * Models links between regions and computes routes over them. Each Connection joins two regions,
 * carries a bit mask of kinds and an optional owner, and registers itself with both regions and
 * the static list. Static tables hold, per start region, the shortest paths by channel, by rail
 * and over active links; InitRoutes fills all three and UpdateCurrentRoutes rebuilds the last.
 * Both need GameState.Instance.Regions loaded first.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace BrassInternals
{
	/// <summary>
	/// These are bit flags, and a connection may carry several. Border sets all three low bits, so
	/// a border link also counts as channel and rail.
	/// </summary>
	public static class ConnectionTypes
	{
		public static readonly int Channel = 1; // 001
		public static readonly int Rail = 2; // 010
		public static readonly int ChannelOrRail = Channel | Rail; // 011
		public static readonly int Border = 4 | Channel | Rail; // 111
		public static readonly int BirkenheadFerry = 8; // 1000
	}

	public class Connection : IXmlSerializable, IUnityObject
	{
		private int connectionType;
		private Region r1;
		private Region r2;
		private Player owner = null;

		public Connection(int type, Region r1, Region r2)
		{
			this.connectionType = type;
			this.r1 = r1;
			this.r2 = r2;
			r1.Connections.Add(this);
			r2.Connections.Add(this);
			allConnections.Add(this);
		}

		private Connection() {}

		public static List<Connection> allConnections = new List<Connection>();
		public static Dictionary<Region, List<Region>[]> allChannelRoutes;
		public static Dictionary<Region, List<Region>[]> allRailRoutes;
		public static Dictionary<Region, List<Region>[]> currentRoutes;

		/// <summary>
		/// A breadth-first search, so each route has the fewest hops, and ties go to the connection
		/// that comes first in a region's list. Only links holding every bit of type are followed,
		/// and only active ones when active is set. The result is indexed by region: null if
		/// unreachable, empty for the start, otherwise the regions after the start up to the
		/// target.
		/// </summary>
		private static List<Region>[] CreateRoutes(Region from, int type, bool active)
		{
			GameState state = GameState.Instance;
			int[] distances = new int[state.Regions.Length];
			int[] parents = new int[state.Regions.Length];
			for (int i = 0; i < distances.Length; i++)
			{
				distances[i] = parents[i] = -1;
			}
			distances[from.GetRegionIndex()] = 0;
			Queue<Region> todo = new Queue<Region>();
			
			todo.Enqueue(from);
			while(todo.Count > 0)
			{
				Region current = todo.Dequeue();
				int currentIdx = current.GetRegionIndex();
				foreach (Connection c in current.Connections)
				{
					if (!c.IsType(type)) continue;
					if (active && !c.IsActive) continue;
					Region other = c.GetOtherEnd(current);
					int otherIdx = other.GetRegionIndex();
					if (distances[otherIdx] == -1)
					{
						distances[otherIdx] = distances[currentIdx] + 1;
						parents[otherIdx] = currentIdx;
						todo.Enqueue(other);
					}
				}
			}
			List<Region>[] routes = new List<Region>[distances.Length];
			for (int i = 0; i < routes.Length; i++)
			{
				if (distances[i] < 0) continue; // no route to this Region
				routes[i] = new List<Region>();
				Region currentTarget;
				int currentTargetIdx = i;

				// Walks back through parents from the target. For example, A to C via B collects
				// C, then B, and stops at A, whose distance is 0; reversing gives [B, C].
				while (distances[currentTargetIdx] > 0) // 0 is the starting region
				{
					currentTarget = state.Regions[currentTargetIdx];
					routes[i].Add(currentTarget);
					currentTargetIdx = parents[currentTargetIdx];
				}
				routes[i].Reverse();
			}
			return routes;
		}

		/// <summary>
		/// Should be called only once at the start of the game.
		/// Establishes the shortest paths (both theoretical and current) between all regions
		/// </summary>
		public static void InitRoutes()
		{
			allChannelRoutes = new Dictionary<Region, List<Region>[]>();
			allRailRoutes = new Dictionary<Region, List<Region>[]>();
			currentRoutes = new Dictionary<Region, List<Region>[]>();

			foreach (Region start in GameState.Instance.Regions)
			{
				allChannelRoutes[start] = CreateRoutes(start, ConnectionTypes.Channel, false);
				allRailRoutes[start] = CreateRoutes(start, ConnectionTypes.Rail, false);
				// Here a connection must have both the channel and rail bits, so only types 3 and
				// 7 are followed.
				currentRoutes[start] = CreateRoutes(start, ConnectionTypes.ChannelOrRail, true);
			}
		}

		/// <summary>
		/// Called whenever a connection is added/removed. Updates the routes based on the now-active connections.
		/// </summary>
		public static void UpdateCurrentRoutes()
		{
			currentRoutes = new Dictionary<Region, List<Region>[]>();
			foreach (Region start in GameState.Instance.Regions)
			{
				// Follows channels in the canal period and rails otherwise, counting only active
				// connections.
				currentRoutes[start] = CreateRoutes(start, (GameState.Instance.Period == Periods.Canal) ? ConnectionTypes.Channel : ConnectionTypes.Rail, true);
			}
		}
		
		public Region R1 { get { return r1; } }
		public Region R2 { get { return r2; } }

		public bool CanTransportCoal
		{
			get { return IsActive && !IsType(ConnectionTypes.BirkenheadFerry); }
		}

		public bool IsActive
		{
			// A connection is active if it is owned, a ferry or a border link, and the last two
			// need no owner.
			get { return Owner != null || IsType(ConnectionTypes.BirkenheadFerry) || IsType(ConnectionTypes.Border); }
		}

		public Player Owner
		{
			get { return owner; }
			internal set
			{
				// Assigning null raises the retired event even when there was no owner. A non-null
				// owner raises the built event after the change.
				if (value == null) GameStateEvents.OnConnectionRetired(this);
				owner = value;
				if (value != null) GameStateEvents.OnConnectionBuilt(this);
			}
		}

		public bool IsType(int i)
		{
			// True only if every bit of i is set; for example, type 3 matches 1, 2 and 3 but not
			// 7.
			return (connectionType & i) == i;
		}

		public Region GetOtherEnd(Region r)
		{
			if (r == r1) return r2;
			else if (r == r2) return r1;
			return null;
		}

		/// <summary>
		/// Takes a route as CreateRoutes returns it, without the start, and pairs each step with
		/// the connection from the previous region. An empty route gives an empty list.
		/// </summary>
		internal static List<Connection> ConvertRouteToConnectionList(Region startRegion, List<Region> route)
		{
			List<Connection> path = new List<Connection>();
			Region last = startRegion;
			for (int i = 0; i < route.Count; i++)
			{
				Region current = route[i];
				path.Add(last.GetConnectionTo(current));
				last = current;
			}
			return path;
		}
		
		public override string ToString()
		{
			return string.Format("[Connection: {0}<->{1} Owner={2}]", r1.Name, r2.Name, Owner);
		}
		
		public string UnityID { get { return string.Format("{0}_{1}", r1.Name, r2.Name); } }

		public XmlSchema GetSchema() { return null; }
		public void ReadXml(XmlReader reader)
		{
			reader.ReadStartElement("Connection");
			connectionType = reader.ReadElementContentAsInt();
			// Regions and players must already be loaded, because the ends and the owner are
			// looked up by name and colour. Fields are read in the same order WriteXml writes
			// them.
			r1 = GameState.Instance.GetRegion(reader.ReadElementContentAsString());
			r2 = GameState.Instance.GetRegion(reader.ReadElementContentAsString());
			string ownerColor = reader.ReadElementContentAsString();
			if (!ownerColor.Equals(string.Empty))
			{
				foreach (Player p in GameState.Instance.Players)
				{
					// A colour with no matching player leaves the connection unowned. A match goes
					// through the Owner setter, which raises the built event.
					if (p.Color.Equals(ownerColor))
					{
						Owner = p;
						break;
					}
				}
			}
			reader.ReadEndElement();
			
			r1.Connections.Add(this);
			r2.Connections.Add(this);
			allConnections.Add(this);
		}
		public void WriteXml(XmlWriter writer)
		{
			writer.WriteElementString("type", connectionType.ToString());
			writer.WriteElementString("r1", r1.Name);
			writer.WriteElementString("r2", r2.Name);
			writer.WriteElementString("owner", Owner != null ? Owner.Color : string.Empty);
		}
	}
}
