/*
 * Builds a charge sprite and a cradle sprite at runtime from character grids, both placed under a
 * helicopter transform. It then flies the charge along a curved path and turns it into a burst of
 * flame and smoke particles. Create sets the fields that the other methods read, so instances come
 * from Create. FallTo is a coroutine that detaches the charge and can follow a moving transform.
 * Burst swaps the sprite renderer for two particle systems and fires fixed emission patterns into
 * them, and OnDestroy frees the cradle and every texture, sprite and material made here.
 */
using System.Collections;
using UnityEngine;

internal sealed class RescueCharge : MonoBehaviour
{
    const float MountX = 1.05f;
    private SpriteRenderer icon;
    private Sprite sprite;
    private Sprite mountSprite;
    private SpriteRenderer mount;
    private Material particleMaterial, smokeMaterial;
    private Texture2D smokeTexture;

    public static RescueCharge Create(Transform helicopter)
    {
        var charge = new GameObject("Rescue charge").AddComponent<RescueCharge>();
        charge.transform.SetParent(helicopter, false);
        charge.transform.localPosition = new Vector3(MountX, -2.43f, 0f);
        charge.transform.localScale = Vector3.one * 1.65f;
        charge.icon = charge.gameObject.AddComponent<SpriteRenderer>();
        charge.CreateIcon();
        // The icon draws at order 149, above the cradle at 148.
        charge.icon.sortingOrder = 149;
        // The cradle is a separate object under the helicopter, not a child of the charge, so
        // OnDestroy removes it explicitly.
        charge.mount = new GameObject("Rescue charge cradle").AddComponent<SpriteRenderer>();
        charge.mount.transform.SetParent(helicopter, false);
        charge.mount.transform.localPosition = new Vector3(MountX, -2.02f, 0f);
        charge.mountSprite = CreateSprite(new[]
        {
            ".####....####.",
            ".#aa#....#aa#.",
            ".#da#....#ad#.",
            "..#a##..##a#..",
            "..#da####ad#..",
            "..##dddddd##..",
            "...########..."
        });
        charge.mount.sprite = charge.mountSprite;
        charge.mount.sortingOrder = 148;
        return charge;
    }

    private void CreateIcon()
    {
        // Each string is one pixel row, top row first; at 16 pixels per unit this 16×8 grid is 1
        // by 0.5 units, shown at 1.65 by 0.825 with the scale set in Create.
        var rows = new[]
        {
            ".............##.", "...########..#d#", ".##aaaaaaa###da#",
            "#abbbbbbbbdadd##", "#bbccccbbbda####", ".##ddddddd###da#",
            "...########..#d#", ".............##."
        };
        sprite = CreateSprite(rows);
        icon.sprite = sprite;
    }

    private static Sprite CreateSprite(string[] rows)
    {
        int width = rows[0].Length;
        var texture = new Texture2D(width, rows.Length, TextureFormat.RGBA32, false)
        { filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp };
        var pixels = new Color32[width * rows.Length];
        // Width comes from the first row, so every row must be that long. Grid row 0 is written to
        // the top texture row because texture rows count up from the bottom, and '.' or any
        // unlisted character becomes fully transparent.
        for (int y = 0; y < rows.Length; y++)
            for (int x = 0; x < width; x++)
                pixels[(rows.Length - 1 - y) * width + x] = rows[y][x] switch
                {
                    '#' => new Color32(31, 27, 24, 255), 'a' => new Color32(85, 88, 70, 255),
                    'b' => new Color32(129, 126, 91, 255), 'c' => new Color32(173, 157, 104, 255),
                    'd' => new Color32(62, 64, 52, 255), _ => new Color32(0, 0, 0, 0)
                };
        texture.SetPixels32(pixels);
        texture.Apply(false, true);
        return Sprite.Create(texture, new Rect(0, 0, width, rows.Length), Vector2.one * 0.5f, 16f);
    }

