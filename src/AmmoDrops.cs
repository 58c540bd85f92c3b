/*
 * Spawns ammo and grenade crates that fly along an arc to a landing spot, where the player picks
 * them up by walking onto them, or they are destroyed when their time runs out. The public Try
 * methods, a repeating supply timer and zombie deaths all lead into TrySpawn. TrySpawn checks the
 * crate limit, the cooldown and the landing spot, then records a Box. Update moves each Box until
 * its LandedAt time, runs its landing effects once, and removes it on expiry or pickup. A landing
 * spot counts only if a nav-mesh path leads to it from the player's feet.
 */
using UnityEngine;
using UnityEngine.AI;
using DefaultNamespace;
using DefaultNamespace.Global;
using Zombie;

public sealed class AmmoDrops : MonoBehaviour {
    /// <summary>
    /// One record per crate, holding its flight endpoints and times. A null Type marks a grenade
    /// crate, and Rounds is the amount granted on pickup. HasLanded makes the landing snap and
    /// effects run only once.
    /// </summary>
    private sealed class Box {
        public readonly GameObject Instance;
        public readonly Vector2 From, Landing;
        public readonly float SpawnedAt, LandedAt, ExpiresAt;
        public readonly WeaponType? Type;
        public readonly int Rounds;
        public bool HasLanded;
        public GameObject Parachute;

        public Box(GameObject instance, Vector2 from, Vector2 landing, float spawnedAt, float landedAt, float expiresAt, WeaponType? type, int rounds) {
            Instance = instance; From = from; Landing = landing; SpawnedAt = spawnedAt;
            LandedAt = landedAt; ExpiresAt = expiresAt; Type = type; Rounds = rounds;
        }
    }

    [SerializeField] private PlayerAttackSystem inventory;
    [SerializeField] private GameObject pistolCratePrefab;
    [SerializeField] private GameObject rifleCratePrefab;
    [SerializeField, Min(1)] private int pistolRounds = 12, rifleRounds = 30;
    [SerializeField, Min(1)] private int grenadesPerCrate = 5;
    /// <summary>
    /// Chance that a supply drop, whether scheduled or triggered by a zombie death, carries
    /// grenades instead of ammo.
    /// </summary>
    [SerializeField, Range(0f, 1f)] private float grenadeSupplyChance = 0.25f;
    /// <summary>
    /// Minimum gap in seconds between any two spawns, shared by every entry point. A supply attempt
    /// that falls inside the cooldown is simply dropped.
    /// </summary>
    [SerializeField, Min(0f)] private float cooldown = 2f;
    [SerializeField, Min(.1f)] private float lifetime = 20f;
    [SerializeField, Min(.1f)] private float pickupRadius = .45f;
    /// <summary>
    /// Each pair is read as a (min, max) range for Random.Range when picking a random supply
    /// landing point.
    /// </summary>
    [SerializeField] private Vector2 courtyardLandingX = new Vector2(-3f, 4f);
    [SerializeField] private Vector2 courtyardLandingY = new Vector2(-4f, -0.6f);
    [SerializeField] private Vector2 testThrowFrom;
    [SerializeField] private Vector2 testLanding;
    [SerializeField] private Sprite parachuteSource;
    [SerializeField] private Collider2D playerFeet;
    private Sprite parachuteSprite;

    /// <summary>
    /// The crate limit counts crates still in flight as well as landed ones.
    /// </summary>
    private const int MaxBoxes = 2;
    private const float SupplyInterval = 35f;
    private readonly System.Collections.Generic.List<Box> boxes = new();
    private float nextDrop, nextSupply;
    private RuntimeNavMesh2D navigation;
    /// <summary>
    /// Reused by every reachability query instead of allocating a new path each time.
    /// </summary>
    private NavMeshPath landingPath;

    /// <summary>
    /// A flight time of 0 gives LandedAt equal to SpawnedAt, so the crate lands on the next Update
    /// with no parachute, sound or landing particles.
    /// </summary>
    public bool TryDrop(WeaponType type, Vector2 position) => TrySpawn(type, position, position, 0f);
    public bool TryThrow(WeaponType type, Vector2 from, Vector2 landing) => TrySpawn(type, from, landing, 0.45f);
    public bool TryThrowGrenades(Vector2 from, Vector2 landing) => TrySpawn(null, from, landing, 1.2f);

