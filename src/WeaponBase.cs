using System.Collections;
using UnityEngine;

/// <summary>
/// Held weapon. Exposes the shoot pose aim maths so projectile weapons
/// spawn from their visible sprite, plus magazine ammo, reload timing,
/// and recoil.
/// </summary>
public abstract class WeaponBase : MonoBehaviour
{
    [SerializeField, Min(0f)] private float reloadDurationWithoutAudio = 0.748f;
    [SerializeField]
    private Vector2 muzzleOffset = new(0.333f, 0.063f);
    [SerializeField] private SpriteRenderer weaponSprite;
    [SerializeField] private Sprite magazineSprite;
    [SerializeField] private Vector2 magazineOffset;
    [SerializeField, Min(0f)] private float damage = 10f;
    [SerializeField, Min(0)] private int maxAmmo = 12;
    [SerializeField, Min(0)] private int currentAmmo = 12;
    [SerializeField, Min(0)] private int reserveAmmo = 36;

    /// <summary>Damage one shot of this weapon deals to a zombie by default.</summary>
    public float Damage => damage;

    /// <summary>HUD weapon icon (null without a weapon sprite renderer).</summary>
    public Sprite Icon => weaponSprite != null ? weaponSprite.sprite : null;

    /// <summary>Rounds left in the magazine.</summary>
    public int CurrentAmmo => currentAmmo;

    /// <summary>Magazine capacity.</summary>
    public int MaxAmmo => maxAmmo;

    public int ReserveAmmo => reserveAmmo;

    public event System.Action AmmoChanged;

    /// <summary>True while a timed reload action is running.</summary>
    public bool IsReloading => reload != null;

    private Coroutine reload;

    protected PlayerHand Hand => hand;
    [SerializeField] private PlayerHand hand;

    protected bool FollowCursor { get; set; }

    /// <summary>
    /// Where the next projectile leaves the weapon, and the direction it flies.
    /// </summary>
    public void GetShotPose(out Vector3 origin, out Vector2 direction)
    {
        // Shots follow the weapon's own +X axis, so a hand rig rotating the parent still aims the
        // projectile correctly.
        direction = ((Vector2)transform.TransformVector(Vector3.right)).normalized;
        // The muzzle Y offset is mirrored with flipY so the origin stays on the visible barrel
        // after the sprite flips.
        origin = weaponSprite != null
            ? weaponSprite.transform.TransformPoint(new(muzzleOffset.x,
                weaponSprite.flipY ? -muzzleOffset.y : muzzleOffset.y))
            : transform.TransformPoint(muzzleOffset);
    }

    /// <summary>Point the weapon at a world position (no-op unless it follows the cursor).</summary>
    public virtual void AimAt(Vector3 cursorPosition)
    {
        if (!FollowCursor)
        {
            return;
        }

        // localPosition is in parent space, so the cursor is converted into the same space before
        // subtracting.
        var localCursor = transform.parent != null
            ? transform.parent.InverseTransformPoint(cursorPosition)
            : cursorPosition;
        Vector2 direction = localCursor - transform.localPosition;
        // A cursor sitting on the pivot gives a near-zero vector whose atan2 angle is unstable, so
        // the previous aim is kept.
        if (direction.sqrMagnitude < 0.000001f)
        {
            return;
        }
        // With a hand rig, the hand decides the aim direction.
        if (hand != null)
        {
            direction = hand.DirectionTo(cursorPosition);
        }
        var angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        if (hand != null)
        {
            hand.SetAngle(angle);
        }
        else
        {
            transform.localRotation = Quaternion.Euler(0f, 0f, angle);
        }

        // Mirror the gun sprite along local Y when aiming back into the left
        // hemisphere, instead of rendering it upside down after rotating past
        // vertical. The shot direction stays continuous because it comes from
        // atan2, not from the visual flip.
        if (weaponSprite != null && Mathf.Abs(direction.x) > 0.001f)
        {
            weaponSprite.flipY = direction.x < 0f;
        }
    }

    /// <summary>Kick for a fired shot.</summary>
    public void ApplyRecoil()
    {
        if (hand != null)
        {
            hand.KickBack();
        }
    }

    /// <summary>Called when the weapon becomes the player's equipped weapon.</summary>
    public virtual void SetEquipped()
    {
        // Switching to an empty weapon starts a reload straight away.
        if (currentAmmo == 0)
        {
            TryReload();
        }
    }

    /// <summary>Called when the player switches to another weapon.</summary>
    public virtual void Unequip()
    {
    }

