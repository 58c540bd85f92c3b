/*
 * Runs the combat components in scenes made by TestWorld.Build and advanced by Frames and Seconds,
 * where Seconds(s) runs ceil(60·s − 0.001) frames, so 0.9 s is 54 frames. Guns come from Gun, and
 * zombies and fences come from RulesWorld's helpers. Results are read through public members and
 * events, except the grenade, which is launched by reflection. The static Died event is removed in
 * finally so later tests do not count its deaths.
 */
using System;
using AYellowpaper.SerializedCollections;
using UnityEngine;
using Xunit;
using static RulesWorld;
using static SceneKit;
using static TestWorld;
using ZombieUnit = Zombie.Zombie;

// Combat rules: magazines and reserve, dry fire and the switch away from an empty gun, the locked
// rifle, grenade falloff, zombie and player damage.
public class RulesCombat
{
    // Shots need the holder's projectiles, as in the game.
    static T Gun<T>(GameObject holder, int magazine, int reserve) where T : WeaponBase
    {
        // Reuses a PlayerProjectiles already on the holder, so the pistol and the rifle on one
        // body share it; every gun gets a 12-round magazine.
        if (!holder.TryGetComponent(out PlayerProjectiles projectiles)) projectiles = holder.AddComponent<PlayerProjectiles>();
        return Obj(typeof(T).Name, Vector3.zero, holder.transform).AddComponent<T>()
            .Set("maxAmmo", 12).Set("currentAmmo", magazine).Set("reserveAmmo", reserve).Set("projectiles", projectiles);
    }

    [Fact]
    public void Reload_LoadsOnlyWhatFitsAndIsHeld_NeverIntoAFullMagazine()
    {
        PistolWeapon pistol = null;
        Build(() => pistol = Gun<PistolWeapon>(Obj("Player", Vector3.zero), 0, 5));
        int dry = 0;
        pistol.DryFired += (_, _) => dry++;

        // An empty magazine with reserve starts a reload instead of a dry fire, which is why dry
        // stays 0. The load arrives between 30 and 54 frames in: 0 of 5 at 0.5 s, all 5 at 0.9 s.
        Assert.False(pistol.TryShoot());
        Assert.True(pistol.IsReloading);
        Seconds(0.5f);
        Assert.Equal(0, pistol.CurrentAmmo);
        Seconds(0.4f);
        Assert.Equal((5, 0), (pistol.CurrentAmmo, pistol.ReserveAmmo));
        Assert.False(pistol.TryReload());

        // With 10 in reserve and 5 loaded, 7 fit into the 12-round magazine and 3 stay in reserve;
        // a full magazine then refuses another reload.
        Assert.True(pistol.AddReserveAmmo(10));
        Assert.True(pistol.TryReload());
        Seconds(0.9f);
        Assert.Equal((12, 3), (pistol.CurrentAmmo, pistol.ReserveAmmo));
        Assert.False(pistol.TryReload());
        Assert.Equal(0, dry);
    }

    [Fact]
    public void DryFire_SwitchesToALoadedWeaponElseMelee_LockedRifleSkippedUntilUnlocked()
    {
        PlayerAttackSystem player = null;
        PistolWeapon pistol = null;
        Build(() =>
        {
            var body = Obj("Player", Vector3.zero);
            var melee = Obj("Melee", Vector3.zero, body.transform).AddComponent<MeleeWeapon>();
            melee.Set("blade", melee.gameObject.AddComponent<SpriteRenderer>());
            pistol = Gun<PistolWeapon>(body, 0, 0);
            var weapons = new SerializedDictionary<WeaponType, WeaponBase>
            {
                [WeaponType.Melee] = melee, [WeaponType.Pistol] = pistol,
                [WeaponType.AssaultRifle] = Gun<AssaultRifleWeapon>(body, 12, 0),
            };
            player = body.AddComponent<PlayerAttackSystem>().Set("weapons", weapons).Set("currentType", WeaponType.Pistol);
        });
        int dry = 0;
        pistol.DryFired += (_, _) => dry++;

        // With no reserve the empty pistol dry fires, and within two frames the system switches
        // away. The loaded rifle is still locked, so melee is chosen.
        Assert.False(pistol.TryShoot());
        Frames(2);
        Assert.Equal(1, dry);
        Assert.Equal(WeaponType.Melee, player.CurrentType);

        // Once unlocked, the same dry fire picks the loaded rifle over melee.
        player.UnlockAssaultRifle();
        Assert.True(player.TryEquip(WeaponType.Pistol));
        pistol.TryShoot();
        Frames(2);
        Assert.Equal(2, dry);
        Assert.Equal(WeaponType.AssaultRifle, player.CurrentType);
    }