    [ContextMenu("Test Throw Pistol Ammo")]
    private void TestThrowPistol() => TestThrow(WeaponType.Pistol);

    [ContextMenu("Test Throw Rifle Ammo")]
    private void TestThrowRifle() => TestThrow(WeaponType.AssaultRifle);

    /// <summary>
    /// Uses the inspector fields testThrowFrom and testLanding, and only works in play mode.
    /// </summary>
    private void TestThrow(WeaponType type) {
        if (Application.isPlaying && !TryThrow(type, testThrowFrom, testLanding)) {
            Debug.Log("Ammo throw unavailable. Check the prefab, cooldown and active crate limit.", this);
        }
    }

    private bool TrySpawn(WeaponType? type, Vector2 from, Vector2 landing, float flightTime) {
        // A rifle uses the rifle prefab, while a pistol or null (grenades) uses the pistol prefab.
        // Any other weapon type yields null, so the spawn fails.
        var prefab = type == WeaponType.AssaultRifle ? rifleCratePrefab : type is null or WeaponType.Pistol ? pistolCratePrefab : null;
        if (!isActiveAndEnabled || prefab == null || boxes.Count >= MaxBoxes || Time.time < nextDrop) return false;
        // The landing check runs a nav-mesh path query and a physics overlap, so it comes after
        // the cheaper checks above.
        if (!IsLandingClear(landing)) return false;
        var instance = Instantiate(prefab, from, Quaternion.identity, transform);
        int rounds = type == WeaponType.Pistol ? pistolRounds
            : type == WeaponType.AssaultRifle ? rifleRounds : grenadesPerCrate;
        if (type == null) MarkGrenadeCrate(instance);
        // Expiry is counted from touchdown, not from spawn. For example, a throw at t=10 with 0.45
        // s of flight lands at 10.45 and, with a lifetime of 20, expires at 30.45.
        float landedAt = Time.time + flightTime;
        boxes.Add(new Box(instance, from, landing, Time.time, landedAt, landedAt + lifetime, type, rounds));
        if (flightTime > 0f) MusicSystem.PlaySfx(SoundId.AirDrop);
        // boxes[^1] is the Box added just above.
        if (flightTime > 0f) boxes[^1].Parachute = AttachParachute(instance);
        nextDrop = Time.time + cooldown;
        return true;
    }

    private void Update() {
        float now = Time.time;
        if (now >= nextSupply) SendScheduledSupply();
        // The loop runs backwards so that RemoveAt does not skip the next entry.
        for (int boxIndex = boxes.Count - 1; boxIndex >= 0; boxIndex--) {
            var box = boxes[boxIndex];
            if (now < box.LandedAt) {
                float progress = Mathf.InverseLerp(box.SpawnedAt, box.LandedAt, now);
                // The term 4p(1-p) is 0 at both ends and 1 at p=0.5, so the crate rises 0.65 units
                // above the straight line at mid-flight.
                box.Instance.transform.position = Vector2.Lerp(box.From, box.Landing, progress)
                    + Vector2.up * (4f * progress * (1f - progress) * 0.65f);
                // Two full wobbles, damped by sin(πp) to zero at takeoff and at landing, with at
                // most 9 degrees of tilt.
                float flutter = Mathf.Sin(progress * Mathf.PI * 4f) * Mathf.Sin(progress * Mathf.PI);
                box.Instance.transform.rotation = Quaternion.Euler(0f, 0f, flutter * 9f);
            } else {
                if (!box.HasLanded) {
                    // Snaps to the exact landing point because the last in-flight frame can stop
                    // short of it.
                    box.Instance.transform.position = box.Landing;
                    box.Instance.transform.rotation = Quaternion.identity;
                    box.HasLanded = true;
                    // True only for crates that flew (flight time above 0), so dropped crates skip
                    // the parachute removal and effects.
                    if (box.LandedAt > box.SpawnedAt) {
                        if (box.Parachute != null) box.Parachute.SetActive(false);
                        FenceBreakParticles.Play(new Bounds(box.Landing, new Vector3(.55f, .18f)), 16, true);
                        MusicSystem.PlaySfx(SoundId.WoodBreak);
                    }
                }
                // Expiry is tested first, so a crate that has expired is removed without giving
                // its contents.
                if (now >= box.ExpiresAt || TryCollect(box)) {
                    Destroy(box.Instance);
                    boxes.RemoveAt(boxIndex);
                }
            }
        }
    }

