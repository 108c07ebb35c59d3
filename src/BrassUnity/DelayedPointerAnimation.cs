/*
 * After a fixed five-second wait, spawns a pointer prefab as a child of PointingPosition at its
 * origin with unit scale; stopping cancels the wait and destroys any pointer already spawned.
 */
using UnityEngine;
using System.Collections;

namespace BrassUnity
{
	public class DelayedPointerAnimation : MonoBehaviour
	{
		public GameObject PointerPrefab;
		public Transform PointingPosition;
		
		IEnumerator delayCoroutine;
		GameObject Pointer;
		
		public void StartDelayedPointerAnimation()
		{
			delayCoroutine = WaitAndPoint(5.0f);
			StartCoroutine(delayCoroutine);
		}
		
		public void StopDelayedPointerAnimation()
		{
			if (delayCoroutine != null)
			{
				StopCoroutine(delayCoroutine);
				// Clearing delayCoroutine makes a repeated stop call do nothing.
				DestroyImmediate(Pointer);
				delayCoroutine = null;
			}
		}
		
		IEnumerator WaitAndPoint(float waitTime)
		{
			yield return new WaitForSeconds(waitTime);
			Pointer = (GameObject)Instantiate(PointerPrefab);
			Pointer.transform.parent = PointingPosition;
			Pointer.transform.localPosition = Vector3.zero;
			Pointer.transform.localScale = Vector3.one;
		}
	}
}
