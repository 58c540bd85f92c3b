/*
 * Tracks player health between zero and a maximum. Damage pushes back the start of regeneration,
 * and FixedUpdate then regenerates only up to a percentage cap. Every change goes through
 * SetHealth, which clamps the value, reports the normalized health, and on the drop to zero plays
 * the death sound and raises OnDeath.
 */
using DefaultNamespace.Entity;
using System;
using UnityEngine;
using UnityEngine.Events;

public sealed class PlayerHealth : MonoBehaviour, IDamageable
{
    [SerializeField, Min(1f)] private float maxHealth = 100f;
    [SerializeField, Min(0f)] private float currentHealth = 100f;
    [Header("Regeneration")]
    [SerializeField, Min(0f)] private float regenerationDelay = 3f;
    [SerializeField, Min(0f)] private float regenerationPerSecond = 5f;
    [SerializeField, Range(0f, 100f)] private float regenerationHealthCapPercent = 50f;
    [SerializeField] private float resistanceFactor;
    private float regenerationStartsAt;
    public UnityEvent OnDeath;
    public float NormalizedHealth => Mathf.Clamp01(currentHealth / maxHealth);
    public event Action<float> HealthChanged;
    public bool IsInvulnerable { get; set; }

    public void AddHealth(float amount)
    {
        if (amount > 0f) SetHealth(currentHealth + amount);
    }

    public void Damage(float amount)
    {
        if (amount <= 0f || IsInvulnerable) return;
        // Each hit restarts the wait, so regeneration needs regenerationDelay seconds without
        // damage.
        regenerationStartsAt = Time.time + regenerationDelay;
        SetHealth(currentHealth - amount);
    }
    public void ApplyDamage(float damage)
    {
        Damage(damage);
    }

    private void FixedUpdate()
    {
        // With 100 max health and a 50% cap, regeneration stops at 50 and never lowers health that
        // is already above it.
        float cap = maxHealth * (regenerationHealthCapPercent / 100f);
        if (currentHealth <= 0f || currentHealth >= cap ||
            regenerationPerSecond <= 0f || Time.time < regenerationStartsAt)
            return;
        SetHealth(Mathf.Min(cap, currentHealth + regenerationPerSecond * Time.fixedDeltaTime));
    }

    private void SetHealth(float value)
    {
        float clamped = Mathf.Clamp(value, 0f, maxHealth);
        // Unchanged values raise no event, for example damage at zero health.
        if (clamped == currentHealth) return;
        // Death fires only on the transition from alive to zero, never again while health stays at
        // zero.
        bool droppedToDeath = currentHealth > 0f && clamped == 0f;
        currentHealth = clamped;
        HealthChanged?.Invoke(NormalizedHealth);
        if (droppedToDeath)
        {
            MusicSystem.PlaySfx(SoundId.PlayerDeath, false);
            OnDeath?.Invoke();
        }
    }
    public void OnDeathTest()
    {
        OnDeath?.Invoke();
    }
}
