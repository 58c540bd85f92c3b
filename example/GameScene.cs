/*
 * Builds the main game scene in code, object by object, and fills the components' serialized
 * fields and events by name. Build creates the camera and the UI that later parts reference. It
 * then hands off to BuildPlayer, BuildFence and BuildHelicopter, which take or return the pieces
 * the rest needs. The player's feet, attack system, health, interaction and pickup come back
 * through out parameters. Events join the parts: health death and minigame defeat go to GameOver,
 * the minigame's bonus drops the airdrop crate, and its victory starts the rescue.
 */
using AYellowpaper.SerializedCollections;
using DefaultNamespace.Global;
using Helicopter.Scripts;
using Lighthouse.Scripts;
using NavMeshPlus.Components;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using static SceneKit;

// The main game scene as Unity's loader would build it. Layout (world units): the courtyard where supply crates
// land (x -3..4, y -4..-0.6) with the player in it; the fence at x -4.8 with the zombies' spawn points beyond it
// (x -11); a low wall at x 6 north of the path; the generator to the right (9, -4.5); the lighthouse tower at
// x 15.7, its lamp at (15.67, -1.5) where LighthouseLampState's beam starts, and its door zone at its foot; the
// airdrop and the helicopter land north of the courtyard. The walkable ground spans x -12.5..17.5, y -5.25..2.25.
// The camera (size 6.5) sees x -6..17, y -8..5.
public static class GameScene
{
    /// <summary>
    /// Layer indexes are looked up once by name. Obstacle is in both the melee blocking mask and
    /// the projectile hit mask. The airdrop's Ignore Raycast layer is the only layer in the weapon
    /// pickup's mask.
    /// </summary>
    static readonly int Obstacle = LayerMask.NameToLayer("Obstacle");
    static readonly int IgnoreRaycast = LayerMask.NameToLayer("Ignore Raycast");

