/*
 * Animates a thrown grenade along an arc and then applies distance-scaled damage to every zombie
 * and every intact fence, followed by a light flash and a particle burst. Launch creates the
 * object and stores the owner, the endpoints, the radius and the damage. Update then waits
 * PinLeadTime, flies for FlightTime, and hops and blinks during FuseAfterLanding before calling
 * Explode. Explode disables the body, which Update treats as the exploded state, so from then on
 * only the flash fade runs. PlayBlast swaps the sprite renderer for a self-destroying particle
 * system, and OnDestroy releases the material that PlayBlast created.
 */
using DefaultNamespace;
using DefaultNamespace.Entity;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Zombie;

sealed class GrenadeProjectile : MonoBehaviour
{
    const float FlightTime = .55f;
    const float PinLeadTime = .12f;
    const float BounceTime = .16f;
    const float FuseAfterLanding = .32f;
    const float FlashDuration = .32f;
    /// <summary>
    /// Each sprite is built or loaded on first access and then shared by every grenade.
    /// </summary>
    static Sprite grenadeSprite, dotSprite, landingSprite;

    /// <summary>
    /// A failed load leaves the field null, so the next access tries the load again.
    /// </summary>
    public static Sprite Icon => grenadeSprite
        ? grenadeSprite
        : grenadeSprite = Resources.Load<Sprite>("GrenadeIcon");
    SpriteRenderer body;
    PlayerAttackSystem owner;
    Vector3 origin;
    Vector3 target;
    float radius, damage;
    float age;
    bool flightStarted;
    Material blastMaterial;
    Light2D flash;
    float flashAge;

    /// <summary>
    /// A solid 3×3 square at 52 pixels per unit, which is about 0.058 world units across.
    /// </summary>
    public static Sprite DotSprite => dotSprite
        ? dotSprite
        : dotSprite = MakeSprite(52,
            "lll",
            "lll",
            "lll");

    public static Sprite LandingSprite => landingSprite
        ? landingSprite
        : landingSprite = MakeSprite(32,
            "...lllll...",
            ".ll.....ll.",
            "l.........l",
            ".ll.....ll.",
            "...lllll...");


    /// <summary>
    /// Adds a parabola of height·4t(1−t) to the straight line, so the peak comes at t = 0.5. The
    /// height grows from 0.55 to 1.7 as the distance goes from 0 to 7 units and stays at 1.7 beyond
    /// that. For example, a 3.5-unit throw lifts its midpoint by 1.125.
    /// </summary>
    public static Vector3 ArcPoint(Vector3 start, Vector3 end, float t)
    {
        float height = Mathf.Lerp(.55f, 1.7f, Mathf.Clamp01(Vector2.Distance(start, end) / 7));
        return Vector3.Lerp(start, end, t) +
               Vector3.up * (height * 4 * t * (1 - t));
    }

    public static void Launch(PlayerAttackSystem player, Vector3 start, Vector3 end, float radius, float damage)
    {
        var grenade = new GameObject("Thrown grenade")
            .AddComponent<GrenadeProjectile>();
        // The grenade is placed in the player's scene rather than the active scene.
        UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(
            grenade.gameObject,
            player.gameObject.scene);
        grenade.owner = player;
        grenade.origin = start;
        grenade.target = end;
        grenade.radius = radius;
        grenade.damage = damage;
        grenade.transform.position = start;
        grenade.body = grenade.gameObject.AddComponent<SpriteRenderer>();
        grenade.body.sprite = Icon;
        grenade.body.sortingOrder = 95;
        MusicSystem.PlaySfx(SoundId.GrenadeLaunch);
    }

