/*
 * Tests the player's movement, health, melee, guns, grenades and ammo HUD in GameScene, with Play
 * turning each step into input and frames. Every test calls Boot first. Play keeps one piece of
 * state, the held key set. WalkTo uses it to press and release only the keys that change, and Boot
 * empties it. Waits such as Until and WalkTo are capped in frames, so a check that runs frames
 * itself stretches the game time past the cap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;
using Xunit;
using static Play;
using static TestWorld;
using ZombieUnit = Zombie.Zombie;

// Drives the example's scenes as its commands do: keys and mouse through InputHost, UI clicks through
// UIHost, frames of 1/60 s.
static class Play
{
    static readonly HashSet<string> held = new();

    public static void Boot(string scene)
    {
        held.Clear();
        SceneKit.Boot(scene);
        Frames(1);
    }

    /// <summary>
    /// Includes inactive objects, unlike Zombies, which passes no such option.
    /// </summary>
    public static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindAnyObjectByType<T>(FindObjectsInactive.Include);
    /// <summary>
    /// First throws when no object has the name, failing the test.
    /// </summary>
    public static GameObject Named(string name) => Engine.Objects.First(go => go.name == name);
    public static ZombieUnit[] Zombies() => UnityEngine.Object.FindObjectsByType<ZombieUnit>(FindObjectsSortMode.None);
    public static void Aim(Vector3 world) => InputHost.SetMousePosition(Camera.main.WorldToScreenPoint(world));

    public static void Tap(string key)
    {
        InputHost.Tap(key);
        Frames(2);
    }

    public static void Hold(string key, float seconds)
    {
        InputHost.Press(key);
        Seconds(seconds);
        InputHost.Release(key);
        Frames(1);
    }

    // Runs frames until done (true), or false after the cap.
    public static bool Until(Func<bool> done, float seconds)
    {
        // The cap is counted in frames at 60 per second, rounded up, so 20 s allows 1200 frames
        // and 0.01 s allows one. done is checked before each frame and once after the last.
        for (int frame = Mathf.CeilToInt(seconds * 60f); frame > 0; frame--)
        {
            if (done()) return true;
            Frames(1);
        }
        return done();
    }

    public static void Click(string button)
    {
        Assert.True(UIHost.Click(UIHost.FindButton(button)), "no shown button " + button);
        Frames(1);
    }

    // The first element of that name in the enabled documents.
    public static T Ui<T>(string name) where T : VisualElement =>
        UIHost.Documents.Select(d => d.rootVisualElement.Q<T>(name)).First(e => e != null);

    // Every shown element of the enabled documents.
    public static IEnumerable<VisualElement> Shown() =>
        UIHost.Documents.SelectMany(d => All(d.rootVisualElement)).Where(UIHost.IsShown);

    static IEnumerable<VisualElement> All(VisualElement e) => new[] { e }.Concat(e.Children().SelectMany(All));

    // Holds the keys that lead the point (the player's feet in the game, the LighthousePlayer in the harbor) to the target.
    public static bool WalkTo(Func<Vector2> from, Vector2 target, float seconds = 8f)
    {
        // Each frame picks a key for each axis whose gap exceeds .1: d or a for x, w or s for y,
        // and both together for a diagonal. From (0, 0) to (1, -.05) only d is held.
        bool arrived = Until(() =>
        {
            var delta = target - from();
            var keys = new List<string>();
            if (Mathf.Abs(delta.x) > .1f) keys.Add(delta.x > 0 ? "d" : "a");
            if (Mathf.Abs(delta.y) > .1f) keys.Add(delta.y > 0 ? "w" : "s");
            Keys(keys);
            return keys.Count == 0;
        }, seconds);
        // Releases every key still held, even when the cap ran out, then lets two frames pass.
        Keys(new List<string>());
        Frames(2);
        return arrived;
    }

    // From the start in the courtyard up and over the generator's body, towards the lighthouse.
    public static void WalkAboveTheGenerator()
    {
        Hold("w", .3f);
        WalkFeetTo(new Vector2(12f, -2.1f));
    }

    public static bool WalkFeetTo(Vector2 target, float seconds = 8f)
    {
        var feet = Named("Player").GetComponent<BoxCollider2D>();
        // Targets are for the centre of the Player's BoxCollider2D, not for the transform's
        // position.
        return WalkTo(() => feet.bounds.center, target, seconds);
    }

    static void Keys(List<string> keys)
    {
        // ToList copies the difference first, since removing from held while enumerating it would
        // throw.
        foreach (var key in held.Except(keys).ToList())
        {
            InputHost.Release(key);
            held.Remove(key);
        }
        foreach (var key in keys)
            if (held.Add(key)) InputHost.Press(key);
    }
}

// Jobs 2–8: the player moves, is hurt, fights with the melee weapon, the guns and grenades; the ammo HUD.
public class JobsPlayer
{
    [Fact]
    public void Job2_WasdWalks_ShiftSprintsAndShowsStamina_BodyFacesTheCursor()
    {
        Boot("GameScene");
        var player = Named("Player").transform;
        var body = Named("Body").GetComponent<SpriteRenderer>();
        var movement = player.GetComponent<PlayerMovement>();
        var staminaBar = Ui<VisualElement>("stamina-bar");
        // The cursor is left of the player, so walking right must still leave the body facing
        // left, with a negative x scale.
        Aim(player.position + new Vector3(-3f, 0f));
        InputHost.Press("d");
        Seconds(1f);
        Assert.StartsWith("Player walk", body.sprite.name);
        InputHost.Release("d");
        Frames(2);
        Assert.InRange(player.position.x - .5f, 3.3f, 3.9f);
        Assert.True(body.transform.localScale.x < 0f);
        Assert.False(staminaBar.ClassListContains("stamina-bar--visible"));

        // Shift stays pressed to the end of the test. With s held for 1 s, the player must end
        // 5.3–6.1 below y -2.5 with stamina down to 7.5–8.5.
        InputHost.Press("leftShift");
        Hold("s", 1f);
        Assert.InRange(-2.5f - player.position.y, 5.3f, 6.1f);
        Assert.InRange(movement.CurrentStamina, 7.5f, 8.5f);
        Assert.True(staminaBar.ClassListContains("stamina-bar--visible"));
    }

    [Fact]
    public void Job3_ZombiesHurtThePlayer_TheBarShrinks_DeathShowsGameOver()
    {
        Boot("GameScene");
        var health = Find<PlayerHealth>();
        // Behind the courtyard wall: the zombies come through the broken fence and round the wall, never through it.
        var wall = Named("Courtyard wall").GetComponent<Collider2D>();
        WalkAboveTheGenerator();
        WalkFeetTo(new Vector2(8f, .2f));
        bool throughWall = false;
        Assert.True(Until(() =>
        {
            // |= keeps any frame in which a zombie's position lay inside the wall's collider, so a
            // single frame through the wall fails the test.
            throughWall |= Zombies().Any(z => wall.OverlapPoint(z.transform.position));
            return health.NormalizedHealth < 1f;
        }, 45f));
        Assert.False(throughWall);
        Frames(1);
        Assert.Equal(health.NormalizedHealth, Ui<VisualElement>("health-fill").style.scale.value.value.x, 3);
        Assert.True(Ui<VisualElement>("health-row").ClassListContains("health-row--visible"));
        Assert.Null(UIHost.FindButton("restartButton"));

        Assert.True(Until(() => health.NormalizedHealth == 0f, 20f));
        Frames(1);
        Assert.NotNull(UIHost.FindButton("restartButton"));
        Assert.Equal(0f, Time.timeScale);
    }

    // A zombie whose body the melee reach (1.05 from the player) takes in.
    static ZombieUnit InReach(Transform player) => Zombies().FirstOrDefault(z =>
        Vector2.Distance(z.GetComponent<Collider2D>().ClosestPoint(player.position), player.position) < 1f);

    [Fact]
    public void Job4_MeleeSwingHitsOnlyTheZombieInsideItsArc()
    {
        Boot("GameScene");
        var player = Named("Player").transform;
        // Level with the fence's middle repair point: once the fence is down, that zombie comes straight at the player.
        WalkFeetTo(new Vector2(-4.2f, -2.12f));
        Assert.True(Until(() => InReach(player) != null, 30f));
        var zombie = InReach(player);

        Aim(player.position + new Vector3(3f, 0f));
        Frames(2);
        Tap("leftButton");
        Seconds(.5f);
        // A swing aimed 3 units to the right must leave this zombie at 60, the health the pistol
        // test starts from.
        Assert.Equal(60, zombie.Model.Health);

        Aim(zombie.transform.position);
        Frames(2);
        Tap("leftButton");
        Seconds(.5f);
        // The swing aimed at the zombie takes 25, leaving 35.
        Assert.Equal(35, zombie.Model.Health);
    }

    [Fact]
    public void Job5_PistolShotLowersAZombiesHealthAndTheMagazine_ReloadRefillsIt()
    {
        Boot("GameScene");
        Tap("2");
        var pistol = Find<PistolWeapon>();
        Assert.True(Until(() => Zombies().Length > 0, 10f));
        var zombie = Zombies()[0];
        Aim(zombie.transform.position);
        Frames(3);
        Tap("leftButton");
        // Waits up to a second for the hit; one shot takes 20 health and one round from the
        // 12-round magazine.
        Assert.True(Until(() => zombie.Model.Health < 60, 1f));
        Assert.Equal(40, zombie.Model.Health);
        Assert.Equal((11, 24), (pistol.CurrentAmmo, pistol.ReserveAmmo));

        Tap("r");
        Seconds(1f);
        // The reload moves only the one missing round from reserve: 11 + 24 and 12 + 23 both total
        // 35.
        Assert.Equal((12, 23), (pistol.CurrentAmmo, pistol.ReserveAmmo));
    }

    [Fact]
    public void Job6_Keys123AndTheWheelSwitchWeapons_TheLockedRifleIsSkipped()
    {
        Boot("GameScene");
        var attack = Find<PlayerAttackSystem>();
        var order = new List<WeaponType>();
        // Do applies an input, waits two frames and records the weapon then in hand.
        void Do(Action input)
        {
            input();
            Frames(2);
            order.Add(attack.CurrentType);
        }
        Do(() => InputHost.Tap("2"));
        Do(() => InputHost.Tap("3"));
        Do(() => InputHost.Tap("1"));
        Do(() => InputHost.Scroll(1f));
        Do(() => InputHost.Scroll(1f));
        Do(() => InputHost.Scroll(-1f));
        // Traced: 2 gives the pistol, 3 asks for the locked rifle and changes nothing, and 1 gives
        // melee. The wheel then goes melee → pistol → melee, skipping the rifle, and back →
        // pistol.
        Assert.Equal(new[] { WeaponType.Pistol, WeaponType.Pistol, WeaponType.Melee, WeaponType.Pistol, WeaponType.Melee, WeaponType.Pistol }, order);
        Assert.True(Named("Pistol").activeSelf);
        Assert.False(Named("Melee").activeSelf);

        // What the opened airdrop crate calls (Drop.onFinishInteract): the rifle joins the order.
        order.Clear();
        Do(() => Find<PlayerWeaponPickup>().UnlockAssaultRifle());
        Do(() => InputHost.Scroll(1f));
        Do(() => InputHost.Scroll(-1f));
        Do(() => InputHost.Scroll(-1f));
        Do(() => InputHost.Tap("3"));
        // Once unlocked, the rifle comes into hand at once. The wheel's forward order becomes
        // melee → pistol → rifle → melee, which the scrolls and 3 confirm.
        Assert.Equal(new[] { WeaponType.AssaultRifle, WeaponType.Melee, WeaponType.AssaultRifle, WeaponType.Pistol, WeaponType.AssaultRifle }, order);
    }

    [Fact]
    public void Job7_HeldGThrowsAGrenadeOnRelease_TheBlastHurtsTheZombieAndTheFence()
    {
        Boot("GameScene");
        var attack = Find<PlayerAttackSystem>();
        var fence = Find<Fence>();
        // The first zombie walks at the fence's first repair point (-5.35, -4); the grenade meets it there.
        Assert.True(Until(() => Zombies().Any(z => z.transform.position.x > -7.6f), 20f));
        var zombie = Zombies().First(z => z.transform.position.x > -7.6f);
        InputHost.Press("g");
        Aim(zombie.transform.position + new Vector3(1f, 0f));
        Frames(12);
        Assert.True(Named("Grenade aim preview").activeSelf);
        InputHost.Release("g");
        Frames(2);
        // The throw spends one grenade (the HUD starts at 3), and the fence is still untouched.
        Assert.Equal(2, attack.GrenadeCount);
        Assert.Equal(150, fence.Get("health"));

        Seconds(1.1f);
        Assert.Equal(0, zombie.Model.Health);
        Assert.True((int)fence.Get("health") < 150);
        // The burst ends by removing the grenade.
        Assert.True(Until(() => Engine.Objects.All(go => go.name != "Thrown grenade"), 2f));
    }

    [Fact]
    public void Job8_AmmoHudFollowsTheWeaponInHandAndItsMagazine()
    {
        Boot("GameScene");
        string Shown(string name) => Ui<Label>(name).text;
        var pistolSlot = Ui<VisualElement>("slot-pistol");
        Assert.Equal("3", Shown("grenade-count"));
        Tap("2");
        Assert.Equal(("12", "24"), (Shown("magazine"), Shown("reserve")));
        Assert.True(pistolSlot.ClassListContains("weapon-slot-active"));
        Assert.True(Ui<VisualElement>("ammo-panel").ClassListContains("ammo-pistol"));

        Aim(new Vector3(10f, 3f));
        for (int shot = 0; shot < 12; shot++)
        {
            Tap("leftButton");
            Seconds(.25f);
        }
        Assert.Equal("0", Shown("magazine"));
        Assert.True(Ui<VisualElement>("ammo-panel").ClassListContains("ammo-empty"));
        Seconds(1f);
        // Without pressing r, a second after the magazine runs dry it refills from reserve: 24
        // becomes 12, and the slot label reads 12/12.
        Assert.Equal(("12", "12", "12/12"), (Shown("magazine"), Shown("reserve"), pistolSlot.Q<Label>("slot-ammo").text));
    }
}