    public static void Build()
    {
        // The camera is built first because the minigame keeps a reference to it as sceneCamera.
        var cameraObject = Obj("Main Camera", new Vector3(5.5f, -1.5f, -10f));
        cameraObject.tag = "MainCamera";
        var camera = cameraObject.AddComponent<Camera>();
        camera.orthographicSize = 6.5f;

        // ---- UI that other parts point at ----
        var gameOverObject = Obj("GameOver", Vector3.zero);
        Document(gameOverObject, "GameOver/GameOver.uxml", 100);
        // GameOver exists before the player and the minigame so that their death and defeat events
        // can be pointed at it.
        var gameOver = gameOverObject.AddComponent<GameOver.Scripts.GameOver>();

        var settings = Obj("AudioSettingsMenu", Vector3.zero);
        Document(settings, null, 90);
        settings.AddComponent<AudioSettingsMenu>();

        var energyObject = Obj("LighthouseEnergy", Vector3.zero);
        // One LighthouseEnergy instance is shared: the HUD, the lamp state, the charger and the
        // minigame all receive this same object.
        var energy = energyObject.AddComponent<LighthouseEnergy>();
        var energyHud = Obj("LighthouseEnergyHud", Vector3.zero);
        var energyDocument = Document(energyHud, null, 1);
        energyHud.AddComponent<LighthouseEnergyHud>().Set("energy", energy).Set("document", energyDocument);

        var navigation = Obj("Navigation", Vector3.zero);
        navigation.AddComponent<NavMeshSurface>();
        // The surface bakes the nav mesh, and NavMeshModifiers on other objects choose each
        // object's area through NavArea.
        navigation.AddComponent<RuntimeNavMesh2D>();
        // The ground is walkable and ends at the fence's ends, so the zombies' side joins the courtyard only where
        // the fence is broken; what blocks bodies is marked not walkable, as the scene's NavMeshModifiers do.
        var ground = Obj("Ground", new Vector3(2.5f, -1.5f));
        // Sorting order -100 is the lowest used in this scene, so the ground draws beneath
        // everything else.
        Render(ground, Named(Blank(60, 15, 2, new Color(.36f, .4f, .3f)), "Ground"), -100);
        NavArea(ground, 0);

        // ---- the player ----
        var player = BuildPlayer(out var feet, out var attack, out var health, out var interaction, out var pickup);
        // Unity's loader fills every serialized UnityEvent, even one declared without an initializer.
        (health.OnDeath = new UnityEvent()).AddListener(gameOver.MakeGameOver);
        // OnDefeat gets an event with no listeners, so the field is not null.
        gameOver.OnDefeat = new UnityEvent();

        // ---- the fence and the zombies beyond it ----
        BuildFence();
        // The zombie template is passed to GameManager through its Zombie component. Its collider
        // is a trigger of .7 by 1.2.
        var zombie = Engine.CreatePrefab("Zombie");
        Render(zombie, Named(Blank(12, 20, 16, new Color(.45f, .6f, .4f)), "Zombie"), 10);
        zombie.AddComponent<BoxCollider2D>().Set("isTrigger", true).Set("size", new Vector2(.7f, 1.2f));
        var zombieComponent = zombie.AddComponent<Zombie.Zombie>();
        // The three spawn points sit at x -11 and y -4, -1.5 and 1 (-4 + 2.5·i), level with the
        // three fence planks.
        var spawns = new Transform[3];
        for (int i = 0; i < spawns.Length; i++)
            spawns[i] = Obj("Zombie spawn " + (i + 1), new Vector3(-11f, -4f + 2.5f * i)).transform;

        // A low courtyard wall east of the crates: it stops bodies, bullets and melee swings.
        var wall = Obj("Courtyard wall", new Vector3(6f, .5f));
        // The wall's collider is .25 by 3 around (6, .5), so it covers y -1..2. Area 1 keeps the
        // nav mesh from routing through it.
        wall.layer = Obstacle;
        NavArea(wall, 1);
        Render(wall, Named(Blank(4, 48, 16, new Color(.55f, .52f, .48f)), "Courtyard wall"), 3);
        wall.AddComponent<BoxCollider2D>().size = new Vector2(.25f, 3f);

        // ---- the lighthouse: energy, lamp, generator, minigame ----
        var lighthouse = Obj("Lighthouse", Vector3.zero);
        // The tower's parent "Lighthouse" sits at the origin, so world and local positions match.
        // The collider covers x 15.05..16.35 and y -4.5..-1.9.
        var tower = Obj("Lighthouse tower", new Vector3(15.7f, -3.2f), lighthouse.transform);
        tower.layer = Obstacle;
        NavArea(tower, 1);
        Render(tower, Blank(24, 64, 16, new Color(.85f, .82f, .75f)), 0);
        tower.AddComponent<BoxCollider2D>().size = new Vector2(1.3f, 2.6f);

        // The glow sits at the scene art's origin: LighthouseLampState hangs the beam beamOrigin from it, at the lamp.
        var glow = Obj("Lamp glow", Vector3.zero, lighthouse.transform);
        // Only the ground draws below the glow at order -80. Its colour has alpha .6.
        var glowRenderer = Render(glow, Blank(16, 16, 16, new Color(1f, .85f, .5f, .6f)), -80);
        var lampState = glow.AddComponent<LighthouseLampState>();
        // The Animator added to the glow object is what the lamp state receives as blink.
        lampState.Set("energy", energy).Set("glow", glowRenderer).Set("blink", glow.AddComponent<Animator>())
            .Set("gameOver", gameOver);
        // The Light2D sits exactly at the lamp's position, with an outer radius of 4 world units.
        var lampLight = Obj("Lamp light", new Vector3(15.67f, -1.5f), lighthouse.transform).AddComponent<Light2D>();
        lampLight.intensity = 1.2f;
        lampLight.pointLightOuterRadius = 4f;
        lampState.Set("lampLight", lampLight);

        var lamp = Obj("Lighthouse lamp", new Vector3(15.67f, -1.5f), lighthouse.transform);
        var lampSprite = Blank(16, 12, 16, new Color(.95f, .9f, .6f));
        // The lamp and its outline share one sprite. The outline draws at order 1, under the lamp
        // at 2, and starts disabled.
        var lampRenderer = Render(lamp, lampSprite, 2);
        var lampOutline = Render(Obj("Lamp outline", lamp.transform.position, lamp.transform), lampSprite, 1);
        lampOutline.enabled = false;
        // The zone is a child of the lamp but placed by world position. Its 1.6 square spans x
        // 13.5..15.1 and y -5..-3.4, so it reaches the tower's left edge at 15.05 near the tower's
        // base at -4.5.
        var zone = Obj("Lamp interaction zone", new Vector3(14.3f, -4.2f), lamp.transform).AddComponent<BoxCollider2D>();
        zone.isTrigger = true;
        zone.size = new Vector2(1.6f, 1.6f);
        var lampInteraction = lamp.AddComponent<LighthouseLampInteraction>();

        // The generator: its sprite is the charger art the drum animation reads (pixels 170..204 x 76..100).
        var generator = Obj("Generator", new Vector3(9f, -4.5f));
        // The generator sprite is 256 by 128 pixels, so the drum's pixel ranges 170..204 and
        // 76..100 fall inside it.
        var generatorSprite = Blank(256, 128, 64, new Color(.5f, .48f, .42f));
        generatorSprite.name = "Generator";
        var generatorRenderer = Render(generator, generatorSprite, 0);
        var generatorOutline = Render(Obj("Generator outline", generator.transform.position, generator.transform), generatorSprite, -1);
        generatorOutline.enabled = false;
        // The solid body (3.2 by .9 around (9, -4.6)) covers x 7.4..10.6 and y -5.05..-4.15. The
        // generator's own trigger below is larger, x 6.8..11.2 and y -5.8..-3.2, so something can
        // touch the trigger while held back by the body.
        var generatorBody = Obj("Generator body", new Vector3(9f, -4.6f), generator.transform);
        generatorBody.layer = Obstacle;
        NavArea(generatorBody, 1);
        generatorBody.AddComponent<BoxCollider2D>().size = new Vector2(3.2f, .9f);
        generator.AddComponent<BoxCollider2D>().Set("size", new Vector2(4.4f, 2.6f)).Set("isTrigger", true);
        // The drum animation reads the generator's own renderer. The charger gets the shared
        // energy, the disabled outline and that drum.
        var drum = generator.AddComponent<ChargerDrumAnimation>().Set("source", generatorRenderer);
        generator.AddComponent<LighthouseCharger>()
            .Set("lighthouseEnergy", energy).Set("interactionOutline", generatorOutline).Set("drumAnimation", drum);

        var minigameObject = Obj("LighthouseMinigame", Vector3.zero);
        Document(minigameObject, "UI/Minigame/LighthouseMinigame.uxml", 50);
        var minigame = minigameObject.AddComponent<LighthouseMinigame>();
        // Each minigame piece comes from its own UXML template. The sprites differ only in size
        // and colour.
        minigame.Set("shipTemplate", Uxml("UI/Minigame/Ship.uxml"))
            .Set("rockTemplate", Uxml("UI/Minigame/Rock.uxml"))
            .Set("islandTemplate", Uxml("UI/Minigame/Island.uxml"))
            .Set("lighthouseTemplate", Uxml("UI/Minigame/Lighthouse.uxml"))
            .Set("lightTemplate", Uxml("UI/Minigame/Light.uxml"))
            .Set("explosionTemplate", Uxml("UI/Minigame/Explosion.uxml"))
            .Set("rockSprites", new[] { Named(Blank(16, 16, 16, Color.gray), "Rock 1"), Named(Blank(14, 12, 16, Color.gray), "Rock 2") })
            .Set("governmentIslandSprite", Named(Blank(60, 24, 16, new Color(.4f, .6f, .3f)), "Government island"))
            .Set("lighthouseIslandSprite", Named(Blank(30, 24, 16, new Color(.6f, .55f, .4f)), "Lighthouse island"))
            .Set("governmentShipSprite", Named(Blank(12, 8, 16, new Color(.3f, .45f, .9f)), "Government ship"))
            .Set("otherShipSprites", new[] { Named(Blank(12, 8, 16, new Color(.6f, .3f, .2f)), "Other ship") })
            .Set("sceneCamera", camera)
            .Set("lighthouseEnergy", energy);
        minigameObject.AddComponent<MinigameToggleDebug>();
        // Losing the minigame calls MakeGameOverForShip, a different entry from the MakeGameOver
        // that health death calls.
        minigame.onDefeat.AddListener(gameOver.MakeGameOverForShip);

        // The lamp interaction is wired after the minigame because it needs it. It reaches the
        // player through PlayerLighthouseInteraction and the feet collider.
        lampInteraction.Set("minigame", minigame).Set("lamp", lampRenderer).Set("outline", lampOutline)
            .Set("player", interaction).Set("interactionZone", zone).Set("playerFeet", feet);

        // ---- the waves ----
        var manager = Obj("GameManager", Vector3.zero);
        // GameManager receives the Zombie component as its prefab and the three spawn points.
        // ZombieWaveBridge then holds both the minigame and this GameManager.
        var waves = manager.AddComponent<GameManager>()
            .Set("zombiePrefab", zombieComponent).Set("spawnPoints", spawns);
        manager.AddComponent<ZombieWaveBridge>().Set("minigame", minigame).Set("waves", waves);

        // ---- supplies: scheduled crates and the bonus airdrop ----
        var drops = Obj("AmmoDrops", Vector3.zero);
        // The "inventory" that receives crates is the player's PlayerAttackSystem. The test throw
        // starts at (-2, 4) and lands at (1, -2), inside the courtyard x -3..4, y -4..-0.6.
        drops.AddComponent<AmmoDrops>()
            .Set("inventory", attack)
            .Set("pistolCratePrefab", Crate("Pistol ammo crate", new Color(.75f, .6f, .35f)))
            .Set("rifleCratePrefab", Crate("Rifle ammo crate", new Color(.55f, .6f, .4f)))
            .Set("parachuteSource", Named(Blank(16, 24, 16, new Color(.9f, .9f, .85f)), "Parachute"))
            .Set("playerFeet", feet)
            .Set("testThrowFrom", new Vector2(-2f, 4f))
            .Set("testLanding", new Vector2(1f, -2f));

        var airdropTarget = Obj("Airdrop target", new Vector3(-1.5f, .8f)).transform;
        // The airdrop starts at y 8, above the camera's top edge at y 5. Its target at (-1.5, .8)
        // lies north of the courtyard's edge at y -0.6.
        var airdrop = Obj("Airdrop", new Vector3(-1.5f, 8f));
        airdrop.layer = IgnoreRaycast;
        var crateRenderer = Render(Obj("Airdrop crate", airdrop.transform.position, airdrop.transform),
            Named(Blank(26, 28, 16, new Color(.5f, .42f, .3f)), "Airdrop crate"), 20);
        // The pickup trigger has radius 1.3 and starts disabled. Drop holds it as pickupTrigger.
        var pickupTrigger = airdrop.AddComponent<CircleCollider2D>();
        pickupTrigger.isTrigger = true;
        pickupTrigger.radius = 1.3f;
        pickupTrigger.enabled = false;
        var drop = airdrop.AddComponent<Drop>()
            .Set("target", airdropTarget)
            .Set("spriteRenderer", crateRenderer)
            .Set("landedSprite", Named(Blank(26, 28, 16, new Color(.45f, .38f, .28f)), "Airdrop crate landed"))
            .Set("pickupTrigger", pickupTrigger);
        // The bonus chain runs as follows: the minigame's bonus calls Fall, the player's pickup
        // calls Interact on the crate, and when the crate finishes it unlocks the assault rifle.
        minigame.onBonusRequested.AddListener(drop.Fall);
        // The mask has only the Ignore Raycast layer's bit set.
        pickup.Set("pickupLayers", (LayerMask)(1 << IgnoreRaycast));
        ((UnityEvent)pickup.Get("onPickup")).AddListener(drop.Interact);
        ((UnityEvent)drop.Get("onFinishInteract")).AddListener(pickup.UnlockAssaultRifle);

        // ---- the rescue helicopter: inactive until the minigame is won ----
        BuildHelicopter(camera, minigame, player.GetComponent<Player>(), (Transform)player.GetComponent<PlayerFacing>().Get("facingRoot"));
    }

