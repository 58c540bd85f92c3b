/*
 * A pistol that fires through PlayerProjectiles. Shots are limited by shotInterval, or by the
 * longer interval while the lighthouse is charging. A second, empty trigger pull is scheduled
 * after the last round.
 */
using System.Collections;
using UnityEngine;

public sealed class PistolWeapon : WeaponBase
{
    [SerializeField, Min(0), Tooltip("Minimum time between shots in seconds.")]
    private float shotInterval = .2f;
    [SerializeField, Min(0)] private float chargingShotInterval = .65f;
    [SerializeField] private PlayerProjectiles projectiles;

    float lastShotTime = float.NegativeInfinity;

    public override bool TryShoot()
    {
        float interval = LighthouseCharger.IsCharging
            ? chargingShotInterval : shotInterval;
        // The cooldown only applies while ammo remains, so an empty pistol reaches base.TryShoot
        // at any rate.
        if (projectiles == null ||
            (CurrentAmmo > 0 && Time.time - lastShotTime < interval) ||
            !base.TryShoot())
            return false;

        lastShotTime = Time.time;
        // When a shot empties the magazine, base.TryShoot runs again 0.15 s later, but only if the
        // pistol is still empty and the audio menu is closed.
        if (CurrentAmmo == 0) StartCoroutine(ClickAfterLastShot());
        return true;
    }

    IEnumerator ClickAfterLastShot()
    {
        yield return new WaitForSeconds(.15f);
        if (CurrentAmmo == 0 && !AudioSettingsMenu.IsOpen) base.TryShoot();
    }

    public override void SetEquipped()
    {
        base.SetEquipped();
        FollowCursor = true;
    }

    public override void Unequip() => FollowCursor = false;

    protected override void Shoot() => projectiles.Fire(this, SoundId.PistolShot);
}
