/*
 * Drives a lighthouse lamp from the energy level of a LighthouseEnergy component. Each LateUpdate,
 * the normalized level picks one of three modes, and that mode sets a shader glow value on the
 * lamp sprite and scales both a 2D light and a beam sprite built in code. Awake builds the beam
 * and records the light's inspector intensity as full power before OnEnable subscribes to the
 * depletion event. That event zeroes the glow, light and beam, then triggers the game over with a
 * radio message.
 */
using GameOver.Scripts;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public sealed class LighthouseLampState : MonoBehaviour
{
    [SerializeField] private LighthouseEnergy energy;
    [SerializeField] private SpriteRenderer glow;
    [SerializeField] private Animator blink;
    [SerializeField] private GameOver.Scripts.GameOver gameOver;
    [SerializeField] private Light2D lampLight;
    /// <summary>
    /// Position of the beam's narrow end in the glow sprite's local space; the beam swings around
    /// this point.
    /// </summary>
    [SerializeField] private Vector2 beamOrigin = new(15.67f, -1.5f);
    [SerializeField] private float beamAngle = 102f;
    [SerializeField, Min(0f)] private float beamSwingAmplitude = 5f;
    /// <summary>
    /// Seconds per full swing; the minimum of .1 keeps the division in UpdateLampLight away from
    /// zero.
    /// </summary>
    [SerializeField, Min(.1f)] private float beamSwingPeriod = 8f;
    
    private SpriteRenderer beam;
    private Texture2D beamTexture;
    /// <summary>
    /// Inspector intensity of the light, taken in Awake and used as the full-power value that later
    /// intensities scale.
    /// </summary>
    private float lampLightIntensity;
    /// <summary>
    /// Sprite shown when blinking is off; the code restores it because the Animator may have
    /// swapped the sprite before being disabled.
    /// </summary>
    private Sprite steadyFrame;
    private Material glowMaterial;
    private static readonly int GlowIntensity = Shader.PropertyToID("_Glow");

    private void Awake()
    {
        steadyFrame = glow.sprite;
        CreateBeam();
        if (lampLight != null)
            lampLightIntensity = lampLight.intensity;
        Shader glowShader = Resources.Load<Shader>("LighthouseLampGlow");
        if (glowShader != null)
        {
            glowMaterial = new Material(glowShader);
            glow.sharedMaterial = glowMaterial;
        }
        blink.enabled = false;
    }

    private void OnEnable()
    {
        energy.OnEnergyDepleted += OnDepleted;
    }

    private void OnDisable()
    {
        energy.OnEnergyDepleted -= OnDepleted;
        if (lampLight != null)
            lampLight.enabled = false;
    }

    private void LateUpdate()
    {
        var level = energy.NormalizedEnergy;
        // Three bands: above .5 is steady with a slow pulse, above .2 up to .5 blinks at full
        // glow, and .2 or less fades toward dark.
        var blinking = level is > .2f and <= .5f;
        if (blink.enabled != blinking)
            blink.enabled = blinking;
        if (!blinking)
            glow.sprite = steadyFrame;

        // Flicker runs from 0 to 1 with a period of about 3.14 seconds.
        var flicker = .5f + .5f * Mathf.Sin(Time.time * 2f);
        // Example: level .1 gives SmoothStep of .5, times .76 to 1, so .38 to .5; level 0 gives 0.
        var intensity = level <= .2f
            ? Mathf.SmoothStep(0, 1, level / .2f) * (.76f + .24f * flicker)
            : blinking ? 1 : .68f + .32f * flicker;
        ApplyIntensity(intensity);

        // While blinking, the light and beam drop to 65% whenever the animator shows a frame other
        // than the steady one, so they follow the blink.
        var lampIntensity = blinking && glow.sprite != steadyFrame ? intensity * .65f : intensity;
        UpdateLampLight(lampIntensity);
    }

    private void OnDepleted()
    {
        blink.enabled = false;
        glow.sprite = steadyFrame;
        ApplyIntensity(0);
        UpdateLampLight(0);
        gameOver.MakeGameOverWithRadio(SoundId.lighthouseEnergyEnded);
    }

    private void ApplyIntensity(float intensity)
    {
        if (glowMaterial != null)
            glowMaterial.SetFloat(GlowIntensity, intensity);
    }

    private void UpdateLampLight(float intensity)
    {
        if (beam != null)
        {
            // Example: with the default 8 s period and 5 degree amplitude, the beam sweeps between
            // 97 and 107 degrees once every 8 seconds.
            var cycle = Time.time * (2f * Mathf.PI / beamSwingPeriod);
            var angle = beamAngle + Mathf.Sin(cycle) * beamSwingAmplitude;
            beam.transform.localRotation = Quaternion.Euler(0, 0, angle);
            // At full intensity the beam's alpha is .34, and at 0 the beam is invisible.
            beam.color = new Color(1, .76f, .4f, intensity * .34f);
        }
        if (lampLight == null)
            return;
        lampLight.intensity = intensity * lampLightIntensity;
        // The light is switched off at zero so a dead lamp casts no light at all.
        lampLight.enabled = lampLight.intensity > 0;
    }

    private void CreateBeam()
    {
        // Point filtering keeps hard pixel edges, and clamping stops the wedge tip from wrapping
        // onto the wide end.
        beamTexture = new Texture2D(88, 88, TextureFormat.RGBA32, false)
        {
            filterMode = FilterMode.Point,
            wrapMode = TextureWrapMode.Clamp
        };
        var pixels = new Color32[88 * 88];
        for (var row = 0; row < 88; row++)
        {
            // Pixels are written at column * 88 + row, so this loop runs along the texture's
            // width. Depth therefore grows away from the left-edge pivot, and the wedge widens
            // from 3 pixels to 84.
            var depth = row / 87f;
            var halfWidth = Mathf.Lerp(1.5f, 42f, depth);
            for (var column = 0; column < 88; column++)
            {
                // A 1.5-pixel ramp softens the sides, and alpha fades out between 25% and 63% of
                // the length, leaving the far part clear.
                var edge = Mathf.Clamp01((halfWidth - Mathf.Abs(column + .5f - 44f)) / 1.5f);
                var depthFade = 1f - Mathf.SmoothStep(0, 1, Mathf.InverseLerp(.25f, .63f, depth));
                var alpha = depthFade * edge;
                pixels[column * 88 + row] = new Color32(255, 255, 255, (byte)Mathf.RoundToInt(alpha * 255));
            }
        }
        beamTexture.SetPixels32(pixels);
        beamTexture.Apply(false, true);

        var container = new GameObject("Lighthouse beam");
        container.transform.SetParent(glow.transform, false);
        container.transform.localPosition = beamOrigin;
        container.transform.localRotation = Quaternion.Euler(0, 0, beamAngle);
        beam = container.AddComponent<SpriteRenderer>();
        // Pivoting at the left middle puts the narrow end on beamOrigin; 4 pixels per unit makes
        // the sprite 22 units long.
        beam.sprite = Sprite.Create(beamTexture, new Rect(0, 0, 88, 88), new Vector2(0, .5f), 4, 0, SpriteMeshType.FullRect);
        beam.sortingOrder = -90;
    }

    /// <summary>
    /// The sprite, texture and material created at runtime belong to no asset, so they are
    /// destroyed here explicitly.
    /// </summary>
    private void OnDestroy()
    {
        if (beam != null)
            Destroy(beam.sprite);
        Destroy(beamTexture);
        if (glowMaterial != null)
            Destroy(glowMaterial);
    }
}
