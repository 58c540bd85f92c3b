/*
 * Points the player toward the mouse cursor in world space. It flips facingRoot horizontally and
 * passes the cursor to PlayerAttackSystem each LateUpdate, and OnAttack calls RefreshAim before
 * firing. The cursor is found by casting a ray from the mouse through the main camera onto a plane
 * at the player's z.
 */
using UnityEngine;

/// <summary>
/// Keeps the pixel sprite and weapon pointed at the world cursor.
/// </summary>
[RequireComponent(typeof(PlayerAttackSystem))]
public sealed class PlayerFacing : MonoBehaviour
{
    [SerializeField] private PlayerAttackSystem attackSystem;
    [SerializeField] private Transform facingRoot;
    private void LateUpdate()
    {
        RefreshAim();
    }

    public bool RefreshAim()
    {
        // While reloading, facing and aim are frozen, but the method returns true so an attack
        // press still reaches the weapon.
        if (attackSystem.CurrentWeapon is { IsReloading: true })
            return true;
        if (!TryGetCursorPosition(out var cursorPosition))
            return false;

        // During a melee swing the weapon keeps its own facing.
        if (attackSystem.CurrentWeapon is not MeleeWeapon { IsSwinging: true })
            UpdateFacing(cursorPosition);
        attackSystem.AimAt(cursorPosition);
        return true;
    }

    internal bool TryGetCursorPosition(out Vector3 cursorPosition)
    {
        cursorPosition = default;
        var mouse = UnityEngine.InputSystem.Mouse.current;
        var camera = Camera.main;
        if (mouse == null || camera == null)
            return false;

        var screenPosition = mouse.position.ReadValue();
        var ray = camera.ScreenPointToRay(screenPosition);
        // The plane faces along z and passes through the player, so the cursor point shares the
        // player's depth.
        var gameplayPlane = new Plane(Vector3.forward, transform.position);
        if (!gameplayPlane.Raycast(ray, out var distance))
            return false;

        cursorPosition = ray.GetPoint(distance);
        return true;
    }

    private void UpdateFacing(Vector3 cursorPosition)
    {
        var horizontalDelta = cursorPosition.x - transform.position.x;
        // A dead zone keeps the last facing when the cursor is almost directly above or below the
        // player.
        if (Mathf.Abs(horizontalDelta) <= .001f)
            return;

        var scale = facingRoot.localScale;
        // Only the sign of the x scale changes; its magnitude is kept.
        scale.x = Mathf.Abs(scale.x) * (horizontalDelta < 0f ? -1f : 1f);
        facingRoot.localScale = scale;
    }
}
