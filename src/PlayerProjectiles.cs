/*
 * Spawns pooled player bullets and draws all muzzle and impact effects. Awake builds a shared
 * sprite material, a muzzle-flash particle system with a generated pixel texture, a point light
 * with a generated radial cookie, an impact particle system and an object pool. Fire reads the
 * weapon's shot pose, shows the flash and light, launches a pooled projectile with random spread,
 * applies recoil, raises ShotFired and plays the shot sound. Each projectile ends in Finish, which
 * applies damage, emits particles and returns it to the pool. OnDestroy releases the textures,
 * sprite, materials and pool created at runtime.
 */
using DefaultNamespace.Entity;
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.Rendering.Universal;
using Zombie;

/// <summary>
/// Owns player bullet lifetime, pooling and hit effects while delegating movement to projectiles.
/// </summary>
public sealed class PlayerProjectiles : MonoBehaviour
{
    [SerializeField] private PlayerProjectile projectilePrefab;
    [SerializeField, Min(0.1f)] private float range = 100f;
    [SerializeField] private LayerMask hitLayers = ~0;
    [SerializeField] private int effectsSortingOrder = 500;
    [SerializeField, Min(0f)] private float muzzleLightIntensity = 1.2f;
    [SerializeField, Min(0.01f)] private float muzzleLightRadius = 2.3f;
    [SerializeField, Min(0.01f)] private float muzzleLightDuration = 0.085f;
    [SerializeField, Range(0f, 5f)] private float spreadDegrees = 1.25f;
    private Light2D muzzleLight;
    private Texture2D muzzleLightMask;
    private Sprite muzzleLightSprite;
    private Coroutine muzzleLightFade;

    private ObjectPool<PlayerProjectile> pool;
    private ParticleSystem flash;
    private ParticleSystem sparks;
    private Material material;
    private Material flashMaterial;
    private Texture2D flashTexture;
    /// <summary>
    /// Together with crowdNearby, caches the result of HasNearbyCrowd between samples taken at most
    /// every 0.25 s.
    /// </summary>
    private float nextCrowdSample;
    private bool crowdNearby;

    public event System.Action ShotFired;

    private void Awake()
    {
        // Created first because CreateEffect assigns it to each renderer and ConfigureFlash copies
        // it for the flash material.
        material = new Material(Shader.Find("Sprites/Default"));
        flash = CreateEffect("Muzzle flash");
        ConfigureFlash(flash);
        CreateMuzzleLight();
        sparks = CreateEffect("Impact sparks");
        // The pool starts with capacity 10 and keeps at most 64 released bullets; releases beyond
        // that destroy the object. There is no get action, so Get does not reactivate the object
        // here, but release deactivates it. Collection checking is on, so releasing the same
        // bullet twice throws.
        pool = new ObjectPool<PlayerProjectile>(CreateProjectile, null,
            projectile => projectile.gameObject.SetActive(false),
            projectile => Object.Destroy(projectile.gameObject), true, 10, 64);
    }

    /// <summary>Spawns and launches a projectile from the weapon's muzzle.</summary>
    public void Fire(WeaponBase weapon, SoundId shotSound)
    {
        weapon.GetShotPose(out Vector3 origin, out Vector2 direction);
        EmitMuzzleFlash(origin, direction);
        PlayMuzzleLight(origin, direction);
        // Random rotation about Z of up to ±spreadDegrees (1.25° by default), applied to the aim
        // direction before launch.
        Quaternion spread = Quaternion.Euler(0f, 0f, Random.Range(-spreadDegrees, spreadDegrees));
        pool.Get().LaunchFromPlayer(transform.position, origin, spread * direction, range, hitLayers, weapon.Damage);
        weapon.ApplyRecoil();
        ShotFired?.Invoke();
        MusicSystem.PlaySfx(shotSound, false);
    }

