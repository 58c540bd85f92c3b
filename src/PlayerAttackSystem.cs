/*
 * Routes player input to the equipped child weapon and runs grenade aiming, throwing and the
 * camera shake from explosions. Each frame Update reads the grenade aim action and the cursor from
 * facing, clamps and smooths an aim offset, and finds a landing on the NavMesh. While the button
 * is held it draws an arc preview; on release it launches a projectile. ShakeFromGrenade records a
 * strength and an end time, which LateUpdate turns into a fading camera offset that
 * ResetGrenadeShake removes. TryEquip and ApplyWeapon keep the selected weapon active and
 * deactivate the others, and a dry fire with no reserve ammo schedules a delayed switch to a
 * loaded weapon.
 */
using System;
using System.Collections;
using AYellowpaper.SerializedCollections;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;

/// <summary>
/// Routes player inputs to weapons without knowing concrete firearm rules.
/// The assault rifle stays locked until it is unlocked in-game.
/// </summary>
public class PlayerAttackSystem : MonoBehaviour
{
    [Header("Grenades"), SerializeField, Min(0)]
    private int startingGrenades = 3;
    [SerializeField, Min(0.1f)] private float grenadeRange = 11f;
    [SerializeField, Min(0.1f)] private float grenadeBlastRadius = 2.8f;
    [SerializeField, Min(0f)] private float grenadeDamage = 105f;

    [SerializeField]
    private SerializedDictionary<WeaponType, WeaponBase> weapons = new();

    private static readonly WeaponType[] WeaponOrder =
    {
        WeaponType.Melee, WeaponType.Pistol, WeaponType.AssaultRifle
    };

    private InputAction grenadeAimAction;
    private Collider2D grenadeFeet;
    private SpriteRenderer[] grenadeArc;
    private bool aimingGrenade;
    private Vector2 grenadeAimOffset;
    private Camera grenadeShakeCamera;
    private Vector3 grenadeShakeOffset;
    private float grenadeShakeUntil;
    private float grenadeShakeStrength;
    private const float GrenadeShakeDuration = .46f;
    public int GrenadeCount { get; private set; }
    public event Action GrenadesChanged;

    public bool AddGrenades(int count)
    {
        // The clamp stops GrenadeCount from overflowing int. A zero or negative count is accepted
        // as 0, which returns false and raises no event; adding 2 to 3 grenades gives 5.
        var accepted = Mathf.Clamp(count, 0, int.MaxValue - GrenadeCount);
        if (accepted == 0)
            return false;
        GrenadeCount += accepted;
        GrenadesChanged?.Invoke();
        return true;
    }

