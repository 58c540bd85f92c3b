/*
 * Each test boots GameScene and drives it with Play. Some tests call the game's entry points
 * directly (RequestZombiePenalty, onBonusRequested, FinishGame, DrainEnergy) instead of playing up
 * to them. Checks read scene objects and the labels and classes of the UI documents. Point and At
 * share one frame for the minigame: sea pixels measured from the sea element's top-left.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using Xunit;
using static Play;
using static TestWorld;

// Jobs 9–17: waves, supplies, the bonus airdrop, the lamp's energy, the ship minigame, guidance, the game over
// screen, settings and radio, the rescue.
public class JobsWorld
{
    [Fact]
    public void Job9_APenaltyWaveComesAtOnce_WavesBreakTheFence()
    {
        Boot("GameScene");
        var fence = Find<Fence>();
        // What the minigame calls when a ship docks at the lighthouse.
        Find<LighthouseMinigame>().RequestZombiePenalty();
        Seconds(2f);
        Assert.Equal(3, Zombies().Length);
        Assert.True(Until(() => fence.IsDestroyed, 30f));
        Assert.True(Named("Fence broken").activeSelf);
        // Once the fence is down, the broken-fence object is active and the zombie count has
        // reached six.
        Assert.Equal(6, Zombies().Length);
    }

    [Fact]
    public void Job10_TheScheduledSupplyCrateLands_WalkingOverItCollectsIt()
    {
        Boot("GameScene");
        var attack = Find<PlayerAttackSystem>();
        var pistol = Find<PistolWeapon>();
        var drops = Named("AmmoDrops").transform;
        // Away from the zombies, beyond the courtyard where the first supply lands after 35 s.
        WalkFeetTo(new Vector2(20f, 1f), 10f);
        Assert.Equal(0, drops.childCount);
        // A landed crate has folded its parachute.
        Assert.True(Until(() => drops.childCount > 0
            && drops.GetChild(0).GetComponentsInChildren<SpriteRenderer>().All(r => r.name != "Ammo parachute"), 40f));
        var crate = drops.GetChild(0);
        // Records the pistol's total rounds and the grenade count, so either kind of supply shows
        // up in the comparison.
        var before = (pistol.CurrentAmmo + pistol.ReserveAmmo, attack.GrenadeCount);
        WalkFeetTo(new Vector2(crate.position.x, 1f));
        WalkFeetTo(crate.position);
        // The Transform compares equal to null once the crate is destroyed, by
        // UnityEngine.Object's == rule.
        Assert.True(crate == null);
        var after = (pistol.CurrentAmmo + pistol.ReserveAmmo, attack.GrenadeCount);
        // A crate adds either 12 pistol rounds or 5 grenades, not both.
        Assert.Contains(after, new[] { (before.Item1 + 12, before.Item2), (before.Item1, before.Item2 + 5) });
    }

    [Fact]
    public void Job11_TheBonusDropsTheCrate_WalkingThroughItUnlocksTheRifle()
    {
        Boot("GameScene");
        var attack = Find<PlayerAttackSystem>();
        var airdrop = Named("Airdrop").transform;
        // What the minigame raises when its second blue ship reaches the island.
        Find<LighthouseMinigame>().onBonusRequested.Invoke();
        Seconds(1.5f);
        Assert.True(Vector3.Distance(airdrop.position, new Vector3(-1.5f, .8f)) < .01f);
        Assert.False(attack.IsWeaponAvailable(WeaponType.AssaultRifle));

        WalkFeetTo(airdrop.position, 3f);
        Seconds(.6f);
        // Walking into the crate destroys it within .6 s, puts the rifle in hand and shows the
        // rifle's slot.
        Assert.True(airdrop == null);
        Assert.Equal(WeaponType.AssaultRifle, attack.CurrentType);
        Assert.True(UIHost.IsShown(Ui<VisualElement>("slot-rifle")));
    }

    [Fact]
    public void Job12_EnergyDrains_HoldingEAtTheGeneratorChargesIt()
    {
        Boot("GameScene");
        var energy = Find<LighthouseEnergy>();
        var generator = Named("Generator").GetComponent<SpriteRenderer>();
        var bar = Find<LighthouseEnergyHud>().GetComponent<UIDocument>().rootVisualElement[0][0];
        float Bar() => bar.style.width.value.value;
        var art = generator.sprite;
        WalkFeetTo(new Vector2(9f, -3.12f));
        WalkFeetTo(new Vector2(9f, -3.6f));
        Seconds(5f);
        float drained = energy.CurrentEnergy, shown = Bar();
        Assert.InRange(drained, 80f, 88f);

        // Holding e swaps the generator's sprite while charging; releasing the key brings the
        // original sprite back.
        InputHost.Press("e");
        Seconds(1f);
        Assert.NotSame(art, generator.sprite);
        InputHost.Release("e");
        Seconds(.5f);
        // Over the 1.5 s from press to check, energy must rise 10–14 above the drained value, and
        // the bar must widen by more than 8.
        Assert.InRange(energy.CurrentEnergy - drained, 10f, 14f);
        Assert.True(Bar() > shown + 8f);
        Assert.Same(art, generator.sprite);
    }

    // The mouse over a point of the minigame's sea, where a piece's left/top is its centre in sea pixels.
    static void Point(VisualElement sea, Vector2 seaPixel)
    {
        // The panel point is the sea's top-left plus the sea pixel, with y flipped against
        // Screen.height for the mouse position.
        var panel = sea.worldBound.position + seaPixel;
        InputHost.SetMousePosition(new Vector2(panel.x, Screen.height - panel.y));
        Frames(1);
    }

    static Vector2 At(VisualElement piece) => new(piece.style.left.value.value, piece.style.top.value.value);

    [Fact]
    public void Job13_EAtTheLampOpensTheMinigame_AShipFollowsTheLight()
    {
        Boot("GameScene");
        var minigame = Find<LighthouseMinigame>();
        WalkFeetTo(new Vector2(14.3f, -3.12f));
        WalkFeetTo(new Vector2(14.3f, -4.2f));
        Assert.False(minigame.IsOpen);
        Tap("e");
        Assert.True(minigame.IsOpen);
        Assert.True(UIHost.IsShown(Ui<Label>("score")));
        Assert.Equal("Правительственные корабли  0 / 10", Ui<Label>("score").text);

        var sea = Ui<VisualElement>("sea");
        // Returns the first child of the sea with the minigame-ship class, or null.
        VisualElement Ship() => sea.Children().FirstOrDefault(e => e.ClassListContains("minigame-ship"));
        Assert.True(Until(() => Ship() != null, 30f));
        Frames(1);
        var ship = Ship();
        var spawned = At(ship);
        Seconds(1f);
        Assert.Equal(spawned, At(ship));

        // The light caught on the ship, then led 20 map units (36 px) towards the middle of the sea.
        Point(sea, spawned);
        // led is 36 px from the ship towards the sea's centre, which is half the sea's size in sea
        // pixels. A ship at (100, 225) in a 900×450 sea is led to (136, 225).
        var led = spawned + ((Vector2)(sea.worldBound.size / 2f) - spawned).normalized * 36f;
        Point(sea, led);
        Seconds(1f);
        Assert.True(Vector2.Distance(At(ship), led) < 2f, $"ship at {At(ship)}, light at {led}");
    }

    [Fact]
    public void Job14_TheObjectiveShowsWhileTheRadioIntroducesShips_HintsLeadToTheLamp()
    {
        Boot("GameScene");
        var objective = Ui<VisualElement>("mission-objective");
        var hint = Ui<VisualElement>("interaction-hint");
        // Clear of the generator's zone, towards the lighthouse.
        WalkAboveTheGenerator();
        Assert.Equal(DisplayStyle.None, objective.style.display.value);
        Assert.False(hint.ClassListContains("interaction-hint-visible"));

        Assert.True(Until(() => objective.style.display.value == DisplayStyle.Flex, 30f));
        Assert.Equal("Проведите 10 синих кораблей на остров", Ui<Label>("mission-objective-text").text);
        Frames(2);
        Assert.True(hint.ClassListContains("interaction-hint-visible"));
        Assert.Equal(("Маяк", "В секторе судно. Идите к маяку."), (Ui<Label>("interaction-title").text, Ui<Label>("interaction-detail").text));
        Assert.Contains(Engine.Objects, go => go.name == "Path dot" && go.activeInHierarchy);

        WalkFeetTo(new Vector2(14.3f, -4.2f));
        Assert.Equal("Нажмите E, чтобы открыть карту.", Ui<Label>("interaction-detail").text);

        // Low energy: the route leads to walkable ground in the generator's zone, not into its body.
        var energy = Find<LighthouseEnergy>();
        // Drains energy down to 10% of the maximum: with 90 of 100, 80 is drained, leaving 10.
        energy.DrainEnergy(energy.CurrentEnergy - energy.MaxEnergy * .1f);
        Seconds(1f);
        Assert.Equal("Генератор", Ui<Label>("interaction-title").text);
        var pin = Named("Destination").transform.position;
        Assert.True(Named("Generator").GetComponent<BoxCollider2D>().OverlapPoint(pin));
        Assert.False(Named("Generator body").GetComponent<Collider2D>().OverlapPoint(pin));
    }

    [Fact]
    public void Job15_GameOverScreen_RestartReloadsTheGame_MainMenuLoadsTheMenu()
    {
        Boot("GameScene");
        // Far from the zombies: the first ship lost while waiting (45 s) or the lamp gone dark (50 s) ends the game.
        WalkFeetTo(new Vector2(20f, 8f), 10f);
        Assert.True(Until(() => UIHost.FindButton("restartButton") != null, 50f));
        var reason = Ui<Label>("defeatReason");
        var radio = Ui<VisualElement>("gameOverRadioSubtitleSlot").Q<Label>();
        // && binds tighter than ||, so the check passes either when the shown reason names the
        // drowned ship or when the radio says the lamp went dark; ?. covers a missing radio label.
        Assert.True(UIHost.IsShown(reason) && reason.text == "правительственный корабль утонул" || radio?.text == "Маяк погас.",
            $"reason '{reason.text}', radio '{radio?.text}'");
        Click("restartButton");
        Frames(1);
        Assert.Equal("GameScene", SceneManager.GetActiveScene().name);
        Assert.Null(UIHost.FindButton("restartButton"));
        // Restart unfreezes time, restores full health and puts the player back left of x 1.
        Assert.Equal((1f, 1f), (Time.timeScale, Find<PlayerHealth>().NormalizedHealth));
        Assert.True(Named("Player").transform.position.x < 1f);

        Assert.True(Until(() => UIHost.FindButton("mainMenuButton") != null, 50f));
        Click("mainMenuButton");
        Frames(1);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.NotNull(UIHost.FindButton("Начать игру"));
    }

    [Fact]
    public void Job16_EscapeOpensTheSettings_UnlessTheMinigameTakesIt_RadioLinesShowSubtitles()
    {
        Boot("GameScene");
        var minigame = Find<LighthouseMinigame>();
        Tap("escape");
        Assert.True(AudioSettingsMenu.IsOpen);
        Assert.Contains(Shown().OfType<Slider>(), s => s.label == "Сила тряски");
        Click("Назад");
        Assert.False(AudioSettingsMenu.IsOpen);

        // Away from the zombies while the first ship is awaited.
        Hold("d", 2f);
        Tap("f1");
        Assert.True(minigame.IsOpen);
        var slot = Ui<VisualElement>("radio-subtitle-slot");
        // ?. and == true make a missing label count as not yet.
        Assert.True(Until(() => slot.Q<Label>()?.text.StartsWith("Маяк, на подходе корабль") == true, 30f));

        Tap("escape");
        Assert.False(minigame.IsOpen);
        // With the minigame open, Escape closes only the minigame and does not open the settings.
        Assert.False(AudioSettingsMenu.IsOpen);
    }

    [Fact]
    public void Job17_AfterTheMinigamesVictoryTheHelicopterLands_ThePlayerBoards_ItLeaves()
    {
        Boot("GameScene");
        var helicopter = Named("Rescue helicopter");
        var player = Named("Player");
        // Won at the lamp: the way to the helicopter goes round the courtyard wall.
        WalkAboveTheGenerator();
        WalkFeetTo(new Vector2(14.3f, -4.2f));
        // The minigame's own ending once its tenth blue ship has reached the island.
        Find<LighthouseMinigame>().FinishGame(true, "");
        Seconds(6.5f);
        // 6.5 s after the win the helicopter is still inactive and must appear within the next
        // second. After 5.5 s more it must be within .05 of (2.5, 1.8).
        Assert.False(helicopter.activeSelf);
        Assert.True(Until(() => helicopter.activeSelf, 1f));
        Seconds(5.5f);
        Assert.True(Vector3.Distance(helicopter.transform.position, new Vector3(2.5f, 1.8f)) < .05f);

        // Boarding must deactivate the player within 15 s; 4 s later the helicopter must be past x
        // 20.
        Assert.True(Until(() => !player.activeSelf, 15f));
        Seconds(4f);
        Assert.True(helicopter.transform.position.x > 20f);
    }
}