    void Update()
    {
        // The flash fades before the body check because the body is gone after the explosion,
        // and the early return below would freeze the fade.
        if (flash != null)
        {
            flashAge += Time.deltaTime;
            float glow = 1 - Mathf.Clamp01(flashAge / FlashDuration);
            flash.intensity = 2.8f * glow * glow;
            if (glow == 0)
                Destroy(flash.gameObject);
        }

        // A disabled or removed body marks a grenade that has already exploded, so only the flash
        // above keeps updating.
        if (body == null || !body.enabled)
            return;
        // If the owner is destroyed or disabled mid-flight, the grenade is removed without
        // exploding.
        if (owner == null || !owner.isActiveAndEnabled)
        {
            Destroy(gameObject);
            return;
        }

        // For the first 0.12 s after launch the grenade stays at the start point, and the fly
        // sound plays once when movement begins.
        age += Time.deltaTime;
        float flightAge = age - PinLeadTime;
        if (flightAge < 0)
            return;
        if (!flightStarted)
        {
            flightStarted = true;
            MusicSystem.PlaySfx(SoundId.GrenadeFly);
        }

        // The explosion comes at a flight age of 0.87 s (0.55 + 0.32), which is 0.99 s after
        // launch.
        if (flightAge >= FlightTime + FuseAfterLanding)
        {
            Explode();
            return;
        }

        // Over the flight the grenade spins 340° in total. After landing, flight clamps to 1, so
        // the grenade holds the target position and its final rotation.
        float flight = Mathf.Clamp01(flightAge / FlightTime);
        transform.SetPositionAndRotation(ArcPoint(origin, target, flight),
            Quaternion.Euler(0, 0, flight * 340));

        // The hop height .48·i·(1−i) peaks at 0.12 units at 0.08 s and returns to the ground at
        // 0.16 s. PingPong makes the fuse tint cycle from white to orange and back every 1/7 s.
        if (flightAge >= FlightTime)
        {
            float elapsed = flightAge - FlightTime;
            float impact = Mathf.Clamp01(elapsed / BounceTime);
            transform.position = target + Vector3.up * (.48f * impact * (1 - impact));
            float fuse = Mathf.PingPong(elapsed * 14, 1);
            body.color = Color.Lerp(Color.white, new Color(1, .49f, .31f), fuse);
        }
    }

    void Explode()
    {
        // Disabling the body stops Update's flight logic at once, even though the renderer stays
        // until PlayBlast removes it.
        body.enabled = false;
        transform.SetPositionAndRotation(target, Quaternion.identity);
        MusicSystem.PlaySfx(SoundId.GrenadeExplosion);
        owner.ShakeFromGrenade(target, radius);

        // Every zombie in the scene is visited. Any zombie outside the radius gets DamageAt = 0
        // instead of being skipped. Distance is measured from the collider centre when a collider
        // exists.
        foreach (var zombie in FindObjectsByType<Zombie.Zombie>(FindObjectsSortMode.None))
        {
            Collider2D zombieCollider = zombie.GetComponent<Collider2D>();
            Vector2 point = zombieCollider != null
                ? (Vector2)zombieCollider.bounds.center
                : zombie.transform.position;
            zombie.ApplyDamage(DamageAt(point));
        }

        // Fences are measured from their repair point closest to the blast, and the damage is
        // rounded to an int.
        foreach (var fence in FindObjectsByType<Fence>(FindObjectsSortMode.None))
        {
            if (!fence.IsDestroyed)
                fence.ApplyDamage(
                    Mathf.RoundToInt(DamageAt(fence.ClosestRepairPoint(target))),
                    null);
        }

        FenceBreakParticles.Play(
            new Bounds(target, new Vector3(radius, .65f)),
            91);

        // The light is a child of the grenade, starts at full intensity, and reaches 1.45× the
        // radius. Update fades it out quadratically over 0.32 s.
        var flashObject = new GameObject("Grenade flash");
        flashObject.transform.SetParent(transform, false);
        flash = flashObject.AddComponent<Light2D>();
        flash.lightType = Light2D.LightType.Point;
        flash.color = new Color(1, .69f, .34f);
        flash.intensity = 2.8f;
        flash.pointLightInnerRadius = radius * .25f;
        flash.pointLightOuterRadius = radius * 1.45f;
        PlayBlast();
    }

    /// <summary>
    /// Damage falls off linearly, from full at the target to zero at the radius and beyond. For
    /// example, damage 100 with radius 2 at distance 0.5 gives 75.
    /// </summary>
    float DamageAt(Vector2 position) =>
        damage * (1 - Mathf.Clamp01(Vector2.Distance(position, target) / radius));

