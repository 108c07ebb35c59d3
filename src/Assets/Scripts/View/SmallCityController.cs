/*
 * Re-raises a click on this city as an event that carries its GameObject.
 */
using System;
using UnityEngine;

namespace BrassUnity {

public class SmallCityController : MonoBehaviour {

    public event Action<GameObject> SmallCityClicked = delegate {};
	
    public void OnClickedHandler() {
        SmallCityClicked(gameObject);
    }
}

}
