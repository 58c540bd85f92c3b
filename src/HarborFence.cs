/*
 * Keeps fence health between 0 and maxHealth, lowering it in Attack and raising it more slowly in
 * Repair, and shows a count of planks that matches the health.
 */
using UnityEngine;

/// <summary>
/// A fence whose planks disappear as it takes damage and come back as it
/// is repaired.
/// </summary>
public sealed class HarborFence : MonoBehaviour
{
    [SerializeField] [Min(1f)] private float maxHealth = 100f;
    [SerializeField] [Min(1f)] private float damagePerSecond = 18f;
    [SerializeField] [Range(0f, 0.95f)] private float repairFraction = 0.45f;
    [SerializeField] private SpriteRenderer[] planks;
    private float health;

    public bool Intact => health > 0f;

    private void Awake()
    {
        SetHealth(maxHealth);
    }

    public void Attack(float seconds)
    {
        SetHealth(health - damagePerSecond * seconds);
    }

    public void Repair(float seconds)
    {
        SetHealth(health + damagePerSecond * repairFraction * seconds);
    }

    private void SetHealth(float value)
    {
        health = Mathf.Clamp(value, 0f, maxHealth);
        for (int i = 0; i < planks.Length; i++)
        {
            // Plank i shows only while health is above its share. With 4 planks and maxHealth 100,
            // health 60 shows planks 0 to 2 (thresholds 0, 25 and 50), and health 0 hides them
            // all.
            planks[i].enabled = health > maxHealth * i / planks.Length;
        }
    }
}
