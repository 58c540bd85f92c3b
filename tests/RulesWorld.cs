/*
 * Builds world objects the way a scene loader would, setting serialized fields before Awake, and
 * checks waves, fences, lamp energy, the lighthouse player's movement and the charger drum. The
 * builders are internal because RulesCombat and RulesUi use them too. Zombies get speed 0 by
 * default, so they stay where they are placed.
 */
using System.Linq;
using DefaultNamespace.Global;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using Xunit;
using static SceneKit;
using static TestWorld;
using ZombieUnit = Zombie.Zombie;

// The world's rules: waves, fences, the lamp's energy, the harbor LighthousePlayer's walkable area,
// the generator's drum.
public class RulesWorld
{
    internal static ZombieUnit MakeZombie(Vector3 at, int health = 60, float speed = 0f)
    {
        var body = Obj("Zombie", at);
        body.AddComponent<SpriteRenderer>();
        return body.AddComponent<ZombieUnit>().Set("health", health).Set("speed", speed);
    }

    internal static Fence MakeFence(Vector3 at, int health, params Vector3[] repairPoints)
    {
        // Intact is created before Broken, which makes them children 0 and 1; the fence test finds
        // them by that order.
        var fence = Obj("Fence", at);
        var intact = Obj("Intact", at, fence.transform);
        intact.AddComponent<SpriteRenderer>();
        var broken = Obj("Broken", at, fence.transform);
        var points = repairPoints.Select(p => Obj("Repair point", p, fence.transform).transform).ToArray();
        return fence.AddComponent<Fence>().Set("maxHealth", health).Set("repairPoints", points).Set("intact", intact).Set("broken", broken);
    }

    internal static PlayerHealth MakePlayerHealth(Vector3 at) =>
        Obj("Player", at).AddComponent<PlayerHealth>().Set("OnDeath", new UnityEvent());

    internal static GameManager MakeWaves(float waveDelay)
    {
        // The prefab gets speed 0, so spawned zombies stay at the two spawn points 10 units apart.
        var prefab = Engine.CreatePrefab("Zombie");
        prefab.AddComponent<SpriteRenderer>();
        return Obj("Waves", Vector3.zero).AddComponent<GameManager>()
            .Set("zombiePrefab", prefab.AddComponent<ZombieUnit>().Set("speed", 0f))
            .Set("spawnPoints", new[] { Obj("Spawn A", new Vector3(-5, 0)).transform, Obj("Spawn B", new Vector3(5, 0)).transform })
            .Set("waveDelay", waveDelay).Set("baseWaveSize", 2).Set("zombiesPerSavedShip", 1).Set("spawnInterval", 0.1f);
    }

    internal static int Alive() => Object.FindObjectsByType<ZombieUnit>(FindObjectsSortMode.None).Length;

    [Fact]
    public void Waves_AreSizedBySavedShips_PenaltyWavesComeAtOnce_NextWaveWaitsForTheLastToDie()
    {
        GameManager waves = null;
        Build(() => waves = MakeWaves(5f));
        // With one saved ship the test expects waves of 2 + 1 = 3. The penalty wave arrives within
        // 1 s and the regular one after the 5 s delay; 6 alive at 10.5 s shows no third wave came.
        waves.SetSavedShips(1);
        waves.RequestPenaltyWave();
        Seconds(1f);
        Assert.Equal(3, Alive());
        Seconds(4.5f);
        Assert.Equal(6, Alive());
        Seconds(5f);
        Assert.Equal(6, Alive());

        // Killing all of them restarts the delay: 0.3 s lets the dead be destroyed, and 5.5 s
        // later a wave of 3 appears.
        foreach (var zombie in Object.FindObjectsByType<ZombieUnit>(FindObjectsSortMode.None)) zombie.ApplyDamage(float.PositiveInfinity);
        Seconds(0.3f);
        Assert.Equal(0, Alive());
        Seconds(5.5f);
        Assert.Equal(3, Alive());
    }

    [Fact]
    public void Fence_ClosestRepairPoint_AndBreakingAtZero()
    {
        Fence fence = null, bare = null;
        Transform attacker = null;
        Build(() =>
        {
            fence = MakeFence(Vector3.zero, 30, new Vector3(-1, 0), new Vector3(1, 0));
            bare = MakeFence(new Vector3(4, 4), 30);
            attacker = Obj("Attacker", new Vector3(3, 0.5f)).transform;
        });
        var intact = fence.transform.GetChild(0).gameObject;
        var broken = fence.transform.GetChild(1).gameObject;

        // From (-0.2, 5) the left point is about 5.06 away and the right about 5.14. A fence
        // without repair points returns its own position.
        Assert.Equal(new Vector3(1, 0), fence.ClosestRepairPoint(attacker.position));
        Assert.Equal(new Vector3(-1, 0), fence.ClosestRepairPoint(new Vector3(-0.2f, 5)));
        Assert.Equal(new Vector3(4, 4), bare.ClosestRepairPoint(Vector3.zero));
        Assert.False(broken.activeSelf);

        // Zero and negative damage are ignored, so 29 leaves 1 of 30. The last point breaks the
        // fence even with no attacker and swaps the intact child for the broken one.
        fence.ApplyDamage(0, attacker);
        fence.ApplyDamage(-5, attacker);
        fence.ApplyDamage(29, attacker);
        Assert.False(fence.IsDestroyed);
        fence.ApplyDamage(1, null);
        Assert.True(fence.IsDestroyed);
        Assert.False(intact.activeSelf);
        Assert.True(broken.activeSelf);
    }

