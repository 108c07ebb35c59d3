/*
 * Binds the required tk2dCameraAnchor to the main camera on wake, including in edit mode.
 */
using BrassInternals;
using UnityEngine;

namespace BrassUnity
{
	[RequireComponent (typeof (tk2dCameraAnchor))]
	[ExecuteInEditMode]
	public class AnchorController : MonoBehaviour
	{
		void Awake()
		{
			tk2dCameraAnchor cameraAnchor = GetComponent<tk2dCameraAnchor>();
			cameraAnchor.AnchorCamera = Camera.main;
		}
	}
}
