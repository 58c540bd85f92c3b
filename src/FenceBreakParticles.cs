using UnityEngine;

/// <summary>
/// Wood splinters over an area: a breaking fence, a grenade blast, a landing crate. One particle
/// system per scene, made on first use; only Emit calls fill it.
/// </summary>
public static class FenceBreakParticles
{
    private static ParticleSystem particles;
    private static Material material;

    /// <summary>
    /// Emits count splinters at random points inside area. They burst up and outward; landing
    /// splinters skid low and short along the ground instead. A count of zero or less emits
    /// nothing.
    /// </summary>
    public static void Play(Bounds area, int count, bool landing = false)
    {
        if (particles == null) particles = Create();
        for (int i = 0; i < count; i++)
        {
            particles.Emit(new ParticleSystem.EmitParams
            {
                position = new Vector3(Random.Range(area.min.x, area.max.x), Random.Range(area.min.y, area.max.y)),
                velocity = landing
                    ? new Vector3(Random.Range(-1.6f, 1.6f), Random.Range(0f, 0.4f))
                    : new Vector3(Random.Range(-2.2f, 2.2f), Random.Range(0.4f, 3f)),
                rotation = Random.Range(0f, 360f),
                startLifetime = landing ? Random.Range(0.15f, 0.35f) : Random.Range(0.3f, 0.7f),
                startSize = Random.Range(0.04f, 0.11f),
                startColor = Color.Lerp(new Color32(84, 55, 33, 255), new Color32(176, 128, 78, 255), Random.value)
            }, 1);
        }
    }

    private static ParticleSystem Create()
    {
        // Made inactive so the system doesn't start before playOnAwake is off. The material
        // outlives scenes, so one is made for the whole run.
        var effectObject = new GameObject("Fence break particles");
        effectObject.SetActive(false);
        var effect = effectObject.AddComponent<ParticleSystem>();
        var main = effect.main;
        main.playOnAwake = false;
        main.loop = false;
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        var emission = effect.emission;
        emission.enabled = false;
        if (material == null) material = new Material(Shader.Find("Sprites/Default"));
        var renderer = effect.GetComponent<ParticleSystemRenderer>();
        renderer.sharedMaterial = material;
        renderer.sortingOrder = 90;
        effectObject.SetActive(true);
        return effect;
    }
}