    /// <summary>
    /// The out parameters hand Build the pieces it wires elsewhere: feet for the lamp and drops,
    /// attack for ammo, health for GameOver, interaction for the lamp, and pickup for the airdrop.
    /// </summary>
    static GameObject BuildPlayer(out BoxCollider2D feet, out PlayerAttackSystem attack, out PlayerHealth health,
        out PlayerLighthouseInteraction interaction, out PlayerWeaponPickup pickup)
    {
        var player = Obj("Player", new Vector3(.5f, -2.5f));
        player.tag = "Player";
        var body = player.AddComponent<Rigidbody2D>();
        // The feet box is .55 by .25 and sits .62 below the centre, a thin strip at the bottom. It
        // is the player's only collider and is passed on as playerFeet.
        feet = player.AddComponent<BoxCollider2D>();
        feet.offset = new Vector2(0f, -.62f);
        feet.size = new Vector2(.55f, .25f);
        // BroadcastMessages sends action messages to this object and all its children, which is
        // why the HUD is a child.
        player.AddComponent<PlayerInput>()
            .Set("m_Actions", Actions()).Set("m_NotificationBehavior", PlayerNotifications.BroadcastMessages);
        health = player.AddComponent<PlayerHealth>();
        // The left boundary at -4.2 keeps the player .45 east of the fence's face at -4.65 (fence
        // at -4.8, planks .3 wide).
        var movement = player.AddComponent<PlayerMovement>()
            .Set("rb", body).Set("speed", 3.5f).Set("restrictLeftBoundary", true).Set("leftBoundary", -4.2f);
        attack = player.AddComponent<PlayerAttackSystem>();
        player.AddComponent<Player>().Set("Health", health).Set("Movement", movement).Set("AttackSystem", attack);
        var projectiles = player.AddComponent<PlayerProjectiles>();
        var facing = player.AddComponent<PlayerFacing>();
        player.AddComponent<PlayerCrosshair>().Set("projectiles", projectiles);
        interaction = player.AddComponent<PlayerLighthouseInteraction>();
        pickup = player.AddComponent<PlayerWeaponPickup>().Set("playerAttackSystem", attack);

        // The body is the facing root: PlayerFacing mirrors it and PlayerAnimator reads its mirroring.
        var visual = Obj("Body", player.transform.position, player.transform);
        // There are two idle frames and four walk frames, named "Player walk 0" through "Player
        // walk 3".
        var idle = new[] { Frame("Player idle 0"), Frame("Player idle 1") };
        var walk = new Sprite[4];
        for (int i = 0; i < walk.Length; i++) walk[i] = Frame("Player walk " + i);
        var bodyRenderer = Render(visual, idle[0], 10);
        visual.AddComponent<PlayerAnimator>().Set("bodyRenderer", bodyRenderer).Set("body", body)
            .Set("idleFrames", idle).Set("walkFrames", walk);
        facing.Set("attackSystem", attack).Set("facingRoot", visual.transform);

        // The hand is a child of Body at player + (.22, -.05), so mirroring the body also mirrors
        // the hand and the weapons under it.
        var handObject = Obj("Hand", player.transform.position + new Vector3(.22f, -.05f), visual.transform);
        // The grip draws at order 13, above the weapons at 12 and the body at 10.
        var grip = Render(handObject, Named(Blank(4, 4, 16, new Color(.85f, .7f, .55f)), "Hand"), 13);
        var hand = handObject.AddComponent<PlayerHand>().Set("playerFeet", feet).Set("playerBody", bodyRenderer).Set("gripSprite", grip);

        // The arguments after hand are damage, maxAmmo, currentAmmo and reserveAmmo. Melee is
        // 25/0/0/0, the pistol is 20 with 12 loaded and 24 in reserve, and the rifle is 15 with 30
        // and 60. The melee renderer doubles as its blade.
        var melee = Weapon<MeleeWeapon>("Melee", handObject, Named(Blank(14, 3, 16, new Color(.7f, .7f, .75f)), "Machete"),
            hand, 25f, 0, 0, 0, out var blade);
        melee.Set("blade", blade).Set("impactEffects", projectiles).Set("owner", player.transform)
            .Set("blockingLayers", (LayerMask)(1 << Obstacle));
        var pistol = Weapon<PistolWeapon>("Pistol", handObject, Named(Blank(8, 5, 16, new Color(.25f, .25f, .28f)), "Pistol"),
            hand, 20f, 12, 12, 24, out _);
        pistol.Set("projectiles", projectiles).Set("magazineSprite", Named(Blank(2, 4, 16, Color.black), "Pistol magazine"))
            .Set("magazineOffset", new Vector2(.03f, -.12f));
        var rifle = Weapon<AssaultRifleWeapon>("AssaultRifle", handObject, Named(Blank(16, 5, 16, new Color(.3f, .3f, .25f)), "Rifle"),
            hand, 15f, 30, 30, 60, out _);
        rifle.Set("projectiles", projectiles).Set("magazineSprite", Named(Blank(3, 5, 16, Color.black), "Rifle magazine"))
            .Set("magazineOffset", new Vector2(.1f, -.14f)).Set("muzzleOffset", new Vector2(.5f, .06f));
        // The pistol and rifle start inactive, so only the melee weapon is active when the scene
        // starts.
        pistol.gameObject.SetActive(false);
        rifle.gameObject.SetActive(false);
        attack.Set("weapons", new SerializedDictionary<WeaponType, WeaponBase>
        {
            { WeaponType.Melee, melee }, { WeaponType.Pistol, pistol }, { WeaponType.AssaultRifle, rifle }
        }).Set("facing", facing);

        // The projectile template's hit mask covers the Default and Obstacle layers, so it hits
        // the wall, the tower, the generator body and the fence planks.
        var projectile = Engine.CreatePrefab("PlayerProjectile");
        Render(projectile, Named(Blank(3, 1, 16, new Color(1f, .9f, .5f)), "Bullet"), 40);
        projectiles.Set("projectilePrefab", projectile.AddComponent<PlayerProjectile>())
            .Set("hitLayers", (LayerMask)LayerMask.GetMask("Default", "Obstacle"));

        // The HUD rides on the player so PlayerInput's broadcast reaches ShowVitals.
        var hud = Obj("HUD", player.transform.position, player.transform);
        // One HUD document is shared by the health, stamina and ammo HUDs.
        var hudDocument = Document(hud, "UI/Hud.uxml", 10);
        hud.AddComponent<HealthHud>().Set("hudDocument", hudDocument).Set("health", health);
        hud.AddComponent<StaminaHud>().Set("hudDocument", hudDocument).Set("movement", movement);
        hud.AddComponent<PlayerAmmoHud>().Set("document", hudDocument).Set("attackSystem", attack);
        return player;
    }