    private void Update()
    {
        // The action is looked up lazily, so the lookup is retried each frame until PlayerInput
        // supplies it.
        if (grenadeAimAction == null)
            grenadeAimAction = GetComponent<PlayerInput>()?.actions?.FindAction("GrenadeAim");
        // Any blocking condition cancels the aim and hides the preview: no action, an unfocused
        // window, an open menu or minigame, paused time, no grenades, or no cursor. Because
        // aimingGrenade is reset, aiming resumes only on a fresh press.
        if (grenadeAimAction == null || !grenadeAimAction.enabled
            || !Application.isFocused || AudioSettingsMenu.IsOpen || LighthouseMinigame.HasOpenWindow
            || Time.timeScale == 0f || GrenadeCount == 0
            || facing == null || !facing.TryGetCursorPosition(out var cursor))
        {
            ClearGrenadeAim();
            return;
        }
        if (grenadeFeet == null)
            grenadeFeet = GetComponent<Collider2D>();
        // Aiming is measured from the collider's center and falls back to the transform pivot when
        // there is no collider.
        Vector2 feet = grenadeFeet != null ? grenadeFeet.bounds.center : transform.position;
        // The offset keeps the cursor's direction but is capped at grenadeRange; a cursor 20 units
        // away with a range of 11 gives an 11-unit offset.
        var desiredOffset = Vector2.ClampMagnitude((Vector2)cursor - feet, grenadeRange);
        // On the press frame the offset snaps to the cursor, so smoothing does not start from an
        // old value.
        if (grenadeAimAction.WasPressedThisFrame())
        {
            aimingGrenade = true;
            grenadeAimOffset = desiredOffset;
        }
        if (!aimingGrenade)
            return;

        // Smooth the aim offset toward the cursor independently of frame rate.
        var smoothing = 1 - Mathf.Exp(-Time.unscaledDeltaTime * 24f);
        grenadeAimOffset = Vector2.Lerp(grenadeAimOffset, desiredOffset, smoothing);

        // When no walkable point lies between the feet and the aim point, aiming is cancelled and
        // a new press is needed.
        if (!TryGetGrenadeLanding(feet, feet + grenadeAimOffset, out var target))
        {
            ClearGrenadeAim();
            return;
        }

        // The throw and the preview start 0.55 units above the pivot.
        var origin = transform.position + Vector3.up * .55f;
        // A release throws at the landing computed in this same frame. The preview is hidden
        // before the launch.
        if (grenadeAimAction.WasReleasedThisFrame())
        {
            ClearGrenadeAim();
            TryThrowGrenade(origin, target);
        }
        else if (grenadeAimAction.IsPressed())
        {
            ShowGrenadeAim(origin, target);
        }
        else
            ClearGrenadeAim();
    }

    /// <summary>
    /// Walks back from the aim point toward the feet in steps of about 0.25 units and stops at the
    /// first step that lies on the NavMesh. For a reach of 3 there are 12 intervals, so the
    /// fractions tried are 12/12, 11/12 and so on down to 0. The valid fraction is then bisected up
    /// to 5 times toward the next, invalid step, which narrows the edge to 1/32 of an interval. If
    /// even the feet fail, the method returns false.
    /// </summary>
    private bool TryGetGrenadeLanding(Vector2 feet, Vector2 aimPoint,
        out Vector2 landing)
    {
        var reach = Vector2.ClampMagnitude(aimPoint - feet, grenadeRange);
        var intervalCount = Mathf.Max(1, Mathf.CeilToInt(reach.magnitude / .25f));
        const float navigationTolerance = .12f;
        // The small margin lets a landing exactly at full range pass the squared-distance test in
        // SampleGrenadeLanding.
        var maxDistance = grenadeRange + .001f;

        // The landing must be on the NavMesh: search back along the drag
        // direction to the last walkable point, then refine it by bisection.
        for (var interval = intervalCount; interval >= 0; interval--)
        {
            var last = (float)interval / intervalCount;
            if (!SampleGrenadeLanding(last, out landing, feet, reach,
                navigationTolerance, maxDistance))
                continue;

            // This is the step just beyond, which was already found invalid. On the first
            // iteration it equals last (1), so bisection is skipped and the aim point itself is
            // used.
            var invalidAfter = Mathf.Min(1f, (interval + 1f) / intervalCount);
            for (var search = 0; search < 5 && invalidAfter > last; search++)
            {
                var middle = (last + invalidAfter) * .5f;
                if (SampleGrenadeLanding(middle, out var middleLanding, feet, reach,
                    navigationTolerance, maxDistance))
                {
                    last = middle;
                    landing = middleLanding;
                }
                else
                    invalidAfter = middle;
            }
            return true;
        }

        landing = default;
        return false;
    }

    /// <summary>
    /// Snaps the point at fraction along reach to the nearest NavMesh position within the
    /// tolerance. Snapped points farther than maxDistance from the feet are rejected, because
    /// snapping can move a point past the range.
    /// </summary>
    private static bool SampleGrenadeLanding(float fraction, out Vector2 position,
        Vector2 feet, Vector2 reach, float navigationTolerance, float maxDistance)
    {
        var probe = feet + reach * fraction;
        var valid = NavMesh.SamplePosition(probe, out var sample,
            navigationTolerance, NavMesh.AllAreas);
        position = sample.position;
        return valid && (position - feet).sqrMagnitude <= maxDistance * maxDistance;
    }

