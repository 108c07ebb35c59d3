/*
 * Wraps a tk2d sprite so that its color and its material's _HighlightColor can be read and set
 * separately.
 */
using UnityEngine;

public class tk2dHighlighter
{
	private tk2dBaseSprite sprite;
	private Material material;
	
	public tk2dHighlighter(tk2dBaseSprite baseSprite)
	{
		sprite = baseSprite;
		// Throws if the sprite's object has no MeshRenderer; otherwise material gives a material
		// instance for this renderer alone.
		material = sprite.gameObject.GetComponent<MeshRenderer>().material;
	}
	
	public Color Color
	{
		get
		{
			return sprite.color;
		}

		set
		{
			sprite.color = value;
		}
	}

	public Color HighlightColor
	{
		get
		{
			return material.GetColor("_HighlightColor");
		}

		set
		{
			material.SetColor("_HighlightColor", value);
		}
	}
}
