/*
 * Wraps a SpriteRenderer so that its tint and its material's _Color can be read and set
 * separately.
 */
using UnityEngine;

public class SpriteRendererHighlighter
{
	private SpriteRenderer sprite;
	private Material material;
	
	public SpriteRendererHighlighter(SpriteRenderer spriteRenderer)
	{
		sprite = spriteRenderer;
		// Reading material gives this renderer its own material instance, so highlight changes do
		// not touch other renderers that share the asset.
		material = spriteRenderer.material;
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
			return material.GetColor("_Color");
		}
		
		set
		{
			material.SetColor("_Color", value);
		}
	}
}
