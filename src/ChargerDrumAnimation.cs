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

	/// <summary>
	/// Shows the crank turning <paramref name="elapsed"/> seconds into charging, on the source and
	/// the outline. Only the crank area and the windings of the copied texture are redrawn, and only
	/// when the frame changes.
	/// </summary>
	public void Show(float elapsed, SpriteRenderer outline)
	{
		if (animated == null && !CreateAnimatedSprite()) return;
		if (source != null) source.sprite = animated;
		if (outline != null) outline.sprite = animated;
		int frame = Mathf.FloorToInt(elapsed * framesPerSecond) % GripOrbit.Length;
		if (frame == previousFrame) return;
		previousFrame = frame;

		// The grip goes round the axle on a tilted orbit, joined to it by an arm drawn in the
		// axle's colour. CrankArea holds the whole orbit.
		var crank = (Color[])frameBase.Clone();
		var offset = GripOrbit[frame];
		for (var y = 0; y < Grip.height; y++)
			for (var x = 0; x < Grip.width; x++)
			{
				var color = gripPixels[y * Grip.width + x];
				if (color.a > 0f)
					crank[(Grip.y + offset.y + y - CrankArea.y) * CrankArea.width + Grip.x + offset.x + x - CrankArea.x] = color;
			}
		DrawArm(crank, offset, crank[AxleIndex]);
		texture.SetPixels(CrankArea.x, CrankArea.y, CrankArea.width, CrankArea.height, crank);

		// The drum turns one row of windings per frame, so they roll over twice per turn of the
		// crank.
		var windings = new Color[windingPixels.Length];
		for (var y = 0; y < Windings.height; y++)
			System.Array.Copy(windingPixels, (y + frame) % Windings.height * Windings.width, windings, y * Windings.width, Windings.width);
		texture.SetPixels(Windings.x, Windings.y, Windings.width, Windings.height, windings);
		texture.Apply();
	}

	private static int AxleIndex => (Axle.y - CrankArea.y) * CrankArea.width + Axle.x - CrankArea.x;

	/// <summary>
	/// Copies the source sprite's texture and makes the animated sprite over the same rect. The
	/// frame base is the crank area without the grip and its arm, which every frame draws anew.
	/// </summary>
	private bool CreateAnimatedSprite()
	{
		if (source == null || source.sprite == null) return false;
		var sourceTexture = source.sprite.texture;
		original = source.sprite;
		texture = new Texture2D(sourceTexture.width, sourceTexture.height, TextureFormat.RGBA32, false)
		{
			filterMode = sourceTexture.filterMode
		};
		texture.SetPixels32(sourceTexture.GetPixels32());
		texture.Apply();
		animated = Sprite.Create(texture, original.rect,
			new Vector2(original.pivot.x / original.rect.width, original.pivot.y / original.rect.height),
			original.pixelsPerUnit);

		gripPixels = texture.GetPixels(Grip.x, Grip.y, Grip.width, Grip.height);
		windingPixels = texture.GetPixels(Windings.x, Windings.y, Windings.width, Windings.height);
		frameBase = texture.GetPixels(CrankArea.x, CrankArea.y, CrankArea.width, CrankArea.height);
		DrawArm(frameBase, Vector2Int.zero, Color.clear);
		for (var y = 0; y < Grip.height; y++)
			for (var x = 0; x < Grip.width; x++)
				frameBase[(Grip.y + y - CrankArea.y) * CrankArea.width + Grip.x + x - CrankArea.x] = Color.clear;
		return true;
	}

	/// <summary>
	/// Draws a line from the axle to the middle of the grip's near end, the grip moved by offset.
	/// </summary>
	private static void DrawArm(Color[] crank, Vector2Int offset, Color color)
	{
		var end = new Vector2Int(Grip.xMax - 1 + offset.x, Grip.y + Grip.height / 2 + offset.y);
		int steps = Mathf.Max(Mathf.Abs(end.x - Axle.x), Mathf.Abs(end.y - Axle.y));
		for (var step = 1; step < steps; step++)
		{
			var point = Vector2.Lerp(Axle, end, (float)step / steps);
			crank[(Mathf.RoundToInt(point.y) - CrankArea.y) * CrankArea.width + Mathf.RoundToInt(point.x) - CrankArea.x] = color;
		}
	}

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
