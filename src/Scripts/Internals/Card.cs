/*
 * Cards identified by a lazily built Unity id. A building card names a building type and a region
 * card names a region, each with an instance number.
 */
using System;
using System.Xml.Serialization;

namespace BrassInternals
{
	[Serializable]
	[XmlInclude (typeof (BuildingCard))]
	[XmlInclude (typeof (RegionCard))]
	public abstract class Card : IUnityObject
	{
		protected int instance;
		protected string unityID;

		protected Card() {}

		protected Card(int instance)
		{
			this.instance = instance;
		}

		/// <summary>
		/// Has a public get and set, so XML serialization stores the id itself, while BuildingType
		/// and TargetRegion are excluded from XML.
		/// </summary>
		public abstract string UnityID { get; set; }

		public override string ToString()
		{
			return UnityID;
		}
	}

	[Serializable]
	public class BuildingCard : Card
	{
		protected BuildingCard() : base() {}

		public BuildingCard(Type buildingType, int instance) : base(instance)
		{
			BuildingType = buildingType;
		}

		[XmlIgnore]
		public Type BuildingType { get; internal set; }

		public override string UnityID
		{
			get
			{
				if (unityID == null)
				{
					// For example, typeof(CoalMine) with instance 2 gives
					// BuildingCard_CoalMine_Instance2. Any value set earlier is kept instead.
					unityID = "BuildingCard_" + BuildingType.Name + "_Instance" + instance;
				}
				return unityID;
			}
			set
			{
				unityID = value;
			}
		}
	}

	[Serializable]
	public class RegionCard : Card
	{
		protected RegionCard() : base() {}

		public RegionCard(Region r, int instance) : base(instance)
		{
			TargetRegion = r;
		}

		[XmlIgnore]
		public Region TargetRegion { get; internal set; }

		public override string UnityID
		{
			get
			{
				if (unityID == null)
				{
					// Built only while no id has been set.
					unityID = "RegionCard_" + TargetRegion.Name + "_Instance" + instance;
				}
				return unityID;
			}
			set
			{
				unityID = value;
			}
		}
	}
}