    /// <summary>
    /// Weapon&lt;T&gt; creates a child of the hand .2 to its right with a sprite at order 12. It
    /// sets the fields every WeaponBase here shares and also returns the renderer.
    /// </summary>
    static T Weapon<T>(string name, GameObject hand, Sprite sprite, PlayerHand playerHand, float damage,
        int maxAmmo, int currentAmmo, int reserveAmmo, out SpriteRenderer renderer) where T : WeaponBase
    {
        var go = Obj(name, hand.transform.position + new Vector3(.2f, 0f), hand.transform);
        renderer = Render(go, sprite, 12);
        return go.AddComponent<T>().Set("weaponSprite", renderer).Set("hand", playerHand).Set("damage", damage)
            .Set("maxAmmo", maxAmmo).Set("currentAmmo", currentAmmo).Set("reserveAmmo", reserveAmmo);
    }

    /// <summary>
    /// The planks at y -4, -1.5 and 1 are each 2.5 tall, so together they cover y -5.25..2.25, the
    /// ground's full walkable height. Repair points at x -5.35 lie .55 west of the fence, on the
    /// zombies' side. Only "Fence intact" gets area 1. Both children start active, with the rubble
    /// at order 4 under the planks at 5.
    /// </summary>
    static Fence BuildFence()
    {
        var fenceObject = Obj("Fence", new Vector3(-4.8f, -1.5f));
        var intact = Obj("Fence intact", fenceObject.transform.position, fenceObject.transform);
        var broken = Obj("Fence broken", fenceObject.transform.position, fenceObject.transform);
        NavArea(intact, 1);
        var points = new Transform[3];
        for (int i = 0; i < 3; i++)
        {
            var plank = Obj("Fence plank " + (i + 1), new Vector3(-4.8f, -4f + 2.5f * i), intact.transform);
            Render(plank, Named(Blank(4, 40, 16, new Color(.6f, .45f, .3f)), "Fence plank"), 5);
            plank.layer = Obstacle;
            plank.AddComponent<BoxCollider2D>().size = new Vector2(.3f, 2.5f);
            points[i] = Obj("Fence repair point " + (i + 1), new Vector3(-5.35f, -4f + 2.5f * i), fenceObject.transform).transform;
        }
        Render(broken, Named(Blank(8, 16, 16, new Color(.45f, .35f, .25f)), "Fence rubble"), 4);
        return fenceObject.AddComponent<Fence>().Set("repairPoints", points).Set("intact", intact).Set("broken", broken);
    }

