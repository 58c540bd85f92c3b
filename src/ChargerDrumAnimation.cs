using UnityEngine;

public sealed class ChargerDrumAnimation : MonoBehaviour
{
	private static readonly RectInt Grip = new RectInt(175, 87, 6, 3);
	private static readonly Vector2Int Axle = new Vector2Int(183, 85);
	private static readonly Vector2Int[] GripOrbit =
	{
		new Vector2Int(0, 0),
		new Vector2Int(0, 1), new Vector2Int(-1, 2), new Vector2Int(-2, 1),
		new Vector2Int(-3, 0), new Vector2Int(-3, -2), new Vector2Int(-3, -4),
		new Vector2Int(-2, -6), new Vector2Int(-1, -7), new Vector2Int(0, -6),
		new Vector2Int(1, -4), new Vector2Int(1, -2)
	};
	private static readonly RectInt Windings = new RectInt(188, 89, 12, 6);
	private static readonly int SourceRect = Shader.PropertyToID("_SourceRect");

	[SerializeField] private SpriteRenderer source;
	[SerializeField, Min(1f)] private float framesPerSecond = 12f;
	private Sprite original;
	private Sprite animated;
	private Texture2D texture;
	private int previousFrame = -1;
	private static readonly RectInt CrankArea = new RectInt(172, 80, 12, 12);
	private Color[] gripPixels;
	private Color[] frameBase;
	private Color[] windingPixels;

	public void Stop(SpriteRenderer outline = null)
	{
		// Null until a sprite has been swapped in, so there is nothing to restore.
		if (original == null) return;
		if (source != null) source.sprite = original;
		if (outline != null) outline.sprite = original;
	}

	public void ConfigureOutline(SpriteRenderer outline)
	{
		if (outline == null || outline.sprite == null) return;
		var rect = outline.sprite.textureRect;
		var sourceTexture = outline.sprite.texture;
		var block = new MaterialPropertyBlock();
		outline.GetPropertyBlock(block);
		// Passes the normalised texture rect (xMin, yMin, xMax, yMax). On a 256 px wide texture,
		// xMin is 170/256 ≈ 0.66. The top is capped at pixel 100.
		block.SetVector(SourceRect, new Vector4(
			170f / sourceTexture.width,
			76f / sourceTexture.height,
			204f / sourceTexture.width,
			Mathf.Min(rect.yMax, 100f) / sourceTexture.height));
		outline.SetPropertyBlock(block);
	}

	private void OnDestroy()
	{
		// Restore the sprites first so no renderer is left on the sprite destroyed next.
		Stop();
		if (animated != null) Destroy(animated);
		if (texture != null) Destroy(texture);
	}
}
