using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Lets a weapon trigger define extra behavior when the player walks through it.
/// </summary>
[RequireComponent(typeof(PlayerAttackSystem))]
public sealed class PlayerWeaponPickup : MonoBehaviour
{
    [SerializeField] private LayerMask pickupLayers;
    [SerializeField] private UnityEvent onPickup = new UnityEvent();
    [SerializeField] private PlayerAttackSystem playerAttackSystem;

    private void OnTriggerEnter2D(Collider2D other)
    {
        // Unity delivers trigger callbacks to disabled behaviours, hence the isActiveAndEnabled
        // check. The bit test accepts only layers in pickupLayers.
        if (isActiveAndEnabled && (pickupLayers.value & (1 << other.gameObject.layer)) != 0)
            onPickup.Invoke();
    }

    public void UnlockAssaultRifle()
    {
        playerAttackSystem.UnlockAssaultRifle();
        playerAttackSystem.TryEquip(WeaponType.AssaultRifle);
    }
}