    private bool TryThrowGrenade(Vector3 origin, Vector2 target)
    {
        // Update checks the count too; this guard still keeps GrenadeCount from going negative.
        if (GrenadeCount == 0)
            return false;
        GrenadeCount--;
        GrenadesChanged?.Invoke();
        GrenadeProjectile.Launch(this, origin, target,
            grenadeBlastRadius, grenadeDamage);
        return true;
    }

    /// <summary>
    /// Builds 25 markers once under a child root and reuses them every frame; the last marker uses
    /// the landing sprite. The 24 dots sit at arc progress 0.10 + 0.84·i/23, and they grow and
    /// become more opaque toward the target.
    /// </summary>
    private void ShowGrenadeAim(Vector3 origin, Vector3 target)
    {
        const int markerCount = 25;
        if (grenadeArc == null)
        {
            grenadeArc = new SpriteRenderer[markerCount];
            var root = new GameObject("Grenade aim preview").transform;
            root.SetParent(transform, false);
            for (var i = 0; i < grenadeArc.Length; i++)
            {
                var marker = new GameObject("Aim marker").AddComponent<SpriteRenderer>();
                marker.transform.SetParent(root, false);
                marker.sprite = i == grenadeArc.Length - 1
                    ? GrenadeProjectile.LandingSprite
                    : GrenadeProjectile.DotSprite;
                marker.sortingOrder = 92;
                grenadeArc[i] = marker;
            }
        }
        // The root is toggled rather than destroyed; ClearGrenadeAim deactivates it.
        grenadeArc[0].transform.parent.gameObject.SetActive(true);
        var landing = grenadeArc[^1];
        var visualSteps = grenadeArc.Length - 1;
        // Short throws fade the whole arc. A 3-unit throw multiplies alpha by 0.45 + 0.55·0.5 =
        // 0.725, and throws of 6 units or more use 1.
        var distanceProgress = Mathf.Lerp(.45f, 1f,
            Mathf.Clamp01(Vector2.Distance(origin, target) / 6f));
        for (var i = 0; i < grenadeArc.Length - 1; i++)
        {
            var marker = grenadeArc[i];
            var progress = Mathf.Lerp(.10f, .94f, i / (float)(visualSteps - 1));
            marker.transform.position = GrenadeProjectile.ArcPoint(origin, target, progress);
            marker.transform.localScale = Vector3.one * Mathf.Lerp(.72f, 1.12f, progress);
            marker.color = new Color(1f, .83f, .57f,
                Mathf.Lerp(.25f, .86f, progress) * distanceProgress);
        }
        landing.transform.position = target;
        landing.color = new Color(1f, .71f, .38f, .96f);
    }

    /// <summary>Shakes the camera after a grenade explosion near the player.</summary>
    internal void ShakeFromGrenade(Vector2 center, float radius)
    {
        // Does nothing while this component is disabled or camera shake is turned off in settings.
        if (!isActiveAndEnabled || !AudioSettingsMenu.CameraShakeEnabled)
            return;
        // Closer explosions shake harder; the strongest pending shake wins.
        var nearness = 1f - Mathf.Clamp01(Vector2.Distance(center, transform.position)
            / (radius * 2.4f));
        // Nearness falls linearly to 0 at 2.4× the blast radius and is then squared. With a radius
        // of 2.8 the falloff distance is 6.72, so a blast 3.36 units away gives a strength of
        // 0.25. Each call restarts the timer.
        grenadeShakeStrength = Mathf.Max(grenadeShakeStrength, nearness * nearness);
        grenadeShakeUntil = Time.time + GrenadeShakeDuration;
    }

