/*
 * Declares an empty MonoBehaviour in the BrassUnity namespace.
 */
using UnityEngine;
using BrassUnity;

namespace BrassUnity
{
	public class ScreenEdgeScroller: MonoBehaviour
	{
	}
}
