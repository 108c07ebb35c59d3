/*
 * A port fixed to a border region, created at tech level 4 with no price, income, points or owner.
 */
using System;
using System.Xml.Serialization;

namespace BrassInternals
{
	[Serializable]
	public class BorderPort : Port
	{
		public BorderPort(Region r) : base(4, 0, 0, 0, null, 0)
		{
			flipped = true;
			unityID = this.GetType().Name + "_" + r.Name + getUnityIDSuffix();
		}

		private BorderPort() : base() {}

		public override string UnityID
		{
			get
			{
				// A deserialized port has no id yet, so the id is found from the border region
				// whose first slot holds this port. A port placed in no such region throws.
				if (unityID == null)
				{
					string rName = null;
					foreach (Region r in GameState.Instance.Regions)
					{
						if (r is BorderRegion && r.Slots[0].Building == this)
						{
							rName = r.Name;
							break;
						}
					}
					if (rName == null) throw new Exception("WTF BorderPort not assigned to any region!");
					unityID = this.GetType().Name + "_" + rName + getUnityIDSuffix();
				}
				return unityID;
			}
		}
	}
}