    private bool TryCollect(Box box) {
        if (inventory == null || playerFeet == null || !playerFeet.enabled) return false;
        // Compares the squared distance from the nearest point of the feet collider. With
        // pickupRadius 0.45 the limit is 0.2025.
        if ((playerFeet.ClosestPoint(box.Landing) - box.Landing).sqrMagnitude > pickupRadius * pickupRadius) return false;
        // If the weapon is missing or AddReserveAmmo returns false, the crate stays and is tried
        // again each frame until it expires.
        bool collected = !box.Type.HasValue ? inventory.AddGrenades(box.Rounds)
            : inventory.GetWeapon(box.Type.Value) is { } weapon && weapon.AddReserveAmmo(box.Rounds);
        if (!collected) return false;
        MusicSystem.PlaySfx(SoundId.AmmoCrateCollect);
        return true;
    }

    /// <summary>
    /// Tints the crate and lays the grenade icon over its sprite center, one sorting order higher.
    /// This needs a SpriteRenderer with a sprite on the prefab.
    /// </summary>
    private static void MarkGrenadeCrate(GameObject crate) {
        crate.name = "Grenade supply crate";
        var renderer = crate.GetComponent<SpriteRenderer>();
        renderer.color = new Color(.82f, .93f, .64f);
        var marker = new GameObject("Grenade crate marker").AddComponent<SpriteRenderer>();
        marker.transform.SetParent(crate.transform, false);
        marker.transform.localPosition = renderer.sprite.bounds.center;
        marker.sprite = GrenadeProjectile.Icon;
        marker.sortingLayerID = renderer.sortingLayerID;
        marker.sortingOrder = renderer.sortingOrder + 1;
    }

    private GameObject AttachParachute(GameObject crate) {
        if (parachuteSource == null) return null;
        // The trimmed parachute sprite is built once and cached. The rect is raised 11 pixels and
        // shortened by the same amount, cutting that many pixels off the bottom, and the pivot
        // sits at bottom-center.
        if (parachuteSprite == null) {
            var frame = parachuteSource.rect;
            float inset = 11f;
            frame.y += inset; frame.height -= inset;
            parachuteSprite = Sprite.Create(parachuteSource.texture, frame, new Vector2(.5f, 0f),
                parachuteSource.pixelsPerUnit);
        }
        var anchor = new GameObject("Ammo parachute"); anchor.transform.SetParent(crate.transform, false);
        var renderer = crate.GetComponent<SpriteRenderer>();
        var bounds = renderer.sprite.bounds;
        // Takes 14 source pixels as the parachute width and scales it to 78% of the crate width.
        // For example, a crate 1 unit wide at 16 pixels per unit gives 1 × 0.78 / 0.875 ≈ 0.89.
        float spriteWidth = 14f / parachuteSource.pixelsPerUnit;
        anchor.transform.localScale = Vector3.one * (bounds.size.x * .78f / spriteWidth);
        anchor.transform.localPosition = new Vector3(bounds.center.x, bounds.max.y - bounds.size.y * .14f, 0f);
        var shade = anchor.AddComponent<SpriteRenderer>(); shade.sprite = parachuteSprite;
        shade.sharedMaterial = renderer.sharedMaterial;
        shade.sortingLayerID = renderer.sortingLayerID; shade.sortingOrder = renderer.sortingOrder + 1;
        return anchor;
    }

    private void OnDestroy() {
        // Frees the sprite created at runtime by AttachParachute.
        if (parachuteSprite != null) Destroy(parachuteSprite);
    }