    void PlayBlast()
    {
        Shader shader = Shader.Find("Sprites/Default");
        // Without the shader the grenade is removed with no burst, which also removes the flash
        // child.
        if (shader == null)
        {
            Destroy(gameObject);
            return;
        }

        // An object holds one renderer, so the sprite goes before the burst brings its own.
        DestroyImmediate(body);
        ParticleSystem burst = gameObject.AddComponent<ParticleSystem>();
        // Stopping and clearing the newly added system first allows main.duration to be set,
        // because it cannot be changed while the system is playing.
        burst.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        blastMaterial = new Material(shader);
        var renderer = burst.GetComponent<ParticleSystemRenderer>();
        renderer.sharedMaterial = blastMaterial;
        renderer.sortingOrder = 96;

        var main = burst.main;
        main.loop = false;
        main.playOnAwake = false;
        main.duration = .72f;
        // When the burst finishes, the Destroy stop action removes the grenade object, including
        // its flash light.
        main.stopAction = ParticleSystemStopAction.Destroy;
        var emission = burst.emission;
        // Emission stays off, so the only particles are the ones placed by the Emit calls below.
        emission.enabled = false;
        var color = burst.colorOverLifetime;
        color.enabled = true;
        Gradient fade = new Gradient();
        fade.SetKeys(
            new[]
            {
                new GradientColorKey(Color.white, 0),
                new GradientColorKey(new Color(1, .43f, .26f), .8f),
            },
            new[]
            {
                new GradientAlphaKey(1, 0),
                new GradientAlphaKey(.85f, .3f),
                new GradientAlphaKey(0, 1),
            });
        color.color = fade;
        burst.Play();

        // The 84 particles fall into thirds: indices 0–27 form the ring, 28–55 are large puffs,
        // and 56–83 are small, longer-lived dashes. Because the angle step is 2π/28, each third
        // goes round the full circle once, with ±0.1 rad of jitter.
        const int count = 84;
        for (int i = 0; i < count; i++)
        {
            float angle = i * Mathf.PI * 2 / (count / 3) + Random.Range(-.1f, .1f);
            Vector3 direction = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle));
            bool ring = i < count / 3;
            bool dash = i >= count * 2 / 3;
            burst.Emit(new ParticleSystem.EmitParams
            {
                position = direction *
                           (ring ? .12f : Random.Range(.02f, .24f)),
                velocity = direction * (ring
                    ? radius / .27f
                    : Random.Range(1.8f, 6.5f)),
                startLifetime = ring
                    ? .27f
                    : Random.Range(.16f, dash ? .61f : .37f),
                startSize = ring
                    ? Random.Range(.06f, .11f)
                    : dash
                        ? Random.Range(.044f, .09f)
                        : Random.Range(.16f, .44f),
                startColor = ring
                    ? new Color32(255, 210, 128, 180)
                    : dash
                        ? new Color32(255, 158, 56, 244)
                        : new Color32(255, 230, 158, 255),
            }, 1);
        }
    }

    /// <summary>
    /// Each 'l' becomes an opaque white pixel and every other character a transparent one. Rows are
    /// listed top to bottom, so the row index is flipped because texture row 0 is the bottom. Every
    /// row is read to the width of the first row.
    /// </summary>
    static Sprite MakeSprite(float pixelsPerUnit, params string[] rows)
    {
        int width = rows[0].Length;
        var texture = new Texture2D(width, rows.Length, TextureFormat.RGBA32, false)
        {
            filterMode = FilterMode.Point,
            wrapMode = TextureWrapMode.Clamp,
        };
        var pixels = new Color32[width * rows.Length];
        for (int row = 0; row < rows.Length; row++)
        for (int x = 0; x < width; x++)
            pixels[(rows.Length - 1 - row) * width + x] = rows[row][x] == 'l'
                ? new Color32(255, 255, 255, 255)
                : new Color32(0, 0, 0, 0);
        texture.SetPixels32(pixels);
        // Apply with makeNoLongerReadable true drops the CPU-side copy of the pixels after upload.
        texture.Apply(false, true);
        return Sprite.Create(texture, new Rect(0, 0, width, rows.Length),
            Vector2.one * .5f, pixelsPerUnit);
    }

    /// <summary>
    /// A material created with new is not freed along with the GameObject, so it is destroyed here.
    /// </summary>
    void OnDestroy()
    {
        if (blastMaterial != null)
            Destroy(blastMaterial);
    }
}