    /// <summary>Begin a reload if the magazine isn't full and reserve rounds
    /// exist. Plays the reload sound and drops the magazine.</summary>
    public virtual bool TryReload()
    {
        if (!isActiveAndEnabled || IsReloading || currentAmmo >= maxAmmo
            || reserveAmmo <= 0)
        {
            return false;
        }

        // Discrete fire modes are released first so a held trigger does not carry over the reload.
        ReleaseTrigger();
        // The reload sound sets the timing; the timer is only a no-sound fallback.
        float duration = MusicSystem.PlayTimedSfx(SoundId.Reload);
        // A non-positive duration means no sound played, so the serialized fallback time is used.
        if (duration <= 0f)
        {
            duration = reloadDurationWithoutAudio;
        }
        reload = StartCoroutine(FinishReload(duration));
        if (magazineSprite != null && weaponSprite != null)
        {
            // The magazine offset mirrors like the muzzle so the dropped magazine appears where
            // the sprite shows it.
            var local = magazineOffset;
            if (weaponSprite.flipY)
            {
                local.y = -local.y;
            }
            Vector3 world = weaponSprite.transform.TransformPoint(local);
            MagazineDrop.Play(magazineSprite, weaponSprite, world, hand);
            if (hand != null)
            {
                hand.BeginReload(weaponSprite, magazineSprite, local, duration);
            }
        }
        return true;
    }

    IEnumerator FinishReload(float duration)
    {
        yield return new WaitForSeconds(duration);
        // IsReloading is cleared before AmmoChanged so listeners can shoot or reload again at
        // once.
        reload = null;
        if (hand != null)
        {
            hand.EndReload();
        }
        // Loads only what fits and what is held, e.g. max 12, current 3, reserve 5 gives 5 loaded,
        // 8 in the magazine, 0 reserve.
        int load = Mathf.Min(maxAmmo - currentAmmo, reserveAmmo);
        currentAmmo += load;
        reserveAmmo -= load;
        AmmoChanged?.Invoke();
    }

    protected virtual void OnDisable()
    {
        if (!IsReloading)
        {
            return;
        }
        // A reload cut short by disabling moves no rounds, and the hand rig is released.
        StopCoroutine(reload);
        reload = null;
        if (hand != null)
        {
            hand.EndReload();
        }
    }

    /// <summary>Deposit pickup rounds into the reserve. An empty magazine
    /// starts a reload.</summary>
    public bool AddReserveAmmo(int amount)
    {
        // Caps the sum at int.MaxValue; zero, negative or no room left returns false.
        int add = Mathf.Min(amount, int.MaxValue - reserveAmmo);
        if (add <= 0)
        {
            return false;
        }
        reserveAmmo += add;
        AmmoChanged?.Invoke();
        if (currentAmmo == 0)
        {
            TryReload();
        }
        return true;
    }

    /// <summary>Raised on a dry fire with the duration of the jam sound.</summary>
    public event System.Action<WeaponBase, float> DryFired;
    private float dryFireEndsAt;

    /// <summary>Consume a round and fire. With an empty magazine, reloads if
    /// reserve rounds exist, otherwise plays the dry jam sound.</summary>
    public virtual bool TryShoot()
    {
        if (!isActiveAndEnabled || IsReloading)
        {
            return false;
        }
        if (currentAmmo <= 0)
        {
            // With reserve rounds the empty pull starts a reload instead of the jam sound.
            if (TryReload())
            {
                return false;
            }
            // Further pulls stay silent until the current jam sound has finished.
            if (Time.time < dryFireEndsAt)
            {
                return false;
            }
            float dryDuration = MusicSystem.PlayTimedSfx(SoundId.DryJam);
            dryFireEndsAt = Time.time + dryDuration;
            DryFired?.Invoke(this, dryDuration);
            return false;
        }
        currentAmmo--;
        Shoot();
        AmmoChanged?.Invoke();
        // Firing the last round starts a reload automatically.
        if (currentAmmo == 0)
        {
            TryReload();
        }
        return true;
    }

    protected abstract void Shoot();

    /// <summary>Fire input pressed.</summary>
    public virtual void PressTrigger()
    {
        TryShoot();
    }

    /// <summary>Releases discrete fire modes before weapon switch/reload.</summary>
    public virtual void ReleaseTrigger()
    {
    }

    protected virtual void OnValidate()
    {
        // Keeps inspector values in range: the magazine never exceeds capacity and the reserve is
        // never negative.
        currentAmmo = Mathf.Clamp(currentAmmo, 0, maxAmmo);
        reserveAmmo = Mathf.Max(0, reserveAmmo);
    }
}