    /// <summary>
    /// The helicopter starts at (-14, 9) and exits at (24, 10), both outside the camera's x -6..17
    /// view. It lands at (2.5, 1.8), north of the courtyard.
    /// </summary>
    static void BuildHelicopter(Camera camera, LighthouseMinigame minigame, Player player, Transform facingRoot)
    {
        var landing = Obj("Helicopter landing", new Vector3(2.5f, 1.8f)).transform;
        var end = Obj("Helicopter exit", new Vector3(24f, 10f)).transform;
        var helicopter = Obj("Rescue helicopter", new Vector3(-14f, 9f));
        helicopter.SetActive(false);
        var fuselage = Render(Obj("Fuselage", helicopter.transform.position, helicopter.transform),
            Named(Blank(64, 28, 16, new Color(.3f, .38f, .3f)), "Helicopter"), 150);
        var shadow = Render(Obj("Shadow", helicopter.transform.position + new Vector3(0f, -1.6f), helicopter.transform),
            Named(Blank(48, 12, 16, Color.black), "Helicopter shadow"), -5);
        var rotor = Obj("Rotor", helicopter.transform.position + new Vector3(0f, .9f), helicopter.transform).transform;
        var tail = Obj("Tail rotor", helicopter.transform.position + new Vector3(-1.8f, .4f), helicopter.transform).transform;
        // The landed event is created here and kept, so rescue.OnLanded can be added to the same
        // instance the Helicopter holds as onLanded.
        var landed = new UnityEvent();
        var flight = helicopter.AddComponent<Helicopter.Scripts.Helicopter>()
            .Set("target", landing).Set("end", end).Set("cameraTransform", camera.transform)
            .Set("onLanded", landed).Set("onTakeoff", new UnityEvent());
        var visual = helicopter.AddComponent<RescueHelicopterVisual>()
            .Set("fuselage", fuselage).Set("shadow", shadow).Set("rotor", rotor).Set("tailRotor", tail);

        // The charge clears the zombies' side of the fence.
        var rescue = Obj("Rescue", Vector3.zero).AddComponent<HelicopterRescue>()
            .Set("helicopter", flight).Set("visual", visual).Set("landingSpot", landing)
            .Set("chargeTarget", Obj("Rescue charge target", new Vector3(-7f, -1.5f)).transform)
            .Set("player", player).Set("playerFacingRoot", facingRoot);
        minigame.onVictory.AddListener(rescue.Begin);
        landed.AddListener(rescue.OnLanded);
    }

