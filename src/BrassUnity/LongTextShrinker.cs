/*
 * Scales a child text mesh down when its estimated half-width exceeds TextShrinkThreshold, and to
 * normal size otherwise; Start applies this once, and the public Shrink can be rerun after the
 * text changes.
 */
using UnityEngine;

namespace BrassUnity
{
	public class LongTextShrinker : MonoBehaviour
	{
		public int TextShrinkThreshold = 50;
		public Vector3 TextNormalScale = 0.3f * Vector3.one;
		public Vector3 TextShrinkScale = 0.2f * Vector3.one;
		
		private void Start()
		{
			Shrink();
		}
		
		public void Shrink()
		{
			tk2dTextMesh textMesh = GetComponentInChildren<tk2dTextMesh>();
			
			if (textMesh.GetEstimatedMeshBoundsForString(textMesh.text).extents.x > TextShrinkThreshold)
			{
				textMesh.scale = TextShrinkScale;
			}
			else
			{
				textMesh.scale = TextNormalScale;		
			}
		}
	}
}