    [Fact]
    public void Grenade_DamageFallsOffToNothingAtTheRadius_FencesTakeItToo()
    {
        PlayerAttackSystem thrower = null;
        ZombieUnit centre = null, half = null, outside = null;
        Fence near = null, far = null;
        Build(() =>
        {
            thrower = Obj("Player", new Vector3(0, -20)).AddComponent<PlayerAttackSystem>();
            centre = MakeZombie(Vector3.zero, 60);
            half = MakeZombie(new Vector3(1, 0), 200);
            outside = MakeZombie(new Vector3(0, 2.5f), 200);
            near = MakeFence(new Vector3(0, -3), 50, new Vector3(0, -1));
            far = MakeFence(new Vector3(-3, 0), 26, new Vector3(-1.5f, 0));
        });
        // The thrower's own call (PlayerAttackSystem.TryThrowGrenade); the class is internal.
        typeof(PlayerAttackSystem).Assembly.GetType("GrenadeProjectile").GetMethod("Launch")
            .Invoke(null, new object[] { thrower, new Vector3(0, -3), Vector3.zero, 2f, 100f });
        // The blast has not landed by 0.9 s but has by 1.1 s. The health values fit linear falloff
        // with radius 2 and 100 damage around the origin: 50 lost at 1 unit, none at 2.5, all 60
        // at the centre.
        Seconds(0.9f);
        Assert.Equal(200, half.Model.Health);
        Seconds(0.2f);

        Assert.Equal(0, centre.Model.Health);
        Assert.Equal(150, half.Model.Health);
        Assert.Equal(200, outside.Model.Health);
        // The fences fit the same falloff measured to their repair point: 1 unit out gives 50
        // damage, which meets the near fence's 50; 1.5 out gives 25, under the far fence's 26.
        Assert.True(near.IsDestroyed);
        Assert.False(far.IsDestroyed);
    }

    [Fact]
    public void Zombie_IgnoresNonPositiveDamage_InfiniteDamageKills_DiesOnce()
    {
        ZombieUnit zombie = null;
        Build(() => zombie = MakeZombie(Vector3.zero, 60));
        int died = 0;
        Action count = () => died++;
        ZombieUnit.Died += count;
        try
        {
            // NaN, zero and negative damage change nothing; 10.4 takes off 10, so health stays
            // whole.
            zombie.ApplyDamage(float.NaN);
            zombie.ApplyDamage(0f);
            zombie.ApplyDamage(-5f);
            Assert.Equal(60, zombie.Model.Health);
            zombie.ApplyDamage(10.4f);
            Assert.Equal(50, zombie.Model.Health);
            // A second infinite hit on a dead zombie must not raise Died again; Unity's overloaded
            // == shows the object destroyed within 0.2 s.
            zombie.ApplyDamage(float.PositiveInfinity);
            zombie.ApplyDamage(float.PositiveInfinity);
            Assert.Equal(0, zombie.Model.Health);
            Assert.Equal(1, died);
            Seconds(0.2f);
            Assert.True(zombie == null);
        }
        finally
        {
            ZombieUnit.Died -= count;
        }
    }

    [Fact]
    public void PlayerHealth_RegeneratesAfterTheDelayUpToHalf_DiesOnce()
    {
        PlayerHealth health = null;
        Build(() => health = MakePlayerHealth(Vector3.zero));
        int deaths = 0;
        health.OnDeath.AddListener(() => deaths++);

        // Damage of 70 leaves 0.3, unchanged at 2.5 s because regeneration waits for a delay; by
        // 12.5 s it rises only to half.
        health.Damage(70f);
        Seconds(2.5f);
        Assert.Equal(0.3f, health.NormalizedHealth, 3);
        Seconds(10f);
        Assert.Equal(0.5f, health.NormalizedHealth, 3);
        // Health healed to 0.7 stays there: invulnerability blocks the 50 damage, and regeneration
        // does not lower health above half.
        health.AddHealth(20f);
        health.IsInvulnerable = true;
        health.Damage(50f);
        Seconds(5f);
        Assert.Equal(0.7f, health.NormalizedHealth, 3);

        health.IsInvulnerable = false;
        // Overkill stops at zero, and a later hit on the dead player does not raise OnDeath a
        // second time.
        health.Damage(200f);
        health.Damage(10f);
        Seconds(5f);
        Assert.Equal(0f, health.NormalizedHealth);
        Assert.Equal(1, deaths);
    }
}
