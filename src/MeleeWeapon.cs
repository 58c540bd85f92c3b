/*
 * A melee weapon that aims within ±aimLimit and swings through swingArc in a coroutine. It damages
 * each IDamageable in reach at most once per swing. Swing plays a wind-up, a strike and a recovery
 * through Animate, and only the strike phase calls HitInArc, once per frame. HitInArc overlaps a
 * circle around the attacker, filters the hits by angle, and checks line of sight with IsBlocked.
 * CancelSwing stops the coroutine and resets the pose when the weapon is unequipped or disabled.
 */
using System.Collections.Generic;
using DefaultNamespace;
using DefaultNamespace.Entity;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zombie;

public sealed class MeleeWeapon : WeaponBase
{
    [SerializeField, Min(.1f)] private float reach = 1.05f;
    [SerializeField, Range(1, 179)] private float swingArc = 110;
    [SerializeField, Range(0, 180)] private float aimLimit = 25;
    [SerializeField] private LayerMask blockingLayers = ~0;
    [SerializeField] private SpriteRenderer blade;
    [SerializeField] private PlayerProjectiles impactEffects;
    [SerializeField] private Transform owner;

    /// <summary>
    /// Cleared when each swing starts, so a target hit on several strike frames takes damage only
    /// once. The two lists are refilled by each physics query.
    /// </summary>
    readonly HashSet<IDamageable> hitTargets = new();
    readonly List<Collider2D> nearby = new();
    readonly List<RaycastHit2D> obstacles = new();
    Coroutine swing;
    TrailRenderer trail;
    Quaternion restRotation;
    float aimAngle;

    /// <summary>
    /// The rest angle normalized to −180..180, plus 40% of the aim. For example, aiming at 25°
    /// raises the ready pose by 10°.
    /// </summary>
    float ReadyAngle => Mathf.DeltaAngle(0, restRotation.eulerAngles.z) + aimAngle * .4f;
    public bool IsSwinging => swing != null;

    void Awake()
    {
        restRotation = transform.localRotation;
        // The trail sits 0.5 units along the weapon, uses the blade's material, and draws just
        // behind it. It only emits during the strike, and the blade field must be assigned.
        var trailObject = new GameObject("Swing trail");
        trailObject.transform.SetParent(transform, false);
        trailObject.transform.localPosition = new Vector3(.5f, 0);
        trail = trailObject.AddComponent<TrailRenderer>();
        trail.sharedMaterial = blade.sharedMaterial;
        trail.sortingOrder = blade.sortingOrder - 1;
        trail.time = .065f;
        trail.startWidth = .085f;
        trail.endWidth = 0;
        trail.startColor = new Color(1, .88f, .57f, .9f);
        trail.endColor = new Color(1, .65f, .3f, 0);
        trail.emitting = false;
    }

    public override void Unequip()
    {
        FollowCursor = false;
        CancelSwing();
    }
    protected override void OnDisable()
    {
        base.OnDisable();
        CancelSwing();
    }

    public override bool TryShoot()
    {
        // While a swing is running, new swings are refused, and AimAt also ignores the cursor.
        if (!isActiveAndEnabled || swing != null)
            return false;
        Shoot();
        return true;
    }

    public override bool TryReload() => false;

    public override void AimAt(Vector3 cursorPosition)
    {
        if (IsSwinging) return;
        Vector2 direction = Hand != null
            ? (Vector2)Hand.DirectionTo(cursorPosition)
            : (Vector2)transform.parent.InverseTransformPoint(cursorPosition);
        if (direction.sqrMagnitude < .000001f) return;
        // Using Abs(x) measures the angle as if facing right, so mirrored aims give the same
        // value. A cursor at 45° is clamped to 25° with the default limit.
        aimAngle = Mathf.Clamp(Mathf.Atan2(direction.y, Mathf.Abs(direction.x)) * Mathf.Rad2Deg,
            -aimLimit, aimLimit);
        SetSwingAngle(ReadyAngle);
    }

    protected override void Shoot() => swing = StartCoroutine(Swing());

    System.Collections.IEnumerator Swing()
    {
        hitTargets.Clear();
        // The aim is captured once, so the swing keeps its direction. The phases last 0.075 s,
        // 0.11 s and 0.15 s. With the default 110° arc, the strike runs from aim+55° to aim−55°.
        float aim = aimAngle;
        float halfArc = swingArc * .5f;
        float rest = ReadyAngle;
        yield return Animate(rest, aim + halfArc, .075f);

        trail.Clear();
        trail.emitting = true;
        MusicSystem.PlaySfx(SoundId.MeleeSwing);
        yield return Animate(aim + halfArc, aim - halfArc, .11f, true);

        trail.emitting = false;
        yield return Animate(aim - halfArc, rest, .15f);
        swing = null;
    }

