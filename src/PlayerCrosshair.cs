/*
 * Draws a software mouse cursor from textures built in code: four crosshair frames with growing
 * gaps, and a diamond lens shown while a minigame window is open. Each shot adds recoil, which
 * Update decays, and the recoil rounded up picks the frame. The cursor is only reassigned when the
 * frame index changes or a menu or minigame window opens or closes. The settings menu gets the
 * system cursor. The textures are created in OnEnable and destroyed in OnDisable.
 */
using UnityEngine;

/// <summary>
/// Software cursor crosshair that widens on each shot and recovers over time.
/// </summary>
public sealed class PlayerCrosshair : MonoBehaviour
{
    [SerializeField] private PlayerProjectiles projectiles;
    [SerializeField] private Color crosshairColor = new(1f, .82f, .48f);
    private Texture2D[] frames;
    private Texture2D lighthouseLens;
    private int frame;
    private float recoil;

    private void OnEnable()
    {
        // Each frame has a larger central gap in its 32x32 texture; changing the
        // cursor asset avoids smoothing and preserves the classic hard crosshair.
        frames = new Texture2D[4];
        for (var i = 0; i < frames.Length; i++)
            frames[i] = CreateCrosshair(i);
        lighthouseLens = CreateLighthouseLens();
        recoil = 0f;
        frame = 0;
        if (projectiles != null)
            projectiles.ShotFired += OnShotFired;
        AudioSettingsMenu.VisibilityChanged += UpdateCursor;
        LighthouseMinigame.WindowVisibilityChanged += RefreshCursor;
        UpdateCursor(AudioSettingsMenu.IsOpen);
    }
    private void OnDisable()
    {
        AudioSettingsMenu.VisibilityChanged -= UpdateCursor;
        LighthouseMinigame.WindowVisibilityChanged -= RefreshCursor;
        // Restore the system cursor.
        UpdateCursor(true);
        if (projectiles != null)
            projectiles.ShotFired -= OnShotFired;
        foreach (var texture in frames)
            Destroy(texture);
        Destroy(lighthouseLens);
    }

    private void OnShotFired()
    {
        // Recoil is capped at 3 to match the highest frame index. Two quick shots give 2 and then
        // 3; 0.1 s later recoil is 1.5, which selects frame 2.
        recoil = Mathf.Min(3f, recoil + 2f);
        RefreshFrame();
    }

    private void Update()
    {
        // Once recoil has settled at 0, the frame stops being refreshed.
        if (recoil <= 0f)
            return;

        recoil = Mathf.MoveTowards(recoil, 0f, 15f * Time.deltaTime);
        RefreshFrame();
    }

    private void RefreshFrame()
    {
        // Recoil of 0 maps to frame 0, any value up to 1 maps to frame 1, and so on up to frame 3.
        var nextFrame = Mathf.CeilToInt(recoil);
        if (frame == nextFrame)
            return;
        frame = nextFrame;
        // While a menu or window is open the new frame is only recorded; the next UpdateCursor
        // uses it.
        if (!AudioSettingsMenu.IsOpen && !LighthouseMinigame.HasOpenWindow)
            UpdateCursor(false);
    }

    private void RefreshCursor() => UpdateCursor(AudioSettingsMenu.IsOpen);

    private void UpdateCursor(bool settingsOpen)
    {
        // The lens is the minigame-window cursor; recoil frames are used otherwise.
        var texture = LighthouseMinigame.HasOpenWindow ? lighthouseLens : frames[frame];
        // Pixel 15 is the crosshair center; the settings menu uses the system cursor.
        Cursor.SetCursor(settingsOpen ? null : texture, settingsOpen ? Vector2.zero : new Vector2(15, 15), CursorMode.ForceSoftware);
    }

    /// <summary>
    /// Fills a diamond of Manhattan radius 7 around pixel (15,15): a bright core to radius 2, an
    /// amber ring to 5, and a dark rim at 6–7. All other pixels stay transparent.
    /// </summary>
    private Texture2D CreateLighthouseLens()
    {
        var pixels = new Color32[32 * 32];
        for (var y = 8; y <= 22; y++)
        for (var x = 8; x <= 22; x++)
        {
            var dx = x - 15;
            var dy = y - 15;
            var distance = Mathf.Abs(dx) + Mathf.Abs(dy);
            if (distance > 7)
                continue;
            pixels[y * 32 + x] = distance <= 2
                ? new Color32(255, 248, 207, 255)
                : distance <= 5
                    ? new Color32(250, 195, 104, 255)
                    : new Color32(30, 31, 28, 255);
        }
        return CreateCursorTexture(32, pixels);
    }

    /// <summary>
    /// Draws a center dot and four axis arms running from innerEdge to outerEdge. Gap 0 spans 5–8
    /// and gap 3 spans 11–14, which still fits the 32-pixel texture. A dark outline one pixel wider
    /// is written first and the colored pixels overwrite it.
    /// </summary>
    private Texture2D CreateCrosshair(int gap)
    {
        var pixels = new Color32[32 * 32];
        for (var y = 0; y < 32; y++)
        for (var x = 0; x < 32; x++)
        {
            var dx = Mathf.Abs(x - 15);
            var dy = Mathf.Abs(y - 15);
            var distance = Mathf.Max(dx, dy);
            var crossBand = Mathf.Min(dx, dy);
            var innerEdge = 5 + gap * 2;
            var outerEdge = innerEdge + 3;

            if (distance <= 1 || distance >= innerEdge - 1 && distance <= outerEdge + 1 && crossBand <= 1)
                pixels[y * 32 + x] = new Color32(20, 24, 29, 255);
            if (distance == 0 || crossBand == 0 && distance >= innerEdge && distance <= outerEdge)
                pixels[y * 32 + x] = crosshairColor;
        }
        return CreateCursorTexture(32, pixels);
    }

    private static Texture2D CreateCursorTexture(int size, Color32[] pixels)
    {
        // Point filtering with no mipmaps keeps the pixel edges hard.
        var cursor = new Texture2D(size, size, TextureFormat.RGBA32, false);
        cursor.filterMode = FilterMode.Point;
        cursor.wrapMode = TextureWrapMode.Clamp;
        cursor.SetPixels32(pixels);
        cursor.Apply();
        return cursor;
    }
}