    public IEnumerator FallTo(Vector2 target, Transform movingTarget)
    {
        // Detaching keeps the world position, so the charge stops moving with the helicopter.
        transform.SetParent(null, true);
        var origin = transform.position;
        var destination = new Vector3(target.x, target.y, origin.z);
        float initialAngle = transform.eulerAngles.z;
        var forward = Vector3.right * 0.92f;
        const float duration = 0.88f;
        // The loop steps by frame time and exits before t reaches 1, so the final position is set
        // after it.
        for (float elapsed = 0f; elapsed < duration; elapsed += Time.deltaTime)
        {
            if (movingTarget != null)
                destination = new Vector3(movingTarget.position.x, movingTarget.position.y, origin.z);
            var travel = destination - origin;
            // The dip scale is at least 0.25, even when the destination is level with or above the
            // origin.
            float vertical = Mathf.Max(0.25f, origin.y - destination.y);
            float t = elapsed / duration;
            float u = 1f - t;
            // t²(2−t) runs 0 to 1, and the forward bulge t(1−t)² is 0 at both ends. At t = 0.5
            // that is 37.5% of the way plus 0.115 forward.
            var position = origin + travel * (t * t * (2f - t)) + forward * (t * u * u);
            // Height is computed separately: it eases in with t², slow then fast, minus a dip of
            // 0.17·vertical·t(1−t) that peaks at t = 0.5; going from y 3 to y −1, vertical is 4,
            // so at t = 0.5 y is 2 − 0.17 = 1.83.
            position.y = Mathf.Lerp(origin.y, destination.y, t * t) - 0.17f * vertical * t * u;
            // The tangent is the derivative of the position formulas with respect to t, so the
            // angle follows the direction of travel.
            var tangent = travel * (4f * t - 3f * t * t) + forward * (u * (1f - 3f * t));
            tangent.y = 2f * t * travel.y - 0.17f * vertical * (1f - 2f * t);
            float angle = Mathf.Atan2(tangent.y, tangent.x) * Mathf.Rad2Deg - 180f;
            // Until t = 0.15 the charge keeps its starting angle; from t = 0.63 it takes the
            // tangent angle minus 180°, with a smoothstep blend in between.
            float rotation = Mathf.LerpAngle(initialAngle, angle,
                Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.15f, 0.63f, t)));
            transform.SetPositionAndRotation(position, Quaternion.Euler(0f, 0f, rotation));
            yield return null;
        }
        transform.position = movingTarget != null
            ? new Vector3(movingTarget.position.x, movingTarget.position.y, origin.z) : destination;
    }

    public void Burst(Vector2 target, Camera view)
    {
        icon.enabled = false;
        transform.SetPositionAndRotation(target, Quaternion.identity);
        // The scale of 3 enlarges every particle and emission offset, because both systems scale
        // with the hierarchy.
        transform.localScale = Vector3.one * 3f;
        var shader = Shader.Find("Sprites/Default");
        if (shader == null) { Destroy(gameObject); return; }
        particleMaterial = new Material(shader);
        // An object holds one renderer, so the icon goes before the flame system brings its own.
        DestroyImmediate(icon);
        // The flame system's stop action destroys this object once it finishes, which also removes
        // the smoke child and runs OnDestroy.
        var particles = CreateParticles(gameObject, particleMaterial, 180,
            ParticleSystemStopAction.Destroy);
        var smokeObject = new GameObject("Rescue blast smoke");
        smokeObject.transform.SetParent(transform, false);
        smokeTexture = CreateSmokeTexture();
        smokeMaterial = new Material(shader) { mainTexture = smokeTexture };
        var smoke = CreateParticles(smokeObject, smokeMaterial, 179,
            ParticleSystemStopAction.None);
        // Three rings from the centre: a short-lived pale core, a faster and longer-lived orange
        // flame, and slower smoke that lives longest.
        Emit(particles, 31, new Color32(255, 235, 180, 248), 0.8f, 1.55f, 0.14f, 0.34f, 2f, 6f);
        Emit(particles, 52, new Color32(255, 115, 41, 237), 0.54f, 1.05f, 0.38f, 0.8f, 4.3f, 10f);
        Emit(smoke, 66, new Color32(139, 110, 89, 164), 0.42f, 0.87f, 0.8f, 1.42f, 2.4f, 5.4f);
        EmitShockwave(particles);
        EmitGroundBlast(particles, smoke);
        EmitSmokeColumn(smoke, view);
    }

    private static ParticleSystem CreateParticles(GameObject owner, Material material, int order,
        ParticleSystemStopAction stopAction)
    {
        var particles = owner.AddComponent<ParticleSystem>();
        // The new system is stopped and cleared first because its duration cannot be changed while
        // it plays.
        particles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        var renderer = owner.GetComponent<ParticleSystemRenderer>();
        renderer.sharedMaterial = material;
        renderer.sortingOrder = order;
        var main = particles.main;
        main.simulationSpace = ParticleSystemSimulationSpace.Local;
        main.scalingMode = ParticleSystemScalingMode.Hierarchy;
        main.playOnAwake = false;
        main.loop = false;
        main.duration = 3.2f;
        // 640 holds everything Burst emits: the flame system gets 31 + 52 + 60 + 44 = 187
        // particles and the smoke system 66 + 88 + 220 = 374.
        main.maxParticles = 640;
        main.stopAction = stopAction;
        var emission = particles.emission;
        emission.enabled = false;
        var colorLifetime = particles.colorOverLifetime;
        colorLifetime.enabled = true;
        // Alpha falls from 1 to 0.8 by 35% of each lifetime, then to 0, and scales each particle's
        // start color; with emission disabled above, particles come only from explicit Emit calls.
        var gradient = new Gradient();
        gradient.SetKeys(new[] { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) },
            new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(0.8f, 0.35f), new GradientAlphaKey(0, 1) });
        colorLifetime.color = gradient;
        particles.Play();
        return particles;
    }

    private static Texture2D CreateSmokeTexture()
    {
        var texture = new Texture2D(8, 8, TextureFormat.RGBA32, false)
        { filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp };
        var pixels = new Color32[64];
        for (int y = 0; y < 8; y++)
            for (int x = 0; x < 8; x++)
            {
                // p maps each pixel centre into −1 to 1, so opacity falls off from the centre,
                // with noise of up to ±0.225 and a gain of 1.5. Pixel (3,3) is at distance 0.18
                // and is fully opaque for any noise above 0.3, while corner (0,0) is at 1.24 and
                // stays clear for any noise.
                var p = ((new Vector2(x, y) + Vector2.one * 0.5f) / 8f) * 2f - Vector2.one;
                float noise = Mathf.PerlinNoise(x * 0.47f + 5f, y * 0.47f + 7f);
                float opacity = Mathf.Clamp01((1f - p.magnitude + (noise - 0.5f) * 0.45f) * 1.5f);
                // Opacity is rounded to four alpha levels: 0, 85, 170 or 255.
                pixels[y * 8 + x] = new Color32(255, 255, 255, (byte)(Mathf.Round(opacity * 3) * 85));
            }
        texture.SetPixels32(pixels);
        texture.Apply(false, true);
        return texture;
    }

    private static void EmitSmokeColumn(ParticleSystem particles, Camera view)
    {
        var transform = particles.transform;
        // The visible rectangle is taken at the object's own depth, inset to 2.5–97.5% across and
        // 4–94% up, and expressed in the system's local space, so it includes the scale.
        float depth = view.WorldToViewportPoint(transform.position).z;
        var lowerLeft = transform.InverseTransformPoint(view.ViewportToWorldPoint(
            new Vector3(0.025f, 0.04f, depth)));
        var upperRight = transform.InverseTransformPoint(view.ViewportToWorldPoint(
            new Vector3(0.975f, 0.94f, depth)));
        // The cap's half-size is at most 2 by 0.85 local units, and smaller on a narrow view.
        float radiusX = Mathf.Min(2f, (upperRight.x - lowerLeft.x) * 0.3f);
        float radiusY = Mathf.Min(0.85f, (upperRight.y - lowerLeft.y) * 0.18f);
        // The plume sits over the blast's own x unless that would push the cap past a side margin.
        float plumeX = Mathf.Clamp(0f, lowerLeft.x + radiusX + 0.4f, upperRight.x - radiusX - 0.4f);
        var cap = new Vector2(plumeX, Mathf.Min(5.8f, upperRight.y - radiusY - 0.4f));
        for (int i = 0; i < 220; i++)
        {
            // The first 98 particles form the stem, 10–92% of the way to the cap with 0.46 of
            // jitter; the other 122 fill the cap ellipse.
            bool billow = i >= 98;
            var offset = Random.insideUnitCircle;
            var target = billow
                ? cap + Vector2.Scale(offset, new Vector2(radiusX, radiusY))
                : cap * Random.Range(0.1f, 0.92f) + offset * 0.46f;
            target.x = Mathf.Clamp(target.x, lowerLeft.x + 0.4f, upperRight.x - 0.4f);
            target.y = Mathf.Clamp(target.y, lowerLeft.y + 0.4f, upperRight.y - 0.4f);
            // Each particle starts 16% (stem) or 32% (cap) of the way out, and its velocity is the
            // remaining gap divided by its lifetime.
            var start = Vector2.Lerp(Vector2.zero, target, billow ? 0.32f : 0.16f);
            start.x = Mathf.Clamp(start.x, lowerLeft.x + 0.4f, upperRight.x - 0.4f);
            start.y = Mathf.Clamp(start.y, lowerLeft.y + 0.4f, upperRight.y - 0.4f);
            float life = Random.Range(1.55f, 2.65f);
            particles.Emit(new ParticleSystem.EmitParams
            {
                position = start, velocity = (target - start) / life, startLifetime = life,
                rotation = Random.Range(0, 4) * 90f, startSize = billow ? Random.Range(0.37f, 0.78f) : Random.Range(0.24f, 0.59f),
                startColor = billow ? new Color32(114, 94, 82, 175) : new Color32(132, 105, 88, 150)
            }, 1);
        }
    }

    private static void EmitGroundBlast(ParticleSystem particles, ParticleSystem smoke)
    {
        // Particles alternate left and right; the first 44 go to the flame system and the other 88
        // to smoke, all thrown mostly sideways.
        for (int i = 0; i < 132; i++)
        {
            float side = i % 2 == 0 ? -1f : 1f;
            bool flame = i < 44;
            var system = flame ? particles : smoke;
            system.Emit(new ParticleSystem.EmitParams
            {
                position = new Vector3(side * Random.Range(0.25f, 1.4f), Random.Range(-0.22f, 0.38f)),
                velocity = new Vector3(side * Random.Range(5f, 13f), Random.Range(-0.55f, 1.5f)),
                startLifetime = flame ? Random.Range(0.25f, 0.85f) : Random.Range(0.65f, 1.55f),
                startSize = flame ? Random.Range(0.14f, 0.48f) : Random.Range(0.29f, 0.66f),
                startColor = flame ? new Color32(255, 163, 78, 235) : new Color32(155, 109, 84, 156)
            }, 1);
        }
    }

    private static void EmitShockwave(ParticleSystem particles)
    {
        for (int i = 0; i < 60; i++)
        {
            // Sixty directions 6° apart on an ellipse squashed to 62% height, each starting 0.7
            // out and moving at speed 12, with sizes alternating.
            float angle = i * Mathf.PI * 2f / 60f;
            var direction = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle) * 0.62f);
            particles.Emit(new ParticleSystem.EmitParams
            {
                position = direction * 0.7f, velocity = direction * 12f,
                startLifetime = 0.57f, startSize = i % 2 == 0 ? 0.29f : 0.19f,
                startColor = new Color32(255, 204, 128, 165)
            }, 1);
        }
    }

    private static void Emit(ParticleSystem particles, int count, Color32 tint, float minSize,
        float maxSize, float minLife, float maxLife, float minSpeed, float maxSpeed)
    {
        for (int i = 0; i < count; i++)
        {
            // Each angle sits in its own slot of 360°/count, shifted by up to 0.7 of a slot, so
            // neighbours never swap order; with count 31 a slot is about 11.6°.
            float angle = (i + Random.value * 0.7f) * Mathf.PI * 2f / count;
            var direction = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle) * 0.7f);
            particles.Emit(new ParticleSystem.EmitParams
            {
                position = direction * 0.18f, velocity = direction * Random.Range(minSpeed, maxSpeed),
                startLifetime = Random.Range(minLife, maxLife), startSize = Random.Range(minSize, maxSize),
                startColor = tint
            }, 1);
        }
    }

    private void OnDestroy()
    {
        if (mount != null) Destroy(mount.gameObject);
        // The generated textures are destroyed along with their sprites.
        if (mountSprite != null) Destroy(mountSprite.texture);
        if (sprite != null) Destroy(sprite.texture);
        Destroy(sprite);
        Destroy(mountSprite);
        Destroy(particleMaterial);
        Destroy(smokeMaterial);
        Destroy(smokeTexture);
    }
}
