/// <summary>
/// A field of this type left unset defaults to Melee, value 0.
/// </summary>
public enum WeaponType
{
    Melee,
    Pistol,
    AssaultRifle,
    /// <summary>No weapon in hand.</summary>
    None
}
