/*
 * Helpers that replace one axis of the object's local position while keeping the other two.
 */
using UnityEngine;
using Holoville.HOTween;

namespace BrassUnity
{
	public class GenericComponent: MonoBehaviour
	{
		private void SetLocalPositionX(float x)
		{
			// Vector3 is a struct, so the whole vector is rebuilt and assigned; setting
			// localPosition.x directly would not compile.
			gameObject.transform.localPosition = new Vector3(x, gameObject.transform.localPosition.y, gameObject.transform.localPosition.z);
		}
		
		private void SetLocalPositionY(float y)
		{
			gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, y, gameObject.transform.localPosition.z);
		}
		
		private void SetLocalPositionZ(float z)
		{
			gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, gameObject.transform.localPosition.y, z);
		}
	}	
}
