/*
 * Spawns pairs of dust curls on either side of a ground point, more often and larger and denser
 * the lower the given height. Its particle system emits nothing by itself. RescueHelicopterVisual
 * builds it with Create and calls Refresh every frame, and the texture and material made at
 * runtime are destroyed with it.
 */
using System;
using UnityEngine;

/// <summary>
/// Small dust curls at the skids. Emission fades out as the helicopter
/// climbs and stops once it is high enough.
/// </summary>
internal sealed class RescueRotorWash : MonoBehaviour
{
    private readonly System.Random random = new System.Random();
    private ParticleSystem particles;
    private Material material;
    private Texture2D curlTexture;
    private float nextGust;

    public static RescueRotorWash Create(Transform parent, SpriteRenderer shadow)
    {
        var shader = Shader.Find("Sprites/Default");
        if (shader == null)
        {
            return null;
        }
        var root = new GameObject("Helicopter rotor wash");
        // Built inactive and activated only after the particle system is configured.
        root.SetActive(false);
        root.transform.SetParent(parent, false);
        var wash = root.AddComponent<RescueRotorWash>();
        wash.particles = root.AddComponent<ParticleSystem>();
        wash.curlTexture = CreateCurl();
        wash.material = new Material(shader) { mainTexture = wash.curlTexture };
        var renderer = root.GetComponent<ParticleSystemRenderer>();
        renderer.sharedMaterial = wash.material;
        renderer.sortingLayerID = shadow.sortingLayerID;
        renderer.sortingOrder = shadow.sortingOrder + 2;

        var main = wash.particles.main;
        main.playOnAwake = false;
        main.loop = true;
        // World simulation leaves each puff where it was emitted while the parent moves.
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        main.scalingMode = ParticleSystemScalingMode.Local;
        main.maxParticles = 32;
        main.startSize3D = true;
        main.startLifetime = 0.65f;
        var emission = wash.particles.emission;
        // Emission and shape are off, so particles come only from the Emit calls in Refresh.
        emission.enabled = false;
        var shape = wash.particles.shape;
        shape.enabled = false;
        var colour = wash.particles.colorOverLifetime;
        colour.enabled = true;
        var gradient = new Gradient();
        // Alpha rises from 0 to full by 18% of the lifetime and falls to 0 at the end. The white
        // keys leave the colour to each particle's startColor.
        gradient.SetKeys(
            new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
            new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.18f), new GradientAlphaKey(0f, 1f) });
        colour.color = gradient;
        root.SetActive(true);
        wash.particles.Play();
        return wash;
    }

    public void Refresh(Vector3 ground, float height)
    {
        // ratio is 1 at height 0.2 or below and 0 from 3.8 up. At height 2 it is 0.5, so gusts
        // come 1/0.675 times as far apart, curls are 0.825 as large and alpha is 0.27. Below 0.05
        // nothing is emitted.
        float ratio = 1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.2f, 3.8f, height));
        if (ratio < 0.05f || Time.time < nextGust)
        {
            return;
        }
        nextGust = Time.time + Range(0.11f, 0.2f) / Mathf.Lerp(0.35f, 1f, ratio);
        float size = Range(0.7f, 1.2f) * Mathf.Lerp(0.65f, 1f, ratio);
        Color32 dust = new Color(0.69f, 0.65f, 0.54f, Mathf.Lerp(0.11f, 0.43f, ratio));
        // Emits one curl per side, each moving outward; the left one is turned about 180° to face
        // the other way.
        for (int side = -1; side <= 1; side += 2)
        {
            particles.Emit(new ParticleSystem.EmitParams
            {
                position = ground + new Vector3(
                    side * Range(1.15f, 2.45f),
                    Range(-0.36f, 0.12f)),
                velocity = new Vector3(
                    side * Range(1.8f, 3.1f),
                    Range(-0.2f, 0.32f)),
                startSize3D = new Vector3(size, size * 0.43f, 1f),
                startLifetime = Range(0.5f, 0.78f),
                rotation = side < 0 ? Range(170f, 190f) : Range(-10f, 10f),
                startColor = dust
            }, 1);
        }
    }

    private float Range(float min, float max)
    {
        return Mathf.Lerp(min, max, (float)random.NextDouble());
    }

    private static Texture2D CreateCurl()
    {
        string[] rows =
        {
            ".......###..",
            ".....##...#.",
            ".####......#",
            ".......#...#",
            "........###."
        };
        int width = rows[0].Length;
        var pixels = new Color32[width * rows.Length];
        for (int y = 0; y < rows.Length; y++)
        {
            for (int x = 0; x < width; x++)
            {
                if (rows[y][x] == '#')
                {
                    // Texture rows count from the bottom, so each pattern row is written upside
                    // down. Only '#' cells are set, and the rest stay transparent.
                    pixels[(rows.Length - 1 - y) * width + x] = new Color32(255, 255, 255, 255);
                }
            }
        }
        var texture = new Texture2D(width, rows.Length, TextureFormat.RGBA32, false) { filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp };
        texture.SetPixels32(pixels);
        texture.Apply(false, true);
        return texture;
    }

    private void OnDestroy()
    {
        Destroy(material);
        Destroy(curlTexture);
    }
}
