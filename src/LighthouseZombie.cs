/*
 * An enemy that walks toward the player within the yard's bounds. While the fence is intact and
 * the zombie is to its left, it goes to the fence and attacks it instead. It takes damage through
 * TakeHit or IDamageable.ApplyDamage.
 */
using UnityEngine;
using DefaultNamespace.Entity;

public sealed class LighthouseZombie : MonoBehaviour, IDamageable
{
    [SerializeField, Min(1)] private int health = 50;
    [SerializeField, Min(0)] private float speed = 0.65f;
    private Transform target;
    private HarborFence fence;
    private SpriteRenderer sprite;
    private Color baseColor;
    private float flashUntil;
    private void Awake() { sprite = GetComponent<SpriteRenderer>(); baseColor = sprite.color; }
    public void SetTarget(Transform player, HarborFence barrier) { target = player; fence = barrier; }
    /// <summary>
    /// Dead zombies ignore hits. At zero health the collider is turned off and the object is
    /// destroyed when the 0.12 s white flash ends.
    /// </summary>
    public void TakeHit(int damage) { if (health <= 0) return; health = Mathf.Max(0, health - damage); flashUntil = Time.time + 0.12f; sprite.color = Color.white; if (health <= 0) { GetComponent<Collider2D>().enabled = false; Destroy(gameObject, 0.12f); } }
    /// <summary>
    /// Float damage is rounded, so 0.4 becomes 0 and the hit only flashes.
    /// </summary>
    public void ApplyDamage(float damage) { if (damage > 0f) TakeHit(Mathf.RoundToInt(damage)); }
    private void Update()
    {
        if (Time.time >= flashUntil) sprite.color = baseColor;
        if (health == 0 || !target) return;
        var destination = target.position;
        destination.x = Mathf.Clamp(destination.x, -4.65f, 1.45f);
        destination.y = Mathf.Clamp(destination.y, -4.35f, -0.2f);
        if (fence && fence.Intact && transform.position.x < fence.transform.position.x)
        {
            destination = fence.transform.position + Vector3.left * 0.38f;
            if (Vector2.Distance(transform.position, destination) <= 0.1f)
            {
                fence.Attack(Time.deltaTime);
                return;
            }
            transform.position = Vector3.MoveTowards(transform.position, destination, speed * Time.deltaTime);
            return;
        }
        // Stops 0.4 units short of the clamped target.
        if (Vector2.Distance(transform.position, destination) > 0.4f) transform.position = Vector3.MoveTowards(transform.position, destination, speed * Time.deltaTime);
    }
}
