/*
 * Abstract base for building pieces, holding price, tech level, coal and iron needs, victory
 * points, income, owner and an instance number. A building does not store where it stands.
 * GetRegion and GetBuildingSlot find it by scanning GameState.Instance.Regions for the slot whose
 * Building is this object, and they cache the hit. The XmlInclude list lets XML serialization
 * handle the listed subclasses through this base type, and owner is left out of the XML.
 */
using System;
using System.Xml.Serialization;

namespace BrassInternals
{
	[Serializable]
	[XmlInclude(typeof(BorderPort))]
	[XmlInclude(typeof(CottonMill))]
	[XmlInclude(typeof(Shipyard))]
	[XmlInclude(typeof(CoalMine))]
	[XmlInclude(typeof(IronWorks))]
	[XmlInclude(typeof(Port))]
	public abstract class Building : IUnityObject
	{
		public int price;

		public int techLvl;

		public bool needsCoal;

		public bool needsIron;

		public int VP;

		public int income;

		protected bool flipped;

		public int instance;

		[XmlIgnore]
		public Player owner;

		protected string unityID;

		private Region region;

		private BuildingSlot slot;

		protected Building(int techLvl, int price, int income, int VP, bool needsCoal, bool needsIron, Player owner, int instance)
		{
			this.price = price;
			this.techLvl = techLvl;
			this.needsCoal = needsCoal;
			this.needsIron = needsIron;
			this.VP = VP;
			this.income = income;
			this.owner = owner;
			this.instance = instance;
		}

		protected Building()
		{
		}

		protected string getUnityIDSuffix()
		{
			// Example: tech 2, instance 3 and no owner give "_Tech2_null_Instance3". With an
			// owner, the owner's Color text takes the place of "null".
			return "_Tech" + techLvl + "_" + ((owner != null) ? new string(("" + owner.Color).ToCharArray()) : "null") + "_Instance" + instance;
		}

		public Region GetRegion()
		{
			// Only a found region is cached. A building that is in no slot repeats the full scan
			// on each call and returns null.
			if (this.region == null)
			{
				foreach (Region current in GameState.Instance.Regions)
				{
					foreach (BuildingSlot item in current.Slots)
					{
						if (item.Building == this)
						{
							this.region = current;
							return this.region;
						}
					}
				}
				return this.region;
			}
			return this.region;
		}

		public BuildingSlot GetBuildingSlot()
		{
			if (this.slot == null && GetRegion() != null)
			{
				foreach (BuildingSlot current in GetRegion().Slots)
				{
					if (current.Building == this)
					{
						this.slot = current;
						break;
					}
				}
			}
			return this.slot;
		}

		public bool Flipped
		{
			get
			{
				return flipped;
			}
			set
			{
				flipped = value;
				if (value)
				{
					GameStateEvents.OnBuildingFlipped(this);
				}
			}
		}

		/// <summary>
		/// Channel allows tech level 1 and up, Rail only level 2 and up, and any other period
		/// allows none. Subclasses may override this.
		/// </summary>
		public virtual bool CanBuildInPeriod(Periods period)
		{
			if (period == Periods.Channel)
			{
				return techLvl > 0;
			}
			if (period == Periods.Rail)
			{
				return techLvl > 1;
			}
			return false;
		}

		public int GetDebtPayoffValue()
		{
			// Integer division rounds down, so a price of 5 pays off 2.
			return price / 2;
		}

		public override string ToString()
		{
			return UnityID;
		}

		public virtual string UnityID
		{
			get
			{
				// The ID is built once and then kept. Later changes to tech level, owner or
				// instance do not alter it unless the setter is used.
				if (unityID == null)
				{
					unityID = GetType().Name + getUnityIDSuffix();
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