    private void CreateMuzzleLight()
    {
        var lightObject = new GameObject("Muzzle light");
        lightObject.transform.SetParent(transform, false);
        muzzleLight = lightObject.AddComponent<Light2D>();
        muzzleLight.enabled = false;
        muzzleLight.lightType = Light2D.LightType.Point;
        muzzleLight.targetSortingLayers = new[] { SortingLayer.NameToID("Default") };
        muzzleLight.color = new Color(1f, 0.69f, 0.35f);
        muzzleLightMask = new Texture2D(32, 32, TextureFormat.RGBA32, false)
        {
            filterMode = FilterMode.Point,
            wrapMode = TextureWrapMode.Clamp
        };
        var pixels = new Color32[32 * 32];
        for (int y = 0; y < 32; y++)
        {
            for (int x = 0; x < 32; x++)
            {
                // Maps each pixel centre into roughly -1..1 around the texture centre. For
                // example, x=0 gives 0.5/16-1 ≈ -0.97 and x=15 gives ≈ -0.03.
                Vector2 position = (new Vector2(x + 0.5f, y + 0.5f) / 16f) - Vector2.one;
                // Brightness falls off linearly with distance from the centre and is rounded into
                // six steps of 51 (0, 51 … 255). A pixel near the centre gets round(≈0.96×5)=5,
                // which is 255; any pixel at distance 1 or more gets 0.
                byte alpha = (byte)(Mathf.RoundToInt(Mathf.Clamp01(1f - position.magnitude) * 5f) * 51);
                pixels[(y * 32) + x] = new Color32(alpha, alpha, alpha, alpha);
            }
        }
        muzzleLightMask.SetPixels32(pixels);
        // Uploads the pixels. With the second argument true it also drops the CPU copy, so the
        // texture can't be written again afterwards.
        muzzleLightMask.Apply(false, true);
        // A pixels-per-unit value of 32/(2×radius) makes the 32-pixel sprite span twice
        // muzzleLightRadius, e.g. 4.6 units for a radius of 2.3.
        muzzleLightSprite = Sprite.Create(muzzleLightMask, new Rect(0f, 0f, 32f, 32f),
            new Vector2(0.5f, 0.5f), 32f / (2f * muzzleLightRadius));
        muzzleLight.lightCookieSprite = muzzleLightSprite;
    }

    private void PlayMuzzleLight(Vector3 origin, Vector2 direction)
    {
        // Stopping an unfinished fade first keeps two coroutines from writing the intensity at
        // once. Each shot therefore restarts the light at full intensity.
        if (muzzleLightFade != null)
            StopCoroutine(muzzleLightFade);
        // Placed 0.18 units ahead of the muzzle along the aim direction.
        muzzleLight.transform.position = origin + (Vector3)direction * 0.18f;
        muzzleLight.intensity = muzzleLightIntensity;
        muzzleLight.enabled = true;
        muzzleLightFade = StartCoroutine(FadeMuzzleLight());
    }

    private System.Collections.IEnumerator FadeMuzzleLight()
    {
        float startedAt = Time.time;
        // Yielding once before fading keeps full intensity for at least the frame of the shot.
        yield return null;
        while (Time.time - startedAt < muzzleLightDuration)
        {
            // Linear fade. With the default 0.085 s duration, about 0.0425 s in the intensity is
            // half of 1.2, i.e. 0.6.
            float progress = (Time.time - startedAt) / muzzleLightDuration;
            muzzleLight.intensity = Mathf.Lerp(muzzleLightIntensity, 0f, progress);
            yield return null;
        }
        // Clearing the handle tells PlayMuzzleLight there is no fade left to stop.
        muzzleLight.enabled = false;
        muzzleLightFade = null;
    }

    private void OnDisable()
    {
        // Stops any running fade and switches the light off so it is not left lit at a partial
        // intensity.
        if (muzzleLightFade != null)
            StopCoroutine(muzzleLightFade);
        muzzleLightFade = null;
        if (muzzleLight != null)
            muzzleLight.enabled = false;
    }