    System.Collections.IEnumerator Animate(float from, float to, float duration, bool strike = false)
    {
        // Elapsed is clamped to the duration, so the last pass lands exactly on the target angle
        // before the loop ends.
        for (float elapsed = 0;; elapsed = Mathf.Min(duration, elapsed + Time.deltaTime))
        {
            float progress = elapsed / duration;
            float eased = strike ? progress * progress : Mathf.SmoothStep(0, 1, progress);
            SetSwingAngle(Mathf.Lerp(from, to, eased));
            // Hits are tested against the midpoint of the whole strike arc, not the current blade
            // angle, so a target anywhere in the arc can be hit on any strike frame.
            if (strike) HitInArc((from + to) * .5f);
            if (elapsed >= duration) yield break;
            yield return null;
        }
    }

    void SetSwingAngle(float angle)
    {
        // Hand rotation also carries its own forward offset; remove that offset
        // from the animation so the held weapon keeps a continuous pivot.
        if (Hand != null)
            Hand.SetAngle(angle - Mathf.DeltaAngle(0, restRotation.eulerAngles.z));
        else
            transform.localRotation = Quaternion.Euler(0, 0, angle);
    }

    void HitInArc(float aim)
    {
        // Without an owner the root transform counts as the attacker, and its own colliders are
        // never hit.
        Transform attacker = owner != null ? owner : transform.root;
        Vector2 origin = attacker.position;
        Transform heldParent = Hand != null ? Hand.transform.parent : transform.parent;
        // Triggers are included for the zombies. Other triggers, such as a fence's large
        // cursor-targeting field that would catch distant swings, are skipped below, so fences
        // are hit through their solid colliders.
        var filter = new ContactFilter2D { useTriggers = true };
        Physics2D.OverlapCircle(origin, reach, filter, nearby);
        foreach (Collider2D collider in nearby)
        {
            if (collider.transform.IsChildOf(attacker)) continue;
            if (collider.isTrigger && collider.GetComponentInParent<Zombie.Zombie>() == null) continue;
            IDamageable damageable = collider.GetComponentInParent<IDamageable>();
            if (!(damageable is Component component) || component.transform.IsChildOf(attacker)) continue;
            if (hitTargets.Contains(damageable)) continue;
            Vector2 point = collider.ClosestPoint(origin);
            Vector2 toTarget = point - origin;
            // When the origin is inside the collider, ClosestPoint returns the origin itself, so
            // the direction falls back to the bounds centre.
            if (toTarget.sqrMagnitude < .000001f)
                toTarget = (Vector2)collider.bounds.center - origin;

            // A target that overlaps the origin skips the angle test. For other targets, the angle
            // is taken in the held parent's space. For example, with aim 10° and arc 110°, angles
            // from −45° to 65° pass.
            if (!collider.OverlapPoint(origin))
            {
                Vector3 local = heldParent.InverseTransformVector(toTarget);
                float targetAngle = Mathf.Atan2(local.y, local.x) * Mathf.Rad2Deg;
                if (Mathf.Abs(Mathf.DeltaAngle(aim, targetAngle)) > swingArc * .5f)
                    continue;
            }
            if (IsBlocked(origin, toTarget, attacker, component.transform)) continue;
            hitTargets.Add(damageable);
            MusicSystem.PlaySfx(SoundId.MeleeHit);
            if (damageable is Zombie.Zombie) impactEffects?.EmitMeleeBlood(point, toTarget.normalized);
            damageable.ApplyDamage(Damage);
        }
    }

    bool IsBlocked(Vector2 origin, Vector2 toTarget, Transform attacker, Transform target)
    {
        if (toTarget.sqrMagnitude < .000001f) return false;
        var filter = new ContactFilter2D { useTriggers = false };
        filter.SetLayerMask(blockingLayers);
        // Only non-trigger colliders in blockingLayers, up to the target's distance, are checked.
        // Zombies, fences, and the attacker's and target's own colliders never block.
        Physics2D.Raycast(origin, toTarget.normalized, filter, obstacles, toTarget.magnitude);
        foreach (RaycastHit2D hit in obstacles)
        {
            Transform obstacle = hit.collider.transform;
            if (hit.collider.GetComponentInParent<Zombie.Zombie>() != null) continue;
            if (hit.collider.GetComponentInParent<Fence>() != null) continue;
            if (obstacle.IsChildOf(attacker) || obstacle.IsChildOf(target)) continue;
            return true;
        }
        return false;
    }

    void CancelSwing()
    {
        if (swing != null) StopCoroutine(swing);
        swing = null;
        // If the trail was never created, the stop still happens but the pose is left unchanged.
        if (trail == null) return;
        trail.emitting = false;
        trail.Clear();
        if (Hand != null) Hand.SetAngle(0);
        else transform.localRotation = restRotation;
    }
}
