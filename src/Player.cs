/*
 * Fills the health, movement and attack references from components on the same object, which
 * RequireComponent adds alongside it, keeping any set in the Inspector, and overrides
 * UsesExternalMovement to true.
 */
using UnityEngine;

/// <summary>
/// Игрок: собирает ссылки на здоровье, движение и атаку.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(
    typeof(PlayerHealth),
    typeof(PlayerMovement),
    typeof(PlayerAttackSystem))]
public sealed class Player : DefaultNamespace.Player
{
    [field: SerializeField]
    public new PlayerHealth Health { get; private set; }

    [field: SerializeField]
    public PlayerMovement Movement { get; private set; }

    [field: SerializeField]
    public PlayerAttackSystem AttackSystem { get; private set; }

    /// <summary>
    /// Движение выполняет отдельный компонент.
    /// </summary>
    protected override bool UsesExternalMovement => true;

    protected override void Awake()
    {
        base.Awake();

        // Only empty references are looked up, so Inspector assignments win; base.Awake runs
        // before they are filled.
        if(Health == null)
            Health = GetComponent<PlayerHealth>();
        if(Movement == null)
            Movement = GetComponent<PlayerMovement>();
        if(AttackSystem == null)
            AttackSystem = GetComponent<PlayerAttackSystem>();
    }

    /// <summary>
    /// Unity calls Reset in the editor when the component is added or reset; it overwrites all
    /// three references.
    /// </summary>
    private void Reset()
    {
        Health = GetComponent<PlayerHealth>();
        Movement = GetComponent<PlayerMovement>();
        AttackSystem = GetComponent<PlayerAttackSystem>();
    }
}