    /// <summary>Handles the final result from a projectile.</summary>
    public void Finish(PlayerProjectile projectile, RaycastHit2D hit, float damage)
    {
        // A hit with no collider skips all effects and damage; the projectile is still released
        // below.
        if (hit.collider)
        {
            IDamageable target = hit.collider.GetComponentInParent<IDamageable>();
            // Zombies get blood-red particles. Everything else, damageable or not, gets the pale
            // spark colours, and damage is applied there only when an IDamageable was found.
            if (target is Zombie.Zombie zombie)
            {
                Emit(
                    sparks,
                    hit.point,
                    hit.normal,
                    11,
                    65f,
                    0.24f,
                    0.09f,
                    new Color32(112, 22, 30, 255),
                    new Color32(223, 61, 62, 255)
                );
                // Health is read before and after the damage, so MusicSystem gets a combat hit
                // only when health actually dropped. A missing model counts as 0 before the hit.
                int health = zombie.Model?.Health ?? 0;
                zombie.ApplyDamage(damage);
                if (zombie.Model != null && zombie.Model.Health < health)
                    MusicSystem.ReportCombatHit(zombie.GetInstanceID(), HasNearbyCrowd());
            }
            else
            {
                Emit(
                    sparks,
                    hit.point,
                    hit.normal,
                    13,
                    80f,
                    0.16f,
                    0.05f,
                    new Color32(135, 129, 116, 255),
                    new Color32(255, 219, 158, 255)
                );
                target?.ApplyDamage(damage);
            }
        }

        // Every finished projectile returns to the pool, whether it hit something or not.
        pool.Release(projectile);
    }

    /// <summary>
    /// Counts living zombies (non-null model, health above 0) within 8 units of this component's
    /// position, comparing squared distances against 64. It returns true as soon as four are found
    /// and false otherwise. The result is reused for 0.25 s, so the scene-wide FindObjectsByType
    /// search runs at most four times per second.
    /// </summary>
    private bool HasNearbyCrowd()
    {
        if (Time.time < nextCrowdSample) return crowdNearby;
        nextCrowdSample = Time.time + 0.25f;
        int count = 0;
        Vector2 attackerPosition = transform.position;
        foreach (var zombie in FindObjectsByType<Zombie.Zombie>(FindObjectsSortMode.None))
        {
            var model = zombie.Model;
            if (model == null || model.Health <= 0) continue;
            Vector2 delta = (Vector2)zombie.transform.position - attackerPosition;
            if (delta.sqrMagnitude > 8f * 8f) continue;
            if (++count >= 4) return crowdNearby = true;
        }
        return crowdNearby = false;
    }

    /// <summary>Emits melee combat blood using the projectile effect pool.</summary>
    public void EmitMeleeBlood(Vector2 position, Vector2 direction)
    {
        // Two bursts are layered at the hit: 18 longer-lived, larger, darker drops within ±80°,
        // and 22 shorter-lived, smaller, brighter ones within ±115°.
        Emit(sparks, position, direction, 18, 80f, 0.36f, 0.13f, new Color32(81, 12, 23, 255), new Color32(184, 33, 46, 255));
        Emit(sparks, position, direction, 22, 115f, 0.25f, 0.06f, new Color32(116, 19, 33, 255), new Color32(240, 65, 65, 255));
    }

    private PlayerProjectile CreateProjectile()
    {
        // Each bullet is parented under this component and receives it through Initialize.
        var projectile = Object.Instantiate(projectilePrefab, transform);
        projectile.Initialize(this);
        return projectile;
    }

    private void ConfigureFlash(ParticleSystem effect)
    {
        // Each character picks one pixel colour in the switch below; any other character, such as
        // '.', becomes fully transparent. The texture is 8 pixels wide (row length) by 7 high (row
        // count).
        string[] rows =
        {
            "....o...",
            "..oo....",
            ".oyyoo..",
            "oywwyyoo",
            ".oyyoo..",
            "..oo....",
            ".....o.."
        };
        var texture = new Texture2D(rows[0].Length, rows.Length, TextureFormat.RGBA32, false)
        {
            filterMode = FilterMode.Point,
            wrapMode = TextureWrapMode.Clamp
        };
        for (int y = 0; y < texture.height; y++)
        {
            for (int x = 0; x < texture.width; x++)
            {
                Color32 color;
                switch (rows[y][x])
                {
                    case 'o': color = new Color32(235, 104, 37, 255); break;
                    case 'y': color = new Color32(255, 191, 76, 255); break;
                    case 'w': color = new Color32(255, 246, 195, 255); break;
                    default: color = new Color32(0, 0, 0, 0); break;
                }
                texture.SetPixel(x, y, color);
            }
        }
        texture.Apply();

        flashTexture = texture;
        // The flash gets its own copy of the shared material carrying this texture, leaving the
        // impact particles on the plain material.
        flashMaterial = new Material(material) { mainTexture = texture };
        effect.GetComponent<ParticleSystemRenderer>().sharedMaterial = flashMaterial;
        var main = effect.main;
        // Turns on per-axis start size so EmitMuzzleFlash can set width and height separately.
        main.startSize3D = true;
    }

