using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace BrassInternals
{
	/// <summary>
	/// The whole state of the game being played: the board, the players, the cards, the markets and
	/// the turn. One game is played at a time; it is created by the GameFactory or loaded from a save.
	/// </summary>
	public class GameState
	{
		private const string XsiNamespace = "http://www.w3.org/2001/XMLSchema-instance";
		private const string XsdNamespace = "http://www.w3.org/2001/XMLSchema";
		private const string IncrementalFileName = "GameState.xml";

		/// <summary>
		/// The income for each position of the income track: -10 to 0 one step a space,
		/// then 1 to 10 over two spaces each, 11 to 20 over three and 21 to 30 over four (the last over three).
		/// </summary>
		public static readonly int[] incomeTrack = CreateIncomeTrack();

		/// <summary>
		/// The income gained by a distant-market sale for each position of the cotton demand track;
		/// at 0 the demand has run out.
		/// </summary>
		public static readonly int[] cottonDemandTrack = { -1, 0, 0, 1, 1, 2, 2, 3, 3 };

		private const int MarketSpaces = 8;

		private Periods period;
		private int actions;
		private int coalDemand;
		private int ironDemand;
		private int cottonDemand;
		private Utils.Random random;

		private GameState()
		{
			CardDeck = new Stack<Card>();
			DiscardedCards = new Stack<Card>();
			RemovedCards = new List<Card>();
			DMCards = new Stack<DistantMarketCard>();
			DiscardedDMCards = new Stack<DistantMarketCard>();
			ActionsExecuted = new List<Action>();
			GameTurnActionIndexes = new List<int>();
			PlayerTurnActionIndexes = new List<int>();
			Players = new Player[0];
		}

		#region Properties

		public static GameState Instance { get; private set; }

		public Region[] Regions { get; private set; }

		public Player[] Players { get; private set; }

		public Periods Period
		{
			get { return period; }
			set
			{
				if (value != period)
				{
					period = value;
					GameStateEvents.OnGamePeriodEnd();
				}
			}
		}

		public int GameTurn { get; set; }

		public int PlayerTurn { get; set; }

		public int Actions
		{
			get { return actions; }
			set
			{
				if (value != actions)
				{
					actions = value;
					GameStateEvents.OnActionsChanged();
				}
			}
		}

		public Type ComplexActionInProgress { get; set; }

		public bool IsEndOfPeriod { get; set; }

		/// <summary>
		/// The empty spaces of the coal market, 0 to 8 (8: the market is empty).
		/// </summary>
		public int CoalDemand
		{
			get { return coalDemand; }
			set
			{
				int newValue = Math.Min(MarketSpaces, Math.Max(0, value));
				if (newValue != coalDemand)
				{
					int difference = newValue - coalDemand;
					coalDemand = newValue;
					GameStateEvents.OnCoalDemandChanged(difference);
				}
			}
		}

		/// <summary>
		/// The empty spaces of the iron market, 0 to 8 (8: the market is empty).
		/// </summary>
		public int IronDemand
		{
			get { return ironDemand; }
			set
			{
				int newValue = Math.Min(MarketSpaces, Math.Max(0, value));
				if (newValue != ironDemand)
				{
					int difference = newValue - ironDemand;
					ironDemand = newValue;
					GameStateEvents.OnIronDemandChanged(difference);
				}
			}
		}

		/// <summary>
		/// The position on the distant market's demand track, 0 (no demand) to its top; the event tells
		/// the change asked for (the tile drawn), even where the marker stops at 0.
		/// </summary>
		public int CottonDemand
		{
			get { return cottonDemand; }
			set
			{
				// Raised on every draw, a tile of 0 included: it tells that cotton went to the distant market.
				int difference = value - cottonDemand;
				cottonDemand = Math.Min(cottonDemandTrack.Length - 1, Math.Max(0, value));
				GameStateEvents.OnCottonDemandChanged(difference);
			}
		}

		/// <summary>
		/// The price of the next cube bought from the coal market: two cubes a price, 1 to 4, and 5 when it is empty.
		/// </summary>
		public int CoalPrice { get { return (CoalDemand + 2) / 2; } }

		public int IronPrice { get { return (IronDemand + 2) / 2; } }

		public int CottonPrice
		{
			get { return cottonDemandTrack[Math.Min(cottonDemandTrack.Length - 1, Math.Max(0, CottonDemand))]; }
		}

		public Stack<Card> CardDeck { get; private set; }

		public Stack<Card> DiscardedCards { get; private set; }

		public List<Card> RemovedCards { get; private set; }

		public Stack<DistantMarketCard> DMCards { get; private set; }

		public Stack<DistantMarketCard> DiscardedDMCards { get; private set; }

		public List<Action> ActionsExecuted { get; private set; }

		public List<int> GameTurnActionIndexes { get; private set; }

		public List<int> PlayerTurnActionIndexes { get; private set; }

		#endregion // Properties

		#region Methods

		public Region GetRegion(string name)
		{
			foreach (Region r in Regions)
			{
				if (r.Name == name)
				{
					return r;
				}
			}
			return null;
		}

		public void DealCards(Player p, int n)
		{
			for (int i = 0; i < n && CardDeck.Count > 0; i++)
			{
				p.hand.Add(CardDeck.Pop());
			}
		}

		public void ShuffleCards()
		{
			CardDeck = new Stack<Card>(Shuffle(CardDeck.ToList()));
		}

		public void ShuffleDistantMarketCards()
		{
			DMCards = new Stack<DistantMarketCard>(Shuffle(DMCards.ToList()));
		}

		/// <summary>
		/// Finds the building slot, building, card, connection or border port with the given UnityID.
		/// </summary>
		public static object FindObject(string unityID)
		{
			if (unityID == null || unityID == "null" || Instance == null)
			{
				return null;
			}
			GameState state = Instance;
			foreach (Region r in state.Regions)
			{
				foreach (BuildingSlot slot in r.Slots)
				{
					if (slot.UnityID == unityID) return slot;
					if (slot.Building != null && slot.Building.UnityID == unityID) return slot.Building;
				}
			}
			foreach (Player p in state.Players)
			{
				foreach (Building b in GetStackedBuildings(p))
				{
					if (b.UnityID == unityID) return b;
				}
				foreach (Card c in p.hand)
				{
					if (c.UnityID == unityID) return c;
				}
			}
			foreach (Card c in state.CardDeck.Concat(state.DiscardedCards).Concat(state.RemovedCards))
			{
				if (c.UnityID == unityID) return c;
			}
			foreach (Connection c in Connection.allConnections)
			{
				if (c.UnityID == unityID) return c;
			}
			// A tile taken off its stack by a develop is still found (the view shows it while the develop is replayed).
			Building developed;
			if (buildingsSeenInStacks.TryGetValue(unityID, out developed)) return developed;
			return null;
		}

		private static readonly Dictionary<string, Building> buildingsSeenInStacks = new Dictionary<string, Building>();

		private static void RememberStackedBuildings(GameState s)
		{
			buildingsSeenInStacks.Clear();
			foreach (Player p in s.Players)
			{
				foreach (Building b in GetStackedBuildings(p))
				{
					buildingsSeenInStacks[b.UnityID] = b;
				}
			}
		}

		/// <summary>
		/// Keeps the history: each executed action, and where each game turn and player turn starts in it.
		/// </summary>
		internal void RecordAction(Action action)
		{
			int playerTurnNumber = GameTurn * Players.Length + PlayerTurn;
			while (GameTurnActionIndexes.Count <= GameTurn)
			{
				GameTurnActionIndexes.Add(ActionsExecuted.Count);
			}
			while (PlayerTurnActionIndexes.Count <= playerTurnNumber)
			{
				PlayerTurnActionIndexes.Add(ActionsExecuted.Count);
			}
			ActionsExecuted.Add(action);
		}

		private List<T> Shuffle<T>(List<T> items)
		{
			random.EnsureConsistency();
			for (int i = items.Count - 1; i > 0; i--)
			{
				int j = random.Next(i + 1);
				T item = items[i];
				items[i] = items[j];
				items[j] = item;
			}
			return items;
		}

		private static IEnumerable<Building> GetStackedBuildings(Player p)
		{
			return p.coalMines.Cast<Building>().Concat(p.ironWorks).Concat(p.ports).Concat(p.shipyards).Concat(p.cottonMills);
		}

		private static int[] CreateIncomeTrack()
		{
			List<int> track = new List<int>();
			for (int income = -10; income <= 30; income++)
			{
				int spaces = income <= 0 ? 1 : income <= 10 ? 2 : income <= 20 ? 3 : income < 30 ? 4 : 3;
				for (int i = 0; i < spaces; i++)
				{
					track.Add(income);
				}
			}
			return track.ToArray();
		}

		#endregion // Methods

		#region Serialization

		/// <summary>
		/// Loads the saved game persistentDataPath/name.xml (a tutorial chapter, the new-game board).
		/// </summary>
		public static void Deserialize(string name)
		{
			Read(Path.Combine(Platform.GetPersistendDataDirectory(), name + ".xml"));
		}

		public static void Serialize(string name)
		{
			Write(Path.Combine(Platform.GetPersistendDataDirectory(), name + ".xml"));
		}

		/// <summary>
		/// Saves the game into the directory persistentDataPath/name; the state is replaced as a whole, so that
		/// a save broken off halfway leaves the last one whole.
		/// </summary>
		public static void SerializeIncremental(string name)
		{
			string dir = Path.Combine(Platform.GetPersistendDataDirectory(), name);
			Directory.CreateDirectory(dir);
			string file = Path.Combine(dir, IncrementalFileName);
			Write(file + ".new");
			KeepAIs(file, file + ".new");
			File.Move(file + ".new", file, true);
		}

		/// <summary>
		/// The players' AIs belong to the game's start: a later save of the same game (same seed) made once they are
		/// unregistered (GameSceneController.GoBackToMenu) keeps them.
		/// </summary>
		private static void KeepAIs(string last, string next)
		{
			if (!File.Exists(last) || Instance.Players.Any(p => p.ControllingAI != null))
			{
				return;
			}
			XDocument before = XDocument.Load(last), now = XDocument.Load(next);
			if (before.Root.Element("Random").Element("seed").Value != now.Root.Element("Random").Element("seed").Value)
			{
				return;
			}
			// The turn order changes from round to round: each player is found by colour.
			foreach (XElement player in now.Root.Element("Players").Elements())
			{
				XElement saved = before.Root.Element("Players").Elements().FirstOrDefault(p => p.Element("Color").Value == player.Element("Color").Value);
				if (saved != null)
				{
					player.Add(saved.Elements("BrassAI"));
				}
			}
			now.Save(next);
		}

		public static void DeserializeIncremental(string name)
		{
			Read(Path.Combine(Platform.GetPersistendDataDirectory(), name, IncrementalFileName));
		}

		private static void Write(string file)
		{
			GameState s = Instance;
			XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
			ns.Add("xsi", XsiNamespace);
			ns.Add("xsd", XsdNamespace);
			XmlSerializer regionSerializer = new XmlSerializer(typeof(Region));
			XmlSerializer cardSerializer = new XmlSerializer(typeof(Card));
			XmlSerializer dmCardSerializer = new XmlSerializer(typeof(DistantMarketCard));

			Directory.CreateDirectory(Path.GetDirectoryName(file));
			using (XmlWriter w = XmlWriter.Create(file, new XmlWriterSettings { Indent = true }))
			{
				w.WriteStartElement("GameState");
				w.WriteAttributeString("xmlns", "xsi", null, XsiNamespace);
				w.WriteAttributeString("xmlns", "xsd", null, XsdNamespace);
				w.WriteStartElement("Random");
				s.random.WriteXml(w);
				w.WriteEndElement();
				w.WriteElementString("Period", s.Period.ToString());
				w.WriteElementString("GameTurn", s.GameTurn.ToString());
				w.WriteElementString("PlayerTurn", s.PlayerTurn.ToString());
				w.WriteElementString("Actions", s.Actions.ToString());
				w.WriteElementString("IsEndOfPeriod", s.IsEndOfPeriod ? "true" : "false");
				w.WriteElementString("ComplexActionInProgress", s.ComplexActionInProgress == null ? "" : s.ComplexActionInProgress.Name);
				w.WriteElementString("CoalDemand", s.CoalDemand.ToString());
				w.WriteElementString("IronDemand", s.IronDemand.ToString());
				w.WriteElementString("CottonDemand", s.CottonDemand.ToString());
				WriteList(w, "Regions", s.Regions, r => regionSerializer.Serialize(w, r, ns));
				WriteList(w, "Players", s.Players, p => { w.WriteStartElement("Player"); p.WriteXml(w); w.WriteEndElement(); });
				WriteList(w, "Connections", Connection.allConnections, c => { w.WriteStartElement("Connection"); c.WriteXml(w); w.WriteEndElement(); });
				WriteList(w, "CardDeck", s.CardDeck, c => cardSerializer.Serialize(w, c, ns));
				WriteList(w, "DiscardedCards", s.DiscardedCards, c => cardSerializer.Serialize(w, c, ns));
				WriteList(w, "RemovedCards", s.RemovedCards, c => cardSerializer.Serialize(w, c, ns));
				WriteList(w, "DMCards", s.DMCards, c => dmCardSerializer.Serialize(w, c, ns));
				WriteList(w, "DiscardedDMCards", s.DiscardedDMCards, c => dmCardSerializer.Serialize(w, c, ns));
				WriteList(w, "ActionsExecuted", s.ActionsExecuted, a =>
				{
					w.WriteStartElement("Action");
					w.WriteAttributeString("type", a.GetType().Name);
					w.WriteAttributeString("player", a.GetPlayer().Color);
					w.WriteString(a.paramsString);
					w.WriteEndElement();
				});
				WriteList(w, "GameTurnActionIndexes", s.GameTurnActionIndexes, i => w.WriteElementString("Index", i.ToString()));
				WriteList(w, "PlayerTurnActionIndexes", s.PlayerTurnActionIndexes, i => w.WriteElementString("Index", i.ToString()));
				w.WriteEndElement();
			}
		}

		private static void WriteList<T>(XmlWriter w, string name, IEnumerable<T> items, System.Action<T> writeItem)
		{
			w.WriteStartElement(name);
			foreach (T item in items)
			{
				writeItem(item);
			}
			w.WriteEndElement();
		}

		/// <summary>
		/// Reads a saved game and makes it the current one, then restores what the XML leaves out:
		/// the slots' ids, the owners of the buildings, the cards' types and regions, the connections and routes.
		/// </summary>
		private static void Read(string file)
		{
			XmlSerializer regionSerializer = new XmlSerializer(typeof(Region));
			XmlSerializer cardSerializer = new XmlSerializer(typeof(Card));
			XmlSerializer dmCardSerializer = new XmlSerializer(typeof(DistantMarketCard));
			GameState s = new GameState();
			// The game read is a new game: the observers of the one before (a scene still up) hear nothing of its loading.
			GameStateEvents.RemoveAllDelegates();

			using (XmlReader r = XmlReader.Create(file, new XmlReaderSettings { IgnoreWhitespace = true, IgnoreComments = true }))
			{
				r.MoveToContent();
				r.ReadStartElement("GameState");
				s.random = (Utils.Random)Activator.CreateInstance(typeof(Utils.Random), true);
				s.random.ReadXml(r);
				s.period = (Periods)Enum.Parse(typeof(Periods), r.ReadElementContentAsString("Period", ""));
				s.GameTurn = r.ReadElementContentAsInt("GameTurn", "");
				s.PlayerTurn = r.ReadElementContentAsInt("PlayerTurn", "");
				s.actions = r.ReadElementContentAsInt("Actions", "");
				s.IsEndOfPeriod = r.ReadElementContentAsBoolean("IsEndOfPeriod", "");
				string complexAction = r.ReadElementContentAsString("ComplexActionInProgress", "");
				s.ComplexActionInProgress = complexAction.Length == 0 ? null : Type.GetType("BrassInternals." + complexAction, true);
				s.coalDemand = r.ReadElementContentAsInt("CoalDemand", "");
				s.ironDemand = r.ReadElementContentAsInt("IronDemand", "");
				s.cottonDemand = r.ReadElementContentAsInt("CottonDemand", "");
				s.Regions = ReadList(r, "Regions", () => (Region)regionSerializer.Deserialize(r)).ToArray();

				// Players and connections look up the regions and players of the game being read.
				ReplaceInstance(s);
				s.Players = ReadList(r, "Players", () =>
				{
					Player p = (Player)Activator.CreateInstance(typeof(Player), true);
					p.ReadXml(r);
					return p;
				}).ToArray();
				Connection.allConnections.Clear();
				ReadList(r, "Connections", () =>
				{
					Connection c = (Connection)Activator.CreateInstance(typeof(Connection), true);
					c.ReadXml(r);
					return c;
				});
				s.CardDeck = ToStack(ReadList(r, "CardDeck", () => (Card)cardSerializer.Deserialize(r)));
				s.DiscardedCards = ToStack(ReadList(r, "DiscardedCards", () => (Card)cardSerializer.Deserialize(r)));
				s.RemovedCards = ReadList(r, "RemovedCards", () => (Card)cardSerializer.Deserialize(r));
				s.DMCards = ToStack(ReadList(r, "DMCards", () => (DistantMarketCard)dmCardSerializer.Deserialize(r)));
				s.DiscardedDMCards = ToStack(ReadList(r, "DiscardedDMCards", () => (DistantMarketCard)dmCardSerializer.Deserialize(r)));
				List<string[]> history = ReadList(r, "ActionsExecuted", () => new[] { r.GetAttribute("type"), r.GetAttribute("player"), r.ReadElementContentAsString() });
				s.GameTurnActionIndexes = ReadList(r, "GameTurnActionIndexes", () => r.ReadElementContentAsInt());
				s.PlayerTurnActionIndexes = ReadList(r, "PlayerTurnActionIndexes", () => r.ReadElementContentAsInt());

				s.RestoreReferences();
				Connection.InitRoutes();
				Connection.UpdateCurrentRoutes();
				s.RestoreHistory(history);
			}
			RememberStackedBuildings(s);
			GameStatistics.Instance.Initialize(s.Players);
		}

		private static void ReplaceInstance(GameState s)
		{
			if (Instance != null)
			{
				foreach (Player p in Instance.Players)
				{
					p.ControllingAI = null;
				}
			}
			Instance = s;
		}

		private void RestoreReferences()
		{
			foreach (Region region in Regions)
			{
				Dictionary<string, int> instances = new Dictionary<string, int>();
				foreach (BuildingSlot slot in region.Slots)
				{
					// Slots are numbered among the slots of the same kinds in their region.
					string kinds = string.Join("_", slot.ValidBuildings.Select(t => t.Name));
					int instance;
					instances.TryGetValue(kinds, out instance);
					instances[kinds] = instance + 1;
					slot.Init(region, instance);
					if (slot.Building != null && !(slot.Building is BorderPort))
					{
						slot.Building.owner = FindOwner(slot.Building.UnityID);
					}
				}
			}
			foreach (Player p in Players)
			{
				foreach (Building b in GetStackedBuildings(p))
				{
					b.owner = p;
				}
			}
			foreach (Card c in Players.SelectMany(p => p.hand).Concat(CardDeck).Concat(DiscardedCards).Concat(RemovedCards))
			{
				string id = c.UnityID;
				string target = id.Substring(id.IndexOf('_') + 1, id.LastIndexOf("_Instance") - id.IndexOf('_') - 1);
				if (c is BuildingCard)
				{
					((BuildingCard)c).BuildingType = Type.GetType("BrassInternals." + target, true);
				}
				else
				{
					((RegionCard)c).TargetRegion = GetRegion(target);
				}
			}
		}

		/// <summary>
		/// The owner named in a building's id: Type_Tech1_Color_Instance0.
		/// </summary>
		private Player FindOwner(string buildingId)
		{
			string[] parts = buildingId.Split('_');
			return GameLogic.GetPlayerByColor(Players, parts[parts.Length - 2]);
		}

		/// <summary>
		/// Rebuilds the past actions for the game log, each for the player who took it.
		/// One that the board no longer allows to rebuild is left out of the history.
		/// </summary>
		private void RestoreHistory(List<string[]> history)
		{
			int playerTurn = PlayerTurn;
			for (int i = 0; i < history.Count; i++)
			{
				PlayerTurn = Array.FindIndex(Players, p => p.Color == history[i][1]);
				try
				{
					ActionsExecuted.Add((Action)new ActionSerializer { ActionType = history[i][0], ActionParams = history[i][2] });
				}
				catch (Exception)
				{
					int removed = ActionsExecuted.Count;
					ShiftIndexes(GameTurnActionIndexes, removed);
					ShiftIndexes(PlayerTurnActionIndexes, removed);
				}
			}
			PlayerTurn = playerTurn;
		}

		private static void ShiftIndexes(List<int> indexes, int removed)
		{
			for (int i = 0; i < indexes.Count; i++)
			{
				if (indexes[i] > removed) indexes[i]--;
			}
		}

		private static List<T> ReadList<T>(XmlReader r, string name, Func<T> readItem)
		{
			List<T> items = new List<T>();
			if (r.IsEmptyElement)
			{
				r.ReadStartElement(name);
				return items;
			}
			r.ReadStartElement(name);
			while (r.IsStartElement())
			{
				items.Add(readItem());
			}
			r.ReadEndElement();
			return items;
		}

		private static Stack<T> ToStack<T>(List<T> topFirst)
		{
			topFirst.Reverse();
			return new Stack<T>(topFirst);
		}

		#endregion // Serialization

		/// <summary>
		/// Creates a new game from the new-game board for the given players, in the given order.
		/// The same seed gives the same game.
		/// </summary>
		public class GameFactory
		{
			private readonly int seed;
			private readonly Player[] players;

			public GameFactory(int seed, Player[] players)
			{
				this.seed = seed;
				this.players = players;
			}

			public void CreateGame()
			{
				Deserialize(GameLogicProperties.NewGameStateFileName);
				GameState s = Instance;
				s.random = new Utils.Random(seed);
				s.Players = players;
				foreach (Player p in players)
				{
					p.InitializeBuildings();
				}

				s.ShuffleCards();
				// Cards set aside so that the Canal era lasts 8 rounds with 4 players and 10 with 3.
				int removed = players.Length == 4 ? 6 : 9;
				for (int i = 0; i < removed; i++)
				{
					s.RemovedCards.Add(s.CardDeck.Pop());
				}
				foreach (Player p in players)
				{
					s.DealCards(p, GameLogic.GetMaxNumberOfCards());
				}
				s.ShuffleDistantMarketCards();

				s.period = Periods.Canal;
				s.GameTurn = 0;
				s.PlayerTurn = 0;
				s.actions = 1;
				s.ComplexActionInProgress = null;
				s.IsEndOfPeriod = false;
				Connection.InitRoutes();
				RememberStackedBuildings(s);
				GameStatistics.Instance.Initialize(players);
			}
		}
	}
}
