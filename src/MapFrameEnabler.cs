using UnityEngine;

public class MapFrameEnabler: MonoBehaviour
{
	// Use this for initialization
	private void Start()
	{
		// Deactivates itself in Start, after every Awake has already run.
		gameObject.SetActive (false);
	}
}