    [Fact]
    public void Energy_DepletionIsRaisedOnceUntilRecharged_SuspensionStopsTheDrain()
    {
        LighthouseEnergy energy = null;
        Build(() => energy = Obj("Lighthouse", Vector3.zero).AddComponent<LighthouseEnergy>()
            .Set("maxEnergy", 10f).Set("energyDrainPerSecond", 2f));
        int depleted = 0;
        energy.OnEnergyDepleted += () => depleted++;
        // Draining 2 per second from 10 empties the lamp at 5 s: no event by 4.5 s, one by 5.5 s.
        // Further drains while it is empty raise nothing.
        Seconds(4.5f);
        Assert.Equal(0, depleted);
        Seconds(1f);
        Assert.Equal(1, depleted);
        Seconds(1f);
        energy.DrainEnergy(3f);
        Assert.Equal(1, depleted);

        // Recharging re-arms the event, so the 1 unit drains out within a second and the event is
        // raised again.
        energy.Recharge(1f);
        Seconds(1f);
        Assert.Equal(2, depleted);
        energy.Recharge(5f);
        // Suspension stops both the per-frame drain and DrainEnergy calls, so the 5 recharged
        // stays.
        energy.DrainSuspended = true;
        Seconds(1f);
        energy.DrainEnergy(3f);
        Assert.Equal(5f, energy.CurrentEnergy);
    }

    static LighthousePlayer MakeLighthousePlayer(Vector3 at, Transform stairs)
    {
        var roof = Obj("Roof", at);
        roof.AddComponent<SpriteRenderer>();
        return Obj("Lighthouse Player", at).AddComponent<LighthousePlayer>().Set("roof", roof).Set("stairs", stairs).Set("console", stairs);
    }

    [Fact]
    public void LighthousePlayer_StaysInTheYardAndRoom_CrossingOnlyByTheStairs()
    {
        LighthousePlayer inYard = null, climber = null;
        Build(() =>
        {
            var stairs = Obj("Stairs", new Vector3(3f, -0.5f)).transform;
            inYard = MakeLighthousePlayer(new Vector3(0, -2f), stairs);
            climber = MakeLighthousePlayer(new Vector3(0, -0.5f), stairs);
        });
        // Holding d for 4 s and then w for 1 s moves both players. The yard player is held near
        // (1.58, -0.11), and the climber ends in the room near (7.3, 0.27).
        InputHost.Press("d");
        Seconds(4f);
        InputHost.Release("d");
        InputHost.Press("w");
        Seconds(1f);
        InputHost.Release("w");
        Frames(1);

        var yard = inYard.transform.position;
        Assert.InRange(yard.x, 1.55f, 1.62f);
        Assert.InRange(yard.y, -0.15f, -0.08f);
        var room = climber.transform.position;
        Assert.InRange(room.x, 7.28f, 7.35f);
        Assert.InRange(room.y, 0.24f, 0.31f);
    }

    [Fact]
    public void Drum_ShowTurnsTheCrankOnACopyOfTheSprite()
    {
        SpriteRenderer source = null, outline = null;
        ChargerDrumAnimation drum = null;
        Sprite original = null;
        Build(() =>
        {
            // The two painted blocks give the texture content that a redrawn frame can change.
            var texture = new Texture2D(256, 128);
            var pixels = new Color32[256 * 128];
            for (int y = 87; y < 90; y++)
                for (int x = 175; x < 181; x++) pixels[y * 256 + x] = new Color32(200, 40, 40, 255);
            for (int y = 89; y < 95; y++)
                for (int x = 188; x < 200; x++) pixels[y * 256 + x] = new Color32((byte)(y * 9), 90, 60, 255);
            texture.SetPixels32(pixels);
            texture.Apply();
            original = Sprite.Create(texture, new Rect(0, 0, 256, 128), new Vector2(0.5f, 0.5f), 100f);
            source = Obj("Charger", Vector3.zero).AddComponent<SpriteRenderer>();
            source.sprite = original;
            outline = Obj("Outline", Vector3.zero).AddComponent<SpriteRenderer>();
            drum = source.gameObject.AddComponent<ChargerDrumAnimation>().Set("source", source);
        });
        var untouched = original.texture.GetPixels32();

        drum.Show(0f, outline);
        // The copy is captured after the first Show and read again after the second. The test
        // passes only if Show redraws that same copy's texture while the original texture stays
        // unchanged.
        var animated = source.sprite;
        var first = animated.texture.GetPixels32();
        drum.Show(1f / 12f, outline);
        Assert.False(first.SequenceEqual(animated.texture.GetPixels32()));
        Assert.True(untouched.SequenceEqual(original.texture.GetPixels32()));
    }
}
