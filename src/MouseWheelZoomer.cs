/*
 * Holds a scrollable area reference; Start and Update have empty bodies.
 */
using UnityEngine;
using BrassUnity;
using Holoville.HOTween;

public class MouseWheelZoomer: MonoBehaviour
{
	public ScrollableAreaComponent scrollableArea;

	// Use this for initialization
	void Start()
	{

	}
	
	void Update()
	{

	}
}
