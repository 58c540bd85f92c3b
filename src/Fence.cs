using DefaultNamespace.Global;
using UnityEngine;

/// <summary>
/// A fence zombies break at its repair points. When it breaks, the intact part (sprites and solid
/// colliders) goes, the rubble shows, and the navmesh is rebuilt so paths lead through the gap.
/// </summary>
public sealed class Fence : MonoBehaviour
{
    [SerializeField, Min(1)] private int maxHealth = 150;
    [SerializeField] private Transform[] repairPoints;
    [SerializeField] private GameObject intact;
    [SerializeField] private GameObject broken;
    private SpriteRenderer[] planks;
    private int health;

    public bool IsDestroyed => health <= 0;

    private void Awake()
    {
        health = maxHealth;
        planks = intact.GetComponentsInChildren<SpriteRenderer>();
        if (broken) broken.SetActive(false);
    }

    /// <summary>
    /// The repair point nearest to position; without repair points, the fence's own position.
    /// </summary>
    public Vector3 ClosestRepairPoint(Vector3 position)
    {
        Vector3 closest = transform.position;
        float nearest = float.PositiveInfinity;
        foreach (var point in repairPoints)
        {
            float distance = (point.position - position).sqrMagnitude;
            if (distance >= nearest) continue;
            nearest = distance;
            closest = point.position;
        }
        return closest;
    }

    /// <summary>
    /// Hits on a broken fence and damage of 0 or less are ignored.
    /// </summary>
    public void ApplyDamage(int damage, Transform attacker)
    {
        if (IsDestroyed || damage <= 0) return;
        health = Mathf.Max(0, health - damage);
        if (health == 0) Break();
    }

    private void Break()
    {
        var area = new Bounds(transform.position, Vector3.zero);
        foreach (var plank in planks) area.Encapsulate(plank.bounds);
        intact.SetActive(false);
        if (broken) broken.SetActive(true);
        // About 14 splinters per unit of width, at least 12 and at most 90.
        FenceBreakParticles.Play(area, Mathf.Clamp(Mathf.RoundToInt(area.size.x * 14f), 12, 90));
        MusicSystem.PlaySfx(SoundId.WoodBreak);
        foreach (var navMesh in FindObjectsByType<RuntimeNavMesh2D>(FindObjectsSortMode.None))
            navMesh.RequestRebuild();
    }
}
