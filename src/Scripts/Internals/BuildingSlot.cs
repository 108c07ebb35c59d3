/*
 * Holds one building site in a region: the building types allowed there, the building now on it,
 * and its Unity id. Create builds the slot, Init ties it to its region, and the slot reads and
 * writes its own XML.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace BrassInternals
{
	[Serializable]
	[XmlInclude (typeof (BrassInternals.CoalMine))]
	[XmlInclude (typeof (BrassInternals.Building))]
	[XmlInclude (typeof (System.Type))]
	public class BuildingSlot : IXmlSerializable, IUnityObject
	{
		private string unityID;
		private Region parentRegion;
		private Building building;

		private BuildingSlot(Type[] buildingTypes)
		{
			ValidBuildings = buildingTypes;
		}

		private BuildingSlot() {}
		
		/// <summary>
		/// Returns null if any type does not derive from Building. Building itself also fails this
		/// test.
		/// </summary>
		public static BuildingSlot Create(params Type[] buildingTypes)
		{
			foreach (Type buildingType in buildingTypes)
			{
				if (!buildingType.IsSubclassOf(typeof(Building))) return null;
			}
			return new BuildingSlot(buildingTypes);
		}
		
		/// <summary>
		/// Should only be called by the serializer
		/// </summary>
		public void Init(Region r, int slotInstance)
		{
			parentRegion = r;
			// For example, region X with types CoalMine and IronWorks and instance 1 gives
			// BuildingSlot_X_CoalMine_IronWorks_Instance1.
			unityID = "BuildingSlot_" + r.Name;
			foreach (Type t in ValidBuildings)
			{
				unityID += "_" + t.Name;
			}
			unityID += "_Instance" + slotInstance;
		}
		
		/// <summary>
		/// Only exact matches count, so a subclass of an allowed type is refused.
		/// </summary>
		public bool CanBuild(Type bType)
		{
			foreach (Type t in ValidBuildings)
			{
				if (t.Equals(bType)) return true;
			}
			return false;
		}
		
		public Region GetRegion()
		{
			return parentRegion;
		}
		
		public Building Building
		{
			get { return building; }
			// Clearing an occupied slot raises the retired event. Any non-null value raises the
			// built event, so directly replacing one building with another raises only the built
			// event.
			set
			{
				if (value == null && building != null) GameStateEvents.OnBuildingRetired(building, this);
				building = value;
				if (value != null) GameStateEvents.OnBuildingBuilt(value, this);
			}
		}

		public Type[] ValidBuildings { get; set; }

		public string UnityID { get { return unityID; } }

		public XmlSchema GetSchema() { return null; }
		public void ReadXml(XmlReader reader)
		{
			System.Collections.Generic.List<Type> validBuildings = new System.Collections.Generic.List<Type>();
			
			reader.ReadStartElement("BuildingSlot");
			
			reader.ReadStartElement("ValidBuildings");
				while (reader.IsStartElement("BuildingType"))
				{
					// Names are stored without a namespace, so each one is resolved inside
					// BrassInternals.
					validBuildings.Add(Type.GetType("BrassInternals." + reader.ReadElementString()));
				}
			reader.ReadEndElement();
			ValidBuildings = validBuildings.ToArray();
			
			XmlSerializer ser = new XmlSerializer(typeof(Building));
			// Assigns through the setter, so loading raises the built event. Init still has to be
			// called afterwards to set the region and id.
			Building = (Building)ser.Deserialize(reader);
			
			reader.ReadEndElement();
		}
		public void WriteXml(XmlWriter writer)
		{
			// The caller writes the outer BuildingSlot element, but ReadXml consumes it itself.
			// The child order here must match ReadXml.
			writer.WriteStartElement("ValidBuildings");
				foreach (Type buildingType in ValidBuildings)
				{
					writer.WriteElementString("BuildingType", buildingType.Name);
				}
			writer.WriteEndElement();
			
			XmlSerializer ser = new XmlSerializer(typeof(Building));
			ser.Serialize(writer, Building);
		}
	}
}
