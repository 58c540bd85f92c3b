/*
 * Moves a shot along a straight line by raycasting each step ahead of its position, and reports
 * the first hit that counts, or the end of its range, to the owning PlayerProjectiles.
 * LaunchFromPlayer first traces from the player to the muzzle so obstacles in between are caught.
 * The shot then flies along the aim heading. Update advances it by speed times frame time, never
 * past the remaining range.
 */
using DefaultNamespace;
using DefaultNamespace.Entity;
using System.Collections.Generic;
using UnityEngine;

public sealed class PlayerProjectile : MonoBehaviour
{
    [SerializeField, Min(1f)] private float speed = 70f;
    /// <summary>
    /// Reused for every raycast so each step avoids a new allocation.
    /// </summary>
    private readonly List<RaycastHit2D> hits = new();
    private PlayerProjectiles owner;
    private Vector3 position;
    private Vector2 direction;
    private ContactFilter2D filter;
    private float remaining;
    private float damage;

    public void Initialize(PlayerProjectiles source) => owner = source;

    public void Launch(Vector3 origin, Vector2 heading, float range,
        LayerMask mask, float shotDamage)
    {
        position = origin;
        direction = heading;
        remaining = range;
        damage = shotDamage;
        filter.SetLayerMask(mask);
        filter.useTriggers = true;
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        transform.SetPositionAndRotation(origin, Quaternion.Euler(0f, 0f, angle));
        gameObject.SetActive(true);
    }

    public void LaunchFromPlayer(Vector3 playerOrigin, Vector3 muzzle, Vector2 heading,
        float range, LayerMask mask, float shotDamage)
    {
        Vector2 muzzleOffset = muzzle - playerOrigin;
        // The first leg runs from the player toward the muzzle; if the two points coincide, the
        // aim heading is used instead.
        Launch(playerOrigin, muzzleOffset.sqrMagnitude > 0.000001f ? muzzleOffset.normalized : heading, range, mask, shotDamage);
        Advance(Mathf.Min(remaining, muzzleOffset.magnitude));
        // An inactive object means that first leg already ended the shot.
        if (!gameObject.activeSelf)
            return;
        direction = heading.normalized;
        transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
    }

    private void Update() => Advance(Mathf.Min(remaining, speed * Time.deltaTime));

    private void Advance(float step)
    {
        if (step <= 0f) return;

        Physics2D.Raycast(position, direction, filter, hits, step);
        foreach (var hit in hits)
        {
            // The owner's own colliders, triggers outside zombies, and fences are passed through;
            // the first other hit ends the shot.
            if (hit.collider.transform.IsChildOf(owner.transform)) continue;
            if (hit.collider.isTrigger &&
                hit.collider.GetComponentInParent<Zombie.Zombie>() == null)
                continue;
            if (hit.collider.GetComponentInParent<Fence>() != null) continue;
            owner.Finish(this, hit, damage);
            return;
        }

        position += (Vector3)(direction * step);
        remaining -= step;
        transform.position = position;
        // Range used up with no hit reports a default hit.
        if (remaining <= 0f) owner.Finish(this, default, damage);
    }
}
