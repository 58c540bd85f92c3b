/*
 * Implements a hold-to-fire automatic weapon. PressTrigger fires one shot at once and starts a
 * coroutine that keeps calling TryShoot at a rate-limited interval until ReleaseTrigger stops it.
 * The interval is 1/shotsPerSecond, stretched while LighthouseCharger reports charging. Losing
 * focus, pausing, opening the audio settings menu, disabling or unequipping all release the
 * trigger. Spawning each bullet is handed to PlayerProjectiles.Fire together with the shot sound.
 */
using UnityEngine;

/// <summary>
/// Automatic player weapon that keeps firing while the trigger is held.
/// </summary>
public sealed class AssaultRifleWeapon : WeaponBase
{
    [SerializeField] private PlayerProjectiles projectiles;
    [Tooltip("Rounds fired per second while holding the trigger.")]
    [SerializeField, Min(0.1f)] private float shotsPerSecond = 10f;
    [SerializeField, Range(0.1f, 1f)] private float chargingFireRateMultiplier = 0.25f;

    /// <summary>
    /// Starts at negative infinity so the first shot always passes CanFireNow, whatever Time.time
    /// is.
    /// </summary>
    private float lastShotTime = float.NegativeInfinity;
    private Coroutine automaticFire;
    /// <summary>
    /// Minimum gap between shots is 1/(shotsPerSecond × multiplier). At 10 shots per second that is
    /// 0.1 s, and while charging with the 0.25 multiplier it is 1/2.5 = 0.4 s.
    /// </summary>
    private bool CanFireNow => Time.time - lastShotTime >=
        1f / (shotsPerSecond * (LighthouseCharger.IsCharging ? chargingFireRateMultiplier : 1f));

    public override bool TryShoot()
    {
        // base.TryShoot is evaluated last, so the base class is only asked to shoot once
        // projectiles exist and the interval has passed. lastShotTime is stamped only when it
        // reports success.
        if (projectiles == null || !CanFireNow || !base.TryShoot()) return false;
        lastShotTime = Time.time;
        return true;
    }

    /// <inheritdoc />
    public override void PressTrigger()
    {
        if (automaticFire != null || IsReloading || !isActiveAndEnabled || !Application.isFocused) return;
        // With an empty magazine the base shot is called directly, skipping the rate check, and no
        // automatic fire starts.
        if (CurrentAmmo == 0)
        {
            base.TryShoot();
            return;
        }

        TryShoot();
        // If the first shot left the weapon reloading, the coroutine is not started.
        if (!IsReloading)
            automaticFire = StartCoroutine(FireWhileHeld());
    }

    /// <inheritdoc />
    public override void ReleaseTrigger()
    {
        if (automaticFire == null) return;
        StopCoroutine(automaticFire);
        automaticFire = null;
    }

    /// <summary>
    /// Loops until ReleaseTrigger stops it. On an empty magazine it calls base.TryShoot once and
    /// waits for ammo before resuming at the normal rate.
    /// </summary>
    private System.Collections.IEnumerator FireWhileHeld()
    {
        while (true)
        {
            if (CurrentAmmo == 0)
            {
                base.TryShoot();
                yield return new WaitUntil(() => CurrentAmmo > 0);
            }

            yield return new WaitUntil(() => CanFireNow);
            TryShoot();
        }
    }

    private void OnEnable() => AudioSettingsMenu.VisibilityChanged += OnSettingsVisibilityChanged;

    private void OnApplicationFocus(bool focused)
    {
        if (!focused) ReleaseTrigger();
    }

    private void OnApplicationPause(bool paused)
    {
        if (paused) ReleaseTrigger();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        AudioSettingsMenu.VisibilityChanged -= OnSettingsVisibilityChanged;
        ReleaseTrigger();
    }

    private void OnSettingsVisibilityChanged(bool open)
    {
        if (open) ReleaseTrigger();
    }

    /// <inheritdoc />
    public override void SetEquipped()
    {
        base.SetEquipped();
        FollowCursor = true;
    }

    public override void Unequip()
    {
        ReleaseTrigger();
        FollowCursor = false;
    }

    /// <inheritdoc />
    protected override void Shoot() => projectiles.Fire(this, SoundId.modern_guns05COLLECTION_106);
}