    private void EmitMuzzleFlash(Vector3 origin, Vector2 direction)
    {
        // Aim angle in degrees; it is negated when used as the particle rotation.
        float rotation = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        // The overall scale is 0.85 × a random 0.85–1.15, giving 0.7225–0.9775. At 0.85 the main
        // flash is 8×0.85/24 ≈ 0.283 wide and 7×0.85/24 ≈ 0.248 high, matching the texture's 8:7
        // pixels. It is pushed forward by half its width, so its back edge sits at the muzzle.
        float scale = Random.Range(0.85f, 1.15f) * 0.85f;
        var common = new ParticleSystem.EmitParams
        {
            position = origin + (Vector3)(direction * (4f * scale / 24f)),
            velocity = Vector3.zero,
            rotation = -rotation,
            startLifetime = Random.Range(0.03f, 0.045f),
            startSize3D = new Vector3(8f * scale / 24f, 7f * scale / 24f, 1f),
            startColor = Color.white
        };
        flash.Emit(common, 1);

        // Perpendicular to direction. The negative offset for i=0 and positive for i=1 put the two
        // small flashes on opposite sides of the barrel.
        Vector2 side = new Vector2(-direction.y, direction.x);
        for (int i = 0; i < 2; i++)
        {
            float sideOffset = Random.Range(0.045f, 0.1f) * (i == 0 ? -1f : 1f);
            common.position = origin + (Vector3)(direction * Random.Range(0.17f, 0.27f) + side * sideOffset);
            common.rotation = -rotation + Random.Range(-15f, 15f);
            common.startLifetime = Random.Range(0.025f, 0.04f);
            float spriteScale = Random.Range(0.07f, 0.11f);
            common.startSize3D = new Vector3(spriteScale, spriteScale * 0.75f, 1f);
            flash.Emit(common, 1);
        }

        // Adds four small orange-to-yellow sparks in a ±26° cone along the aim.
        Emit(sparks, origin, direction, 4, 26f, 0.09f, 0.025f,
            new Color(1f, 0.42f, 0.08f), new Color(1f, 0.96f, 0.72f));
    }

    private ParticleSystem CreateEffect(string effectName)
    {
        var effectObject = new GameObject(effectName);
        // The object stays inactive while the particle system is added and configured, so
        // playOnAwake is already off when it first activates.
        effectObject.SetActive(false);
        effectObject.transform.SetParent(transform, false);
        var effect = effectObject.AddComponent<ParticleSystem>();
        var main = effect.main;
        main.playOnAwake = false;
        main.loop = false;
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        var emission = effect.emission;
        // Emission is off, so particles appear only through explicit Emit calls.
        emission.enabled = false;
        var renderer = effect.GetComponent<ParticleSystemRenderer>();
        renderer.sharedMaterial = material;
        renderer.sortingOrder = effectsSortingOrder + 1;
        effectObject.SetActive(true);
        return effect;
    }

    private static void Emit(ParticleSystem effect, Vector3 origin, Vector2 direction, int count, float spread,
        float lifetime, float size, Color darkColor, Color lightColor)
    {
        // Each particle gets its own random turn within ±spread degrees and a speed of 1–6 units
        // per second along the turned direction. It also gets 50–100 % of lifetime, 45–140 % of
        // size and a colour between darkColor and lightColor.
        for (int i = 0; i < count; i++)
        {
            Quaternion turn = Quaternion.Euler(0f, 0f, Random.Range(-spread, spread));
            effect.Emit(new ParticleSystem.EmitParams
            {
                position = origin,
                velocity = turn * (Vector3)direction * Random.Range(1f, 6f),
                startLifetime = lifetime * Random.Range(0.5f, 1f),
                startSize = size * Random.Range(0.45f, 1.4f),
                startColor = Color.Lerp(darkColor, lightColor, Random.value)
            }, 1);
        }
    }

    private void OnDestroy()
    {
        // Destroys objects created at runtime. Disposing the pool runs its destroy action on
        // bullets still held in it.
        Destroy(muzzleLightSprite);
        Destroy(muzzleLightMask);
        pool?.Dispose();
        if (flashMaterial != null)
            Destroy(flashMaterial);
        if (flashTexture != null)
            Destroy(flashTexture);
        if (material != null)
            Destroy(material);
    }
}
