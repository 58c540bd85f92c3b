/// <summary>
/// Every sound the game plays. The clip of each is looked up by this name (see
/// DefaultNamespace.Audio.SoundLibrary). The lower-case names are the menu's own sounds, kept
/// apart from the in-game ones of the same meaning.
/// </summary>
public enum SoundId
{
    // Menus.
    buttonClick,
    buttonHover,
    UiClick,
    UiHover,

    // Weapons.
    MeleeSwing,
    MeleeHit,
    Pistol,
    PistolShot,
    modern_guns05COLLECTION_106,
    Reload,
    DryJam,
    MagazineLand,
    GrenadeLaunch,
    GrenadeFly,
    GrenadeExplosion,

    // Supplies and the world.
    AirDrop,
    AirdropIncoming,
    CrateLand,
    WoodBreak,
    AmmoCrateCollect,
    Pickup,
    Hint,
    PlayerDeath,
    HelicopterFlight,
    Explosion,

    // Radio lines: played with the radio flag, they show subtitles (RadioSubtitles).
    ButtonClick,
    lighthouseEnergyEnded,
    MinigameShipSpawned,
    MinigameShipDocked,
    MinigameGovernmentShipDocked,
    MinigameGovernmentShipLost,
    MinigameWrongDelivery,
    MinigameVictory,
}