    private void LateUpdate()
    {
        // remaining goes from 1 to 0 over the shake duration. The amplitude below uses its square,
        // so the shake eases out.
        var remaining = Mathf.Clamp01((grenadeShakeUntil - Time.time)
            / GrenadeShakeDuration);
        var camera = Camera.main;
        if (remaining == 0f || camera == null || !AudioSettingsMenu.CameraShakeEnabled)
        {
            ResetGrenadeShake();
            return;
        }
        // When the main camera changes mid-shake, the old camera first gets its offset removed so
        // it is not left displaced.
        if (grenadeShakeCamera != camera && grenadeShakeCamera != null)
        {
            grenadeShakeCamera.transform.position -= grenadeShakeOffset;
            grenadeShakeOffset = Vector3.zero;
        }
        grenadeShakeCamera = camera;

        var phase = Time.time * 67f;
        var amplitude = .44f * AudioSettingsMenu.CameraShakeStrength * grenadeShakeStrength * remaining * remaining;
        var desiredOffset = new Vector3(Mathf.Sin(phase),
            Mathf.Cos(phase * .8f), 0f) * amplitude;
        // Only the change since last frame is applied, so the camera keeps its own movement and
        // ends up at its base position plus the current offset.
        camera.transform.position += desiredOffset - grenadeShakeOffset;
        grenadeShakeOffset = desiredOffset;
    }

    /// <summary>
    /// Undoes the last applied offset and clears strength and timer, so the next explosion starts
    /// fresh. LateUpdate calls this whenever no shake is active, and by then the offset is already
    /// zero.
    /// </summary>
    private void ResetGrenadeShake()
    {
        if (grenadeShakeCamera != null)
            grenadeShakeCamera.transform.position -= grenadeShakeOffset;
        grenadeShakeCamera = null;
        grenadeShakeOffset = Vector3.zero;
        grenadeShakeStrength = grenadeShakeUntil = 0f;
    }

    private void ClearGrenadeAim()
    {
        aimingGrenade = false;
        if (grenadeArc != null)
            grenadeArc[0].transform.parent.gameObject.SetActive(false);
    }
    public WeaponType CurrentType => currentType;
    public WeaponBase CurrentWeapon => GetWeapon(currentType);

    /// <summary>
    /// Returns null for a missing entry or for a weapon that is not a child of this object. The
    /// assault-rifle lock is checked separately by IsWeaponAvailable.
    /// </summary>
    public WeaponBase GetWeapon(WeaponType type) =>
        weapons.TryGetValue(type, out var weapon) && IsWeaponInstance(weapon)
            ? weapon
            : null;

    public event Action WeaponChanged;

    public bool IsWeaponAvailable(WeaponType type) =>
        GetWeapon(type) != null && (type != WeaponType.AssaultRifle || assaultRifleUnlocked);

    /// <summary>
    /// Repeat calls do nothing, so WeaponChanged fires only on the first unlock.
    /// </summary>
    public void UnlockAssaultRifle()
    {
        if (assaultRifleUnlocked)
            return;

        assaultRifleUnlocked = true;
        WeaponChanged?.Invoke();
    }

    private void Awake()
    {
        // The event reaches only listeners that subscribed before this Awake.
        GrenadeCount = startingGrenades;
        GrenadesChanged?.Invoke();

        // Scene data may still select the locked assault rifle; begin with melee instead.
        if (currentType == WeaponType.AssaultRifle)
            currentType = WeaponType.Melee;

        // If the entry is missing, selectedWeapon is null. ApplyWeapon still deactivates every
        // other child weapon and then equips nothing.
        weapons.TryGetValue(currentType, out var selectedWeapon);
        // initialize forces activation and SetEquipped even when the weapon's object is already
        // active in the scene.
        ApplyWeapon(selectedWeapon, initialize: true);
    }

