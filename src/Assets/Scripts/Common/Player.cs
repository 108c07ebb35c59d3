/*
 * Holds one player's game state: cash, income-track position, victory points, connection tokens, a
 * card hand and one stack per building type from which the next building is taken. The setters for
 * the tracked numbers raise a GameStateEvents notification that carries the signed change, and
 * they do so only when the value actually changes. InitializeBuildings fills the stacks at game
 * start, and GetTopBuilding and GetCurrentTechLevel read their tops. ReadXml and WriteXml handle
 * the same fields in one fixed order, so the two must be changed together. ReadXml restores values
 * through the property setters, so loading fires the same change events as play.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using BrassInternals;


[Serializable]
public class Player : IXmlSerializable
{
    #region Fields

    /// <summary>
    /// Index into GameState.incomeTrack. Income reads the track at this index, and the setter keeps
    /// the index within the track's bounds.
    /// </summary>
    private int incomeTrackPosition;
    private int vp = 0;
    private int vpCash = 0;
    private int cash;
    private int cashSpent = 0;

    /// <summary>
    /// Each stack holds the player's unbuilt tiles of one type, with the next one to build on top.
    /// InitializeBuildings pushes them so that entries with lower first arguments come out first.
    /// </summary>
    public Stack<CoalMine> coalMines = new Stack<CoalMine>();
    public Stack<IronWorks> ironWorks = new Stack<IronWorks>();
    public Stack<Port> ports = new Stack<Port>();
    public Stack<Shipyard> shipyards = new Stack<Shipyard>();
    public Stack<CottonMill> cottonMills = new Stack<CottonMill>();
    public List<Card> hand = new List<Card>();

    /// <summary>
    /// The player and the AI hold references to each other, and the ControllingAI setter keeps both
    /// in step. Assign through the property rather than this field so the AI's own reference stays
    /// correct.
    /// </summary>
    private BrassAI controllingAI;

    #endregion // Fields

    #region XmlInitializer

    /// <summary>
    /// XmlSerializer needs this to create an empty object before it calls ReadXml.
    /// </summary>
    protected Player() { } // Serialization only

    #endregion // XmlInitializer

    #region Constructors

    public Player(string name, string color) : this(name, color, "default") {

    }

    /// <summary>
    /// The fields are set directly here, so no change events fire for the starting position 10,
    /// cash 30 and 14 connection tokens.
    /// </summary>
    public Player(string name, string color, string avatarID) {
        this.Name = name;
        this.AvatarID = avatarID;
        this.Color = color;
        this.incomeTrackPosition = 10;
        this.cash = 30;
        this.ConnectionTokens = 14;
    }

    #endregion // Constructors

    #region Properties

    public int VP
    {
        get { return vp; }

        // Raises the event with the signed change: going from 10 to 13 reports +3. Assigning the
        // current value raises nothing.
        internal set {
            if (value != vp) {
                int difference = value - vp;
                vp = value;
                GameStateEvents.OnPlayerVPChanged(this, difference);
            }
        }
    }

    public int VPConnections { get; internal set; }
    public int VPIndustry { get; internal set; }

    public int VPCash
    {
        get { return vpCash; }

        internal set
        {
            if (value != vpCash)
            {
                int difference = value - vpCash;
                vpCash = value;
                GameStateEvents.OnPlayerVPCashChanged(this, difference);
            }
        }
    }

    public int Income
    {
        // This relies on IncomeTrackPosition staying inside incomeTrack, which the setter below
        // enforces.
        get { return GameState.incomeTrack[IncomeTrackPosition]; }
    }

    public int IncomeTrackPosition
    {
        get { return incomeTrackPosition; }

        set
        {
            // Clamps to 0..Length-1 before comparing: on a track of length L, -3 becomes 0 and L+5
            // becomes L-1. If the clamped value equals the current one, no event is raised, and
            // the difference reported is the clamped change, not the requested one.
            int newValue = Math.Min(GameState.incomeTrack.Length - 1, Math.Max(0, value));
            if (newValue != incomeTrackPosition)
            {
                int difference = newValue - incomeTrackPosition;
                incomeTrackPosition = newValue;
                GameStateEvents.OnPlayerIncomeTrackPositionChanged(this, difference);
            }
        }
    }

    public int Cash
    {
        get { return cash; }

        internal set
        {
            if (value != cash)
            {
                // The difference is negative when cash is paid out; for example, going from 30 to
                // 22 reports -8.
                int difference = value - cash;
                cash = value;
                GameStateEvents.OnPlayerCashChanged(this, difference);
            }
        }
    }

    public int CashSpent
    {
        get { return cashSpent; }

        internal set
        {
            if (value != cashSpent)
            {
                int difference = value - cashSpent;
                cashSpent = value;
                GameStateEvents.OnPlayerCashSpentChanged(this, difference);
            }
        }
    }

    public int ConnectionTokens { get; internal set; }
    public string Name { get; set; }
    public string AvatarID { get; set; }
    public string Color { get; private set;  }

    /// <summary>
    /// Scans every slot of every region on the board and keeps the buildings whose owner is this
    /// exact instance, compared by reference, so a player made with GetCleanCopy owns none of them.
    /// </summary>
    public List<Building> GetOwnedBuildings()
    {
        List<Building> result = new List<Building>();
        foreach (Region region in GameState.Instance.Regions)
        {
            foreach (BuildingSlot slot in region.Slots)
            {
                if (slot.Building != null && slot.Building.owner == this)
                {
                    result.Add(slot.Building);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Returns the top of the stack for the given type without removing it. If that stack is empty,
    /// a new building is created with -1 as the last argument and the same first argument as the
    /// bottom entry from InitializeBuildings (4, or 2 for shipyards). That building is not pushed,
    /// so the stack stays empty. The type test is exact equality, so base Building and derived
    /// types such as BorderPort throw ArgumentException.
    /// </summary>
    public Building GetTopBuilding(Type buildingType)
    {
        Building result = null;

        if (buildingType == typeof(CoalMine))
        {
            if (coalMines.Count > 0)
            {
                result = coalMines.Peek();
            }
            else
            {
                result = CoalMine.Create(4, this, -1); // techLvl -1 == placeholder
            }
        }
        else if (buildingType == typeof(IronWorks))
        {
            if (ironWorks.Count > 0)
            {
                result = ironWorks.Peek();
            }
            else
            {
                result = IronWorks.Create(4, this, -1);
            }
        }
        else if (buildingType == typeof(CottonMill))
        {
            if (cottonMills.Count > 0)
            {
                result = cottonMills.Peek();
            }
            else
            {
                result = CottonMill.Create(4, this, -1);
            }
        }
        else if (buildingType == typeof(Port))
        {
            if (ports.Count > 0)
            {
                result = ports.Peek();
            }
            else
            {
                result = Port.Create(4, this, -1);
            }
        }
        else if (buildingType == typeof(Shipyard))
        {
            if (shipyards.Count > 0)
            {
                result = shipyards.Peek();
            }
            else
            {
                result = Shipyard.Create(2, this, -1);
            }
        }
        else
        {
            throw new ArgumentException("Expected one of Building types");
        }

        return result;
    }

    public int GetCurrentTechLevel(Type buildingType)
    {
        // With an empty stack, this returns the techLvl of the new building that GetTopBuilding
        // creates.
        Building building = GetTopBuilding(buildingType);
        if (building == null)
        {
            return -1;
        }
        return building.techLvl;
    }

    public BrassAI ControllingAI
    {
        get { return controllingAI; }

        set
        {
            // The old AI is detached first so it no longer points at this player, and then the new
            // one is attached; assigning null only detaches.
            if (controllingAI != null)
            {
                controllingAI.SetControlledPlayer(null);
            }

            controllingAI = value;

            if (controllingAI != null)
            {
                controllingAI.SetControlledPlayer(this);
            }
        }
    }

    /// <summary>
    /// Builds a fresh player with the constructor defaults (income position 10, cash 30, 14 tokens,
    /// zero VP, empty stacks and hand), keeping only the name, colour, avatar and AI.
    /// </summary>
    public Player GetCleanCopy()
    {
        Player newPlayer = new Player(Name, Color, AvatarID);
        // Going through the setter calls SetControlledPlayer(newPlayer), so the shared AI now
        // points to the copy while this player's field still refers to that same AI.
        newPlayer.ControllingAI = ControllingAI;
        return newPlayer;
    }

    #endregion // Properties

    #region Methods

    /// <summary>
    /// Each Clear makes a repeated call start over. Pushes go from the last entry drawn to the
    /// first, so CoalMine.Create(1, this, 0) ends on top, and the stacks hold 7 coal mines, 4 iron
    /// works, 8 ports, 6 shipyards and 12 cotton mills.
    /// </summary>
    public void InitializeBuildings()
    {
        this.coalMines.Clear();
        this.coalMines.Push(CoalMine.Create(4, this, 1));
        this.coalMines.Push(CoalMine.Create(4, this, 0));
        this.coalMines.Push(CoalMine.Create(3, this, 1));
        this.coalMines.Push(CoalMine.Create(3, this, 0));
        this.coalMines.Push(CoalMine.Create(2, this, 1));
        this.coalMines.Push(CoalMine.Create(2, this, 0));
        this.coalMines.Push(CoalMine.Create(1, this, 0));

        this.ironWorks.Clear();
        this.ironWorks.Push(IronWorks.Create(4, this, 0));
        this.ironWorks.Push(IronWorks.Create(3, this, 0));
        this.ironWorks.Push(IronWorks.Create(2, this, 0));
        this.ironWorks.Push(IronWorks.Create(1, this, 0));

        this.ports.Clear();
        this.ports.Push(Port.Create(4, this, 1));
        this.ports.Push(Port.Create(4, this, 0));
        this.ports.Push(Port.Create(3, this, 1));
        this.ports.Push(Port.Create(3, this, 0));
        this.ports.Push(Port.Create(2, this, 1));
        this.ports.Push(Port.Create(2, this, 0));
        this.ports.Push(Port.Create(1, this, 1));
        this.ports.Push(Port.Create(1, this, 0));

        this.shipyards.Clear();
        this.shipyards.Push(Shipyard.Create(2, this, 1));
        this.shipyards.Push(Shipyard.Create(2, this, 0));
        this.shipyards.Push(Shipyard.Create(1, this, 1));
        this.shipyards.Push(Shipyard.Create(1, this, 0));
        this.shipyards.Push(Shipyard.Create(0, this, 1));
        this.shipyards.Push(Shipyard.Create(0, this, 0));

        this.cottonMills.Clear();
        this.cottonMills.Push(CottonMill.Create(4, this, 2));
        this.cottonMills.Push(CottonMill.Create(4, this, 1));
        this.cottonMills.Push(CottonMill.Create(4, this, 0));
        this.cottonMills.Push(CottonMill.Create(3, this, 2));
        this.cottonMills.Push(CottonMill.Create(3, this, 1));
        this.cottonMills.Push(CottonMill.Create(3, this, 0));
        this.cottonMills.Push(CottonMill.Create(2, this, 2));
        this.cottonMills.Push(CottonMill.Create(2, this, 1));
        this.cottonMills.Push(CottonMill.Create(2, this, 0));
        this.cottonMills.Push(CottonMill.Create(1, this, 2));
        this.cottonMills.Push(CottonMill.Create(1, this, 1));
        this.cottonMills.Push(CottonMill.Create(1, this, 0));
    }

    public override string ToString()
    {
        return "Player '" + Name + "', " + Color;
    }

    #endregion // Methods

    #region IXmlSerializable

    public XmlSchema GetSchema() { return null; }

    /// <summary>
    /// Reads exactly the layout WriteXml produces, element by element in the same order, starting
    /// from an enclosing Player element.
    /// </summary>
    public void ReadXml(XmlReader reader)
    {
        // <Player>
        reader.ReadStartElement("Player");

        // <CoalMines>
        XmlSerializer serializer = new XmlSerializer(typeof(Building));
        // An empty <CoalMines /> element, which is what an empty stack produces, has no end tag,
        // so Skip consumes it; in that case coalMines keeps its current contents.
        if (!reader.IsEmptyElement)
        {
            reader.ReadStartElement("CoalMines");
            List<CoalMine> coalMineList = new List<CoalMine>();
            while (reader.IsStartElement("Building")) // <Building ...
            {
                // One Building serializer handles every type. The cast assumes the element
                // deserializes to the matching subtype and throws InvalidCastException if it does
                // not.
                CoalMine building = (CoalMine)serializer.Deserialize(reader);
                coalMineList.Add(building);
            }
            // WriteXml enumerates the stack top first, and new Stack(list) pushes in list order.
            // Written A,B,C with A on top, the list reads [A,B,C], reverses to [C,B,A], and
            // pushing it leaves A on top again.
            coalMineList.Reverse(); // keep the stacking order
            coalMines = new Stack<CoalMine>(coalMineList);
            reader.ReadEndElement();
        }
        else
        {
            reader.Skip(); // </CoalMines>
        }

        // <IronWorks>
        if (!reader.IsEmptyElement)
        {
            reader.ReadStartElement("IronWorks");
            List<IronWorks> ironWorkList = new List<IronWorks>();
            while (reader.IsStartElement("Building")) // <Building ...
            {
                IronWorks building = (IronWorks)serializer.Deserialize(reader);
                ironWorkList.Add(building);
            }
            ironWorkList.Reverse(); // keep the stacking order
            ironWorks = new Stack<IronWorks>(ironWorkList);
            reader.ReadEndElement();
        }
        else
        {
            reader.Skip(); // </IronWorks>
        }

        // <Ports>
        if (!reader.IsEmptyElement)
        {
            reader.ReadStartElement("Ports");
            List<Port> portList = new List<Port>();
            while (reader.IsStartElement("Building")) // <Building ...
            {
                Port building = (Port)serializer.Deserialize(reader);
                portList.Add(building);
            }
            portList.Reverse(); // keep the stacking order
            ports = new Stack<Port>(portList);
            reader.ReadEndElement();
        }
        else
        {
            reader.Skip(); // </Ports>
        }

        // <Shipyards>
        if (!reader.IsEmptyElement)
        {
            reader.ReadStartElement("Shipyards");
            List<Shipyard> shipyardList = new List<Shipyard>();
            while (reader.IsStartElement("Building")) // <Building ...
            {
                Shipyard building = (Shipyard)serializer.Deserialize(reader);
                shipyardList.Add(building);
            }
            shipyardList.Reverse(); // keep the stacking order
            shipyards = new Stack<Shipyard>(shipyardList);
            reader.ReadEndElement();
        }
        else
        {
            reader.Skip(); // </Shipyards>
        }

        // <CottonMills>
        if (!reader.IsEmptyElement)
        {
            reader.ReadStartElement("CottonMills");
            List<CottonMill> cottonMillList = new List<CottonMill>();
            while (reader.IsStartElement("Building")) // <Building ...
            {
                CottonMill building = (CottonMill)serializer.Deserialize(reader);
                cottonMillList.Add(building);
            }
            cottonMillList.Reverse(); // keep the stacking order
            cottonMills = new Stack<CottonMill>(cottonMillList);
            reader.ReadEndElement();
        }
        else
        {
            reader.Skip(); // </CottonMills>
        }

        // Unlike the building stacks, the hand is reset before reading, so an empty <Hand />
        // leaves it empty.
        serializer = new XmlSerializer(typeof(Card));
        hand = new List<Card>();

        // <Hand>
        if (!reader.IsEmptyElement)
        {
            reader.ReadStartElement("Hand");
            while (reader.IsStartElement("Card")) // <Card ...
            {
                Card card = (Card)serializer.Deserialize(reader);
                hand.Add(card);
            }
            reader.ReadEndElement();
        }
        else
        {
            reader.Skip(); // </Hand>
        }

        // From here each element is read by position. ReadElementContentAsInt() does not check
        // element names, so this order must match WriteXml exactly.
        Name = reader.ReadElementString("Name");
        AvatarID = reader.ReadElementString("AvatarID");
        Color = reader.ReadElementString("Color");
        // These setters raise change events relative to what the serialization constructor left
        // (zero or null), and IncomeTrackPosition is clamped to the track.
        IncomeTrackPosition = reader.ReadElementContentAsInt();
        VP = reader.ReadElementContentAsInt();
        Cash = reader.ReadElementContentAsInt();
        CashSpent = reader.ReadElementContentAsInt();
        ConnectionTokens = reader.ReadElementContentAsInt();

        // Any further start element can only be the AI, which WriteXml writes only when one is
        // set; the setter then links the AI back to this player.
        if (reader.IsStartElement())
        {
            serializer = new XmlSerializer(typeof(BrassAI));
            ControllingAI = (BrassAI)serializer.Deserialize(reader);
        }

        reader.ReadEndElement(); // </Player>
    }

    public void WriteXml(XmlWriter writer)
    {
        // Stacks are enumerated top first, and ReadXml relies on that order to rebuild them.
        XmlSerializer serializer = new XmlSerializer(typeof(Building));

        // <CoalMines>
        writer.WriteStartElement("CoalMines");
        foreach (CoalMine cm in coalMines)
        {
            serializer.Serialize(writer, cm);
        }
        writer.WriteEndElement(); // </CoalMines>

        // <IronWorks>
        writer.WriteStartElement("IronWorks");
        foreach (IronWorks iw in ironWorks)
        {
            serializer.Serialize(writer, iw);
        }
        writer.WriteEndElement(); // </IronWorks>

        // <Ports>
        writer.WriteStartElement("Ports");
        foreach (Port port in ports)
        {
            serializer.Serialize(writer, port);
        }
        writer.WriteEndElement(); // </Ports>

        // <Shipyards>
        writer.WriteStartElement("Shipyards");
        foreach (Shipyard sy in shipyards)
        {
            serializer.Serialize(writer, sy);
        }
        writer.WriteEndElement(); // </Shipyards>

        // <CottonMills>
        writer.WriteStartElement("CottonMills");
        foreach (CottonMill cm in cottonMills)
        {
            serializer.Serialize(writer, cm);
        }
        writer.WriteEndElement(); // </CottonMills>

        serializer = new XmlSerializer(typeof(Card));

        // <Hand>
        writer.WriteStartElement("Hand");
        foreach(Card card in hand)
        {
            serializer.Serialize(writer, card);
        }
        writer.WriteEndElement(); // </Hand>

        writer.WriteElementString("Name", Name);
        writer.WriteElementString("AvatarID", AvatarID);
        writer.WriteElementString("Color", Color);
        writer.WriteElementString("IncomeTrackPosition", IncomeTrackPosition.ToString());
        writer.WriteElementString("VP", VP.ToString());
        writer.WriteElementString("Cash", Cash.ToString());
        writer.WriteElementString("CashSpent", CashSpent.ToString());
        writer.WriteElementString("ConnectionTokens", ConnectionTokens.ToString());

        if (controllingAI != null)
        {
            serializer = new XmlSerializer(typeof(BrassAI));
            serializer.Serialize(writer, controllingAI);
        }
    }

    #endregion // IXmlSerializable
}
