/*
 * Builds the harbor scene from single-colour sprites and wires it through reflection-style Set
 * calls. HarborFence, LighthousePlayer, HelicopterArrival and LighthouseZombieWaves are created in
 * that order, because each later one takes earlier ones. The fence goes to both the player and the
 * waves, the player to the arrival, and the arrival to the waves. Sprite and Prefab are the two
 * helpers every piece uses.
 */
using UnityEngine;
using static SceneKit;

// The harbor: a yard (x -4.75..1.62, y -4.45..-0.08) fenced on its left, stairs east to the lighthouse room
// (x 4.25..7.35, y -1.26..0.31) with the chart console; zombies come from the west.
public static class HarborScene
{
    /// <summary>
    /// Sprite gives the object a renderer with a w by h blank sprite of one colour. It returns the
    /// renderer so callers can keep or toggle it.
    /// </summary>
    static SpriteRenderer Sprite(GameObject go, int w, int h, Color color, int order = 0)
    {
        var sr = go.AddComponent<SpriteRenderer>();
        sr.sprite = Blank(w, h, 100, color);
        sr.sortingOrder = order;
        return sr;
    }

    /// <summary>
    /// Prefab makes a template with its sprite at order 5.
    /// </summary>
    static GameObject Prefab(string name, int w, int h, Color color)
    {
        var go = Engine.CreatePrefab(name);
        Sprite(go, w, h, color, 5);
        return go;
    }

    public static void Build()
    {
        MenuScenes.Camera(new Vector3(0.5f, -2f), 5f);

        var roof = Obj("Roof", new Vector3(5.8f, -0.47f));
        // The roof tiles at order 20 draw over the player at 10 and zombies at 6. The lantern at
        // 21 draws above the roof and starts disabled. Both go to LighthousePlayer.
        Sprite(Obj("Roof Tiles", new Vector3(5.8f, -0.47f), roof.transform), 330, 180, new Color(0.45f, 0.2f, 0.18f), 20);
        var lantern = Sprite(Obj("Lantern", new Vector3(5.8f, 1.2f)), 24, 24, new Color(1f, 0.85f, 0.4f), 21);
        lantern.enabled = false;
        var stairs = Obj("Stairs", new Vector3(2.9f, -0.5f));
        Sprite(stairs, 260, 40, new Color(0.5f, 0.4f, 0.3f));
        var console = Obj("Console", new Vector3(6.8f, 0f));
        Sprite(console, 30, 24, new Color(0.3f, 0.5f, 0.6f), 2);

        var fenceObject = Obj("Harbor Fence", new Vector3(-3.5f, -2.2f));
        // The four planks sit at y -3.4, -2.6, -1.8 and -1.0 (-3.4 + 0.8·i), children of the fence
        // object, and HarborFence gets their renderers.
        var planks = new SpriteRenderer[4];
        for (int i = 0; i < planks.Length; i++)
            planks[i] = Sprite(Obj("Plank " + (i + 1), new Vector3(-3.5f, -3.4f + i * 0.8f), fenceObject.transform), 12, 70, new Color(0.55f, 0.38f, 0.2f), 3);
        var fence = fenceObject.AddComponent<HarborFence>().Set("planks", planks);

        var playerObject = Obj("Lighthouse Player", new Vector3(-1f, -2f));
        // Layer 2 is Unity's built-in Ignore Raycast layer.
        playerObject.layer = 2;
        Sprite(playerObject, 24, 32, new Color(0.3f, 0.5f, 0.9f), 10);
        playerObject.AddComponent<Animator>();
        playerObject.AddComponent<CharacterWalkAnimation>();
        var impact = Engine.CreatePrefab("Impact").AddComponent<ParticleSystem>();
        // The impact is non-looping and lasts 0.3 s. With stopAction Destroy, its GameObject is
        // removed when the system stops.
        var main = impact.main;
        main.loop = false;
        main.duration = 0.3f;
        main.startLifetime = 0.3f;
        main.stopAction = ParticleSystemStopAction.Destroy;
        // weaponPrefab takes the SpriteRenderer on the Pistol template rather than the GameObject.
        playerObject.AddComponent<LighthousePistol>()
            .Set("weaponPrefab", Prefab("Pistol", 20, 8, Color.gray).GetComponent<SpriteRenderer>())
            .Set("flashPrefab", Prefab("Muzzle Flash", 10, 10, Color.yellow))
            .Set("tracerPrefab", Prefab("Tracer", 30, 2, new Color(1f, 0.9f, 0.6f)))
            .Set("impactPrefab", impact);
        var player = playerObject.AddComponent<LighthousePlayer>()
            .Set("roof", roof).Set("lantern", lantern).Set("stairs", stairs.transform)
            .Set("console", console.transform).Set("fence", fence);

        var dummy = Obj("Training Dummy", new Vector3(0.6f, -3.4f));
        Sprite(dummy, 28, 40, new Color(0.85f, 0.45f, 0.32f), 4);
        dummy.AddComponent<BoxCollider2D>().size = new Vector2(0.28f, 0.4f);
        dummy.AddComponent<TrainingDummy>();

        var zombie = Engine.CreatePrefab("Lighthouse Zombie");
        Sprite(zombie, 26, 34, new Color(0.35f, 0.6f, 0.3f), 6);
        zombie.AddComponent<BoxCollider2D>().size = new Vector2(0.3f, 0.4f);
        var zombiePrefab = zombie.AddComponent<LighthouseZombie>();

        // The helicopter waits at y 5, above the camera's top edge at 3 (y -2 plus size 5). The
        // rotor is its child, so it moves with it. The landing point is at (-1.5, -1.2).
        var helicopter = Obj("Helicopter", new Vector3(-1.5f, 5f));
        Sprite(helicopter, 120, 50, new Color(0.3f, 0.35f, 0.3f), 30);
        var rotor = Obj("Rotor", new Vector3(-1.5f, 5.2f), helicopter.transform);
        Sprite(rotor, 160, 6, Color.black, 31);
        helicopter.SetActive(false);
        var landing = Obj("Landing Point", new Vector3(-1.5f, -1.2f));
        var arrival = Obj("Helicopter Arrival", Vector3.zero).AddComponent<HelicopterArrival>()
            .Set("helicopter", helicopter.transform).Set("rotor", rotor.transform)
            .Set("landingPoint", landing.transform).Set("player", player);

        var spawns = new Transform[3];
        // The spawns sit at x -6.5 and y -1, -2.3 and -3.6, west of the fence at -3.5.
        for (int i = 0; i < spawns.Length; i++) spawns[i] = Obj("Zombie Spawn " + (i + 1), new Vector3(-6.5f, -1f - i * 1.3f)).transform;
        Obj("Zombie Waves", Vector3.zero).AddComponent<LighthouseZombieWaves>()
            .Set("zombiePrefab", zombiePrefab).Set("player", playerObject.transform).Set("spawnPoints", spawns)
            .Set("helicopterArrival", arrival).Set("fence", fence);
    }
}
