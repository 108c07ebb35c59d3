using UnityEngine;

/// <summary>
/// Puts an instance of pointerPrefab on each GameObject named in pointedObjects, parented to it,
/// and destroys those instances when this component is destroyed.
/// </summary>
public class MapPointerController : MonoBehaviour {

	public GameObject pointerPrefab;
	public string[] pointedObjects;
	
	private GameObject[] pointers;
	
	void Awake() {
		// With no names, pointers stays null and both loops run zero times.
		if (pointedObjects.Length > 0) {
			this.pointers = new GameObject[pointedObjects.Length];
		}
	}

	// Use this for initialization
	void Start () {
		for (int i = 0; i < pointedObjects.Length; i++) {
			GameObject obj = GameObject.Find(pointedObjects[i]);
			GameObject pointer = Instantiate(pointerPrefab, obj.transform.position, pointerPrefab.transform.rotation) as GameObject;
			pointer.transform.parent = obj.transform;
			this.pointers[i] = pointer;
		}
	}

	void OnDestroy() {
		for (int i = 0; i < this.pointedObjects.Length; i++) {
			// Removes the pointers, which are parented to other objects and so are not destroyed
			// along with this one.
			Object.Destroy(this.pointers[i]);
		}
	}

}