    /// <summary>
    /// These subscriptions are undone in OnDisable, which walks the same dictionary with the same
    /// filter.
    /// </summary>
    private void OnEnable()
    {
        LighthouseMinigame.WindowVisibilityChanged += OnMinigameVisibilityChanged;
        foreach (var weapon in weapons.Values)
        {
            if (IsWeaponInstance(weapon))
                weapon.DryFired += OnDryFired;
        }
    }

    private void OnDisable()
    {
        LighthouseMinigame.WindowVisibilityChanged -= OnMinigameVisibilityChanged;
        foreach (var weapon in weapons.Values)
        {
            if (IsWeaponInstance(weapon))
                weapon.DryFired -= OnDryFired;
        }
        // Disabling also stops a pending switch, hides the preview and removes any camera offset
        // that is still applied.
        CancelEmptyWeaponSwitch();
        ClearGrenadeAim();
        ResetGrenadeShake();
    }

    /// <summary>
    /// Only the current weapon, once its reserve is empty, schedules a switch, and only one switch
    /// may be pending at a time.
    /// </summary>
    private void OnDryFired(WeaponBase weapon, float duration)
    {
        if (weapon != CurrentWeapon || weapon.ReserveAmmo != 0 || pendingEmptyWeaponSwitch != null)
            return;
        pendingEmptyWeaponSwitch = StartCoroutine(SwitchAfterDryFire(weapon, duration));
    }

    /// <summary>
    /// After the dry-fire duration it rechecks, since the player may have switched weapons,
    /// reloaded, gained ammo or opened the menu. It then equips the first non-melee, available,
    /// loaded weapon in WeaponOrder, falling back to melee. For example, an empty pistol with the
    /// rifle unlocked and loaded switches to the rifle.
    /// </summary>
    private IEnumerator SwitchAfterDryFire(WeaponBase weapon, float duration)
    {
        yield return new WaitForSeconds(duration);
        // The handle is cleared before TryEquip runs, so its CancelEmptyWeaponSwitch does not
        // target this running coroutine.
        pendingEmptyWeaponSwitch = null;
        if (weapon != CurrentWeapon || weapon.IsReloading || weapon.CurrentAmmo > 0 ||
            weapon.ReserveAmmo > 0 || AudioSettingsMenu.IsOpen)
            yield break;
        foreach (var type in WeaponOrder)
        {
            if (type == WeaponType.Melee || type == currentType || !IsWeaponAvailable(type))
                continue;
            var candidate = GetWeapon(type);
            if (candidate != null && candidate.CurrentAmmo > 0 && TryEquip(type))
                yield break;
        }
        TryEquip(WeaponType.Melee);
    }

    private void CancelEmptyWeaponSwitch()
    {
        if (pendingEmptyWeaponSwitch == null)
            return;
        StopCoroutine(pendingEmptyWeaponSwitch);
        pendingEmptyWeaponSwitch = null;
    }

    public void AimAt(Vector3 cursorPosition)
    {
        // Reads the dictionary directly and forwards the aim only to a weapon that is active and
        // enabled.
        if (weapons.TryGetValue(currentType, out var weapon) && weapon != null &&
            weapon.isActiveAndEnabled)
            weapon.AimAt(cursorPosition);
    }

    // Generated InputAction component callbacks use this fixed signature.
    private void OnEquipMelee() => EquipFromInput(WeaponType.Melee);
    private void OnEquipPistol() => EquipFromInput(WeaponType.Pistol);
    private void OnEquipRifle() => EquipFromInput(WeaponType.AssaultRifle);

    private void EquipFromInput(WeaponType type)
    {
        if (AudioSettingsMenu.IsOpen)
            return;

        TryEquip(type);
    }