    /// <summary>
    /// overrideArea makes the modifier's area replace the surface's default. Unity's built-in area
    /// 0 is Walkable and 1 is Not Walkable, the only two used here.
    /// </summary>
    static void NavArea(GameObject on, int area)
    {
        var modifier = on.AddComponent<NavMeshModifier>();
        modifier.overrideArea = true;
        modifier.area = area;
    }

    /// <summary>
    /// Crate makes a template whose sprite is named like the template and drawn at order 15.
    /// </summary>
    static GameObject Crate(string name, Color color)
    {
        var crate = Engine.CreatePrefab(name);
        Render(crate, Named(Blank(12, 10, 16, color), name), 15);
        return crate;
    }

    /// <summary>
    /// Within a sorting layer, a higher sortingOrder draws on top.
    /// </summary>
    static SpriteRenderer Render(GameObject on, Sprite sprite, int order)
    {
        var renderer = on.AddComponent<SpriteRenderer>();
        renderer.sprite = sprite;
        renderer.sortingOrder = order;
        return renderer;
    }

    /// <summary>
    /// Every frame has the same size and colour; only the name differs.
    /// </summary>
    static Sprite Frame(string name) => Named(Blank(16, 24, 16, new Color(.85f, .7f, .55f)), name);

    /// <summary>
    /// Named renames the given sprite in place and returns it, so it can sit inside Set calls.
    /// </summary>
    static Sprite Named(Sprite sprite, string name)
    {
        sprite.name = name;
        return sprite;
    }
}