    private void OnEnable() {
        nextSupply = Time.time + SupplyInterval;
        Zombie.Zombie.Died += OnZombieDied;
    }

    private void SendScheduledSupply() {
        // Advances from the previous target rather than from the current time, so the schedule
        // stays fixed even when an attempt fails.
        nextSupply += SupplyInterval;
        TrySendSupply();
    }

    private void OnZombieDied() { if (Random.value < .15f) TrySendSupply(); }

    private void TrySendSupply() {
        if (inventory == null) return;
        // With the default chance of 0.25: grenades 25%, otherwise rifle ammo at 37.5% when the
        // rifle is available, else pistol ammo. Without the rifle, pistol ammo gets the full 75%.
        WeaponType? type = Random.value < grenadeSupplyChance ? null
            : inventory.IsWeaponAvailable(WeaponType.AssaultRifle) && Random.value < .5f
                ? WeaponType.AssaultRifle : WeaponType.Pistol;
        // Tries up to 16 random points. If none is clear, no supply is sent this time.
        for (int attempt = 0; attempt < 16; attempt++) {
            var landing = new Vector2(Random.Range(courtyardLandingX.x, courtyardLandingX.y),
                                      Random.Range(courtyardLandingY.x, courtyardLandingY.y));
            if (!IsLandingClear(landing)) continue;
            SendSupplyTo(type, landing);
            return;
        }
    }

    private void SendSupplyTo(WeaponType? type, Vector2 landing) {
        var camera = Camera.main; var from = landing + Vector2.up * 12f;
        if (camera != null) {
            // Starts 1 unit above the top edge of the camera view at the landing point's depth,
            // and never less than 1 unit above the landing. The x value is kept, so the crate
            // falls straight down.
            var view = camera.WorldToViewportPoint(landing); var topEdge = camera.ViewportToWorldPoint(new Vector3(.5f, 1f, view.z));
            from.y = Mathf.Max(landing.y + 1f, topEdge.y + 1f);
        }
        // TrySpawn checks the landing again and may still fail on the limit or cooldown. Its
        // result is ignored here.
        TrySpawn(type, from, landing, 1.2f);
    }

    private bool IsLandingClear(Vector2 landing) {
        if (!IsLandingReachable(landing)) return false;
        foreach (var overlap in Physics2D.OverlapBoxAll(landing, new Vector2(.9f, .65f), 0f))
            if (!overlap.isTrigger && overlap != playerFeet || overlap.isTrigger && overlap.TryGetComponent<LighthouseCharger>(out _)) return false;
        // Keeps new landings at least 1 unit away from every existing crate's landing.
        foreach (var box in boxes) if ((box.Landing - landing).sqrMagnitude < 1f) return false;
        return true;
    }

    private bool IsLandingReachable(Vector2 landing) {
        if (playerFeet == null || !playerFeet.enabled) return false;
        if (navigation == null) navigation = FindFirstObjectByType<RuntimeNavMesh2D>();
        // Reports unreachable while the nav mesh is rebuilding.
        if (navigation != null && navigation.IsUpdating) return false;
        // Uses agent type 0 when no RuntimeNavMesh2D is found, and all areas.
        var filter = new NavMeshQueryFilter { agentTypeID = navigation != null ? navigation.Surface.agentTypeID : 0, areaMask = ~0 };
        // The player's position may snap up to 0.3 units, but the landing only 0.05, so the
        // landing must lie almost exactly on the mesh.
        if (!NavMesh.SamplePosition(playerFeet.bounds.center, out var origin, .3f, filter)
            || !NavMesh.SamplePosition(landing, out var destination, .05f, filter)) return false;
        landingPath ??= new NavMeshPath();
        return NavMesh.CalculatePath(origin.position, destination.position, filter, landingPath)
            && landingPath.status == NavMeshPathStatus.PathComplete;
    }

    private void OnDisable() {
        Zombie.Zombie.Died -= OnZombieDied;
        // Crates still in flight are destroyed too. The cooldown and supply timer are not reset;
        // OnEnable sets a new supply time.
        foreach (var box in boxes) Destroy(box.Instance);
        boxes.Clear();
    }
}