    // Generated InputAction component callbacks use this fixed signature.
    private void OnNextWeapon() => CycleWeapon(1);
    private void OnPreviousWeapon() => CycleWeapon(-1);
    /// <summary>
    /// Steps through WeaponOrder with wrap-around and tries each other weapon at most once; if none
    /// can be equipped, the current one stays. Going -1 from Pistol (index 1) reaches Melee (0),
    /// and going +1 from AssaultRifle (2) gives (2+1+3)%3 = 0. Adding Length keeps the index
    /// non-negative when the direction is -1.
    /// </summary>
    private void CycleWeapon(int direction)
    {
        if (AudioSettingsMenu.IsOpen || CurrentWeapon is { IsReloading: true })
            return;

        var current = Array.IndexOf(WeaponOrder, currentType);
        for (var step = 1; step < WeaponOrder.Length; step++)
        {
            var next = WeaponOrder[(current + direction * step + WeaponOrder.Length) % WeaponOrder.Length];
            if (TryEquip(next))
                return;
        }
    }


    [SerializeField] private PlayerFacing facing;
    /// <summary>
    /// This flag is not serialized, so the rifle starts locked on every run.
    /// </summary>
    private bool assaultRifleUnlocked;
    [SerializeField] private WeaponType currentType;
    /// <summary>
    /// Holds the handle of the delayed switch; it is null when no switch is pending.
    /// </summary>
    private Coroutine pendingEmptyWeaponSwitch;
    // Generated InputAction callback name is fixed.
    private void OnAttack()
    {
        // RefreshAim returns false when the cursor cannot be placed, and then the trigger is not
        // pressed.
        if (!AudioSettingsMenu.IsOpen && !LighthouseMinigame.HasOpenWindow && facing.RefreshAim())
            CurrentWeapon?.PressTrigger();
    }

    private void OnMinigameVisibilityChanged()
    {
        // Opening a minigame window releases the trigger so that held fire stops.
        if (LighthouseMinigame.HasOpenWindow)
            CurrentWeapon?.ReleaseTrigger();
    }

    // Generated InputAction callback name is fixed.
    private void OnAttackReleased() => CurrentWeapon?.ReleaseTrigger();

    // Generated InputAction callback name is fixed.
    private void OnReload()
    {
        if (!AudioSettingsMenu.IsOpen)
            CurrentWeapon?.TryReload();
    }

    /// <summary>
    /// Refuses while the current weapon reloads, while the rifle is locked, or when the weapon is
    /// missing or not a child. Re-selecting the current type still succeeds and raises
    /// WeaponChanged, but ApplyWeapon then skips SetEquipped because the weapon is already active.
    /// </summary>
    public bool TryEquip(WeaponType type)
    {
        var currentWeapon = CurrentWeapon;
        if (currentWeapon != null && currentWeapon.IsReloading)
            return false;
        if (type == WeaponType.AssaultRifle && !assaultRifleUnlocked)
            return false;
        if (!weapons.TryGetValue(type, out var selectedWeapon) || !IsWeaponInstance(selectedWeapon))
            return false;

        CancelEmptyWeaponSwitch();
        currentType = type;
        ApplyWeapon(selectedWeapon);
        WeaponChanged?.Invoke();
        return true;
    }

    private void ApplyWeapon(WeaponBase selected, bool initialize = false)
    {
        UnequipOtherWeapons(selected);

        // Outside initialization, an already active weapon is left as it is.
        if (!IsWeaponInstance(selected) || (selected.gameObject.activeSelf && !initialize))
            return;

        selected.gameObject.SetActive(true);
        selected.SetEquipped();
    }

    /// <summary>
    /// Each other active child weapon is unequipped before its object is deactivated.
    /// </summary>
    private void UnequipOtherWeapons(WeaponBase selected)
    {
        foreach (var weapon in weapons.Values)
        {
            if (!IsWeaponInstance(weapon) || weapon == selected || !weapon.gameObject.activeSelf)
                continue;

            weapon.Unequip();
            weapon.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Excludes any weapon on this object itself and anything outside its hierarchy.
    /// </summary>
    private bool IsWeaponInstance(WeaponBase weapon) =>
        weapon != null && weapon.transform != transform && weapon.transform.IsChildOf(transform);
}
