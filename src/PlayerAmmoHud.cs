/*
 * Drives a UI Toolkit ammo HUD and an in-world guidance trail. Weapon, slot-ammo and grenade
 * events from the attack system trigger refreshes that rewrite labels, icons and style classes
 * instead of polling. OnEnable binds the UI and subscribes, and OnDisable undoes it and tears the
 * trail down. Each LateUpdate during the lighthouse minigame, latched stage flags pick a required
 * target, show a hint and draw a dotted NavMesh route with pooled sprites.
 */
using System.Collections.Generic;
using DefaultNamespace.Global;
using Lighthouse.Scripts;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

/// <summary>
/// HUD патронов на UI Toolkit: оружие в руках (иконка, обойма / запас),
/// полоска слотов с патронами каждого слота и счётчик гранат.
/// Здесь же цель миссии, подсказки и маршрут к маяку или генератору.
/// </summary>
public sealed class PlayerAmmoHud : MonoBehaviour
{
    [SerializeField]
    private UIDocument document;

    [SerializeField]
    private PlayerAttackSystem attackSystem;

    /// <summary>
    /// A positive charge with normalized energy below this starts the generator stage; 0.2 is the
    /// 20% named in the generator hint.
    /// </summary>
    private const float LowEnergyThreshold = 0.2f;

    private static readonly Color RouteColor = new(1f, 0.85f, 0.32f);
    /// <summary>
    /// World units between neighbouring route dots, measured along the path.
    /// </summary>
    private const float RouteDotSpacing = 0.55f;

    private LighthouseMinigame guidanceMinigame;
    private LighthouseEnergy guidanceEnergy;
    private PlayerLighthouseInteraction guidanceInteraction;
    private RuntimeNavMesh2D guidanceNavigation;
    private Collider2D guidanceFeet;
    private Collider2D lighthouseZone;
    private Collider2D generatorZone;
    private Label guidanceTitle;
    private Label guidanceDetail;
    private VisualElement missionObjective;
    private VisualElement interactionHint;
    /// <summary>
    /// Dots are kept across rebuilds; the list only grows, and dots beyond the current point count
    /// are disabled.
    /// </summary>
    private readonly List<SpriteRenderer> routeDots = new();
    private const float MovingRouteInterval = 1f / 30f;
    private const float IdleRouteInterval = 0.2f;
    private const int RouteSortingOrder = -60;
    private GameObject routeRoot;
    private SpriteRenderer routePin;
    private Sprite routeDotSprite;
    private Sprite routePinSprite;
    private NavMeshPath guidancePath;
    private readonly List<Vector3> routePoints = new();
    private Vector3 routeDestination;
    private GuidanceTarget activeRoute;
    private GuidanceTarget shownHint;
    /// <summary>
    /// Stage flags are only ever set to true, so each target is required at most once for this
    /// component's lifetime.
    /// </summary>
    private bool firstShipAnnounced;
    private bool firstLowEnergy;
    private bool reachedLighthouse;
    private bool reachedGenerator;
    private float lastRouteUpdate;
    private Vector2 lastRouteFeet;
    private bool shownHintIsNearby;

    private VisualElement panel;
    private Label magazine;
    private Label reserve;

    /// <summary>Полоска слотов и счётчик гранат (только для чтения).</summary>
    private VisualElement weaponBar;

    private Label grenadeCount;

    private WeaponBase observedWeapon;
    /// <summary>
    /// Index i styles weaponBar child i, so the bar's children must follow this order; index 0 gets
    /// no ammo label.
    /// </summary>
    private readonly WeaponType[] slotTypes =
    {
        WeaponType.Melee,
        WeaponType.Pistol,
        WeaponType.AssaultRifle
    };

    /// <summary>
    /// Scene lookups run once per enable, and the minigame is found even when inactive. A missing
    /// lamp interaction or charger leaves its zone null, so that target is never required.
    /// </summary>
    private void BindGuidance(VisualElement root)
    {
        guidanceMinigame =
            Object.FindAnyObjectByType<LighthouseMinigame>(FindObjectsInactive.Include);
        guidanceEnergy = Object.FindAnyObjectByType<LighthouseEnergy>();
        guidanceNavigation = Object.FindAnyObjectByType<RuntimeNavMesh2D>();
        // If these are not on the attack system's object, nearness reads false or the route stays
        // hidden.
        guidanceInteraction = attackSystem.GetComponent<PlayerLighthouseInteraction>();
        guidanceFeet = attackSystem.GetComponent<Collider2D>();
        lighthouseZone = Object.FindAnyObjectByType<LighthouseLampInteraction>()?.InteractionZone;
        generatorZone =
            Object.FindAnyObjectByType<LighthouseCharger>()?.GetComponent<Collider2D>();

        missionObjective = root.Q("mission-objective");
        missionObjective.style.display = DisplayStyle.None;

        if(guidanceMinigame != null)
        {
            missionObjective.Q<Label>("mission-objective-text").text =
                $"Проведите {guidanceMinigame.DeliveryGoal} синих кораблей на остров";

            missionObjective.Q("mission-objective-icon").style.backgroundImage =
                new StyleBackground(guidanceMinigame.GovernmentShipIcon);
        }

        interactionHint = root.Q("interaction-hint");
        guidanceTitle = interactionHint.Q<Label>("interaction-title");
        guidanceDetail = interactionHint.Q<Label>("interaction-detail");
        guidancePath = new NavMeshPath();

        if(guidanceMinigame != null)
            guidanceMinigame.ShipSpawned += OnFirstShip;

        if(guidanceEnergy != null)
            guidanceEnergy.OnEnergyChanged += OnGuideEnergyChanged;
    }

    /// <summary>
    /// Destroying routeRoot removes its child renderers, but runtime textures and sprites are
    /// separate objects and are destroyed explicitly; the pools are cleared so the next enable
    /// rebuilds everything.
    /// </summary>
    private void UnbindGuidance()
    {
        if(guidanceMinigame != null)
            guidanceMinigame.ShipSpawned -= OnFirstShip;

        if(guidanceEnergy != null)
            guidanceEnergy.OnEnergyChanged -= OnGuideEnergyChanged;

        if(routeRoot != null)
        {
            routeRoot.SetActive(false);
            Destroy(routeRoot);
            Destroy(routeDotSprite.texture);
            Destroy(routeDotSprite);
            Destroy(routePinSprite.texture);
            Destroy(routePinSprite);
            routeRoot = null;
        }

        routeDots.Clear();
        routePoints.Clear();
        interactionHint?.RemoveFromClassList(
            "interaction-hint-visible");
        shownHint = activeRoute = GuidanceTarget.None;
    }

    private void OnFirstShip() => firstShipAnnounced = true;

    private void OnGuideEnergyChanged(float charge)
    {
        // Both conditions are needed; e.g. a positive charge at 15% normalized energy sets the
        // flag.
        if(charge > 0f && guidanceEnergy.NormalizedEnergy < LowEnergyThreshold)
            firstLowEnergy = true;
    }

    private void LateUpdate()
    {
        if(missionObjective == null)
            return;

        // Guidance runs only while time is not paused, the minigame is running and its map is
        // closed; otherwise the trail and hint hide.
        bool guided = Time.timeScale > 0f && guidanceMinigame != null &&
            guidanceMinigame.IsRunning && !guidanceMinigame.IsOpen;
        bool intro = guided && RadioSubtitles.IsIntroducingGovernmentShips;
        missionObjective.style.display =
            intro ? DisplayStyle.Flex : DisplayStyle.None;

        if(!guided)
        {
            if(routeRoot != null)
                routeRoot.SetActive(false);
            ShowGuidanceHint(GuidanceTarget.None, false);
            return;
        }

        bool nearLighthouse = guidanceInteraction != null &&
            guidanceInteraction.IsNearLamp;
        bool nearGenerator = guidanceInteraction != null &&
            guidanceInteraction.IsNearCharger;
        // Reaching a target latches and counts only after its stage began, so visiting the
        // lighthouse before the first ship does not satisfy it.
        reachedLighthouse |= firstShipAnnounced && nearLighthouse;
        reachedGenerator |= firstLowEnergy && nearGenerator;

        // Generator outranks lighthouse, and a stage is required while it is triggered, unreached
        // and has a known zone. E.g. if energy drops low before the lighthouse is reached,
        // Generator is required until the charger is reached, and then Lighthouse returns.
        var required = firstLowEnergy && !reachedGenerator && generatorZone != null
            ? GuidanceTarget.Generator
            : firstShipAnnounced && !reachedLighthouse && lighthouseZone != null
                ? GuidanceTarget.Lighthouse
                : GuidanceTarget.None;
        var shown = nearLighthouse
            ? GuidanceTarget.Lighthouse
            : nearGenerator ? GuidanceTarget.Generator : GuidanceTarget.None;

        // The hint follows the required target unless the player stands at a target and the
        // generator is not required. E.g. required Lighthouse near the charger shows the
        // generator's nearby text, and required Generator near the lamp shows the generator's far
        // text.
        GuidanceTarget hint =
            required == GuidanceTarget.Generator || shown == GuidanceTarget.None
                ? required
                : shown;
        ShowGuidanceHint(hint, hint == shown);
        RefreshGuidanceRoute(required);
    }

    private void ShowGuidanceHint(GuidanceTarget target, bool nearby)
    {
        if(shownHint == target && shownHintIsNearby == nearby)
            return;

        shownHint = target;
        shownHintIsNearby = nearby;
        interactionHint.EnableInClassList(
            "interaction-hint-visible", target != GuidanceTarget.None);

        if(target == GuidanceTarget.None)
            return;

        bool generator = target == GuidanceTarget.Generator;
        guidanceTitle.text = generator ? "Генератор" : "Маяк";
        guidanceDetail.text = generator
            ? (nearby
                ? "Удерживайте E, чтобы зарядить маяк."
                : "Энергия ниже 20%. Идите к генератору.")
            : (nearby
                ? "Нажмите E, чтобы открыть карту."
                : "В секторе судно. Идите к маяку.");
    }

    /// <summary>
    /// Switching target clears the old points and forces an immediate rebuild; the route object and
    /// sprites are created on first use and kept until UnbindGuidance.
    /// </summary>
    private void RefreshGuidanceRoute(GuidanceTarget target)
    {
        if(activeRoute != target)
        {
            activeRoute = target;
            lastRouteUpdate = float.NegativeInfinity;
            routePoints.Clear();
        }

        if(target == GuidanceTarget.None || guidanceFeet == null)
        {
            if(routeRoot != null)
                routeRoot.SetActive(false);
            return;
        }

        if(routeRoot == null)
        {
            routeRoot = new GameObject("Guidance route");
            SceneManager.MoveGameObjectToScene(routeRoot, gameObject.scene);
            // Each 'x' becomes an opaque pixel; at 48 pixels per unit the 5-pixel-wide dot spans
            // about 0.1 units and the 9-pixel pin about 0.19.
            routeDotSprite = CreateRouteSprite(
                48f,
                ".xxx.",
                "xxxxx",
                "xxxxx",
                ".xxx.");
            routePinSprite = CreateRouteSprite(
                48f,
                "....x....",
                "..xx.xx..",
                "xx.....xx",
                "..xx.xx..",
                "....x....");
            routePin = CreateRouteMark("Destination", routePinSprite);
        }

        var targetZone = target == GuidanceTarget.Generator
            ? generatorZone
            : lighthouseZone;

        Vector2 feet = guidanceFeet.bounds.center;
        // This is a squared distance: moving 0.02 units or more since the last rebuild selects the
        // faster interval.
        float interval = (feet - lastRouteFeet).sqrMagnitude >= 0.0004f
            ? MovingRouteInterval
            : IdleRouteInterval;

        if(Time.time - lastRouteUpdate >= interval)
        {
            lastRouteUpdate = Time.time;
            lastRouteFeet = feet;
            RebuildGuidancePath(targetZone, feet);
        }
        routeRoot.SetActive(true);

        for(int i = 0; i < routePoints.Count; i++)
        {
            // The pool grows one dot at a time when the index reaches its size, which keeps dots
            // aligned with routePoints.
            if(i == routeDots.Count)
                routeDots.Add(CreateRouteMark("Path dot", routeDotSprite));

            var dot = routeDots[i];
            Vector3 destination = routePoints[i];
            // A hidden dot, or one more than 0.4 units (0.16 squared) from its point, snaps there
            // and fades in from zero. Other dots glide by 1 - e^(-22 dt), about 31% of the gap per
            // frame at 60 fps.
            bool spawn = !dot.enabled ||
                (dot.transform.position - destination).sqrMagnitude > 0.16f;
            float startAlpha = spawn ? 0f : dot.color.a;
            dot.enabled = true;
            dot.transform.position = spawn
                ? destination
                : Vector3.Lerp(
                    dot.transform.position,
                    destination,
                    1f - Mathf.Exp(-22f * Time.deltaTime));
            Color color = RouteColor;
            // Dots within 0.45 units of the feet stay invisible and reach full strength at 1.35,
            // clearing the trail around the player; at 0.9 units the ramp gives 0.5, a target
            // alpha of 0.4.
            float revealed = Mathf.SmoothStep(
                0f,
                1f,
                Mathf.InverseLerp(0.45f, 1.35f,
                Vector2.Distance(feet, destination)));
            // Alpha moves at most 5 per second, so fading in to 0.8 takes 0.16 s.
            color.a = Mathf.MoveTowards(startAlpha, 0.8f * revealed, 5f * Time.deltaTime);
            dot.color = color;
        }

        for(int i = routePoints.Count; i < routeDots.Count; i++)
            routeDots[i].enabled = false;

        Color pinColor = RouteColor;
        // Pin alpha pulses between 0.62 and 0.94, with a cycle of about 1.57 s.
        pinColor.a = 0.78f + 0.16f * Mathf.Sin(Time.time * 4f);
        routePin.color = pinColor;
        routePin.transform.position = routeDestination;
    }

    /// <summary>
    /// The pin resets to the zone center, and while navigation is absent or updating the old points
    /// stay. Candidates are the center, then eight points at 45° steps on an ellipse at 75% of the
    /// zone extents. The first path ending inside the zone wins, and if none does the points are
    /// cleared.
    /// </summary>
    private void RebuildGuidancePath(Collider2D zone, Vector2 feet)
    {
        var bounds = zone.bounds;
        routeDestination = bounds.center;
        if(guidanceNavigation == null || guidanceNavigation.IsUpdating)
            return;

        int agent = guidanceNavigation.Surface.agentTypeID;
        for(int attempt = 0; attempt < 9; attempt++)
        {
            float angle = attempt * Mathf.PI * 0.25f;
            Vector2 offset = attempt == 0
                ? Vector2.zero
                : Vector2.Scale(
                    new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)),
                    bounds.extents) * 0.75f;

            if(!RescuePathMover.TryPath(feet, (Vector2)bounds.center + offset,
                agent, guidancePath))
                continue;

            var corners = guidancePath.corners;
            if(corners.Length == 0 || !zone.OverlapPoint(corners[^1]))
                continue;

            routeDestination = corners[^1];
            routePoints.Clear();
            // Dots run from the destination back toward the player every 0.55 units, carrying the
            // remainder across corners, with none on the destination itself. E.g. for a last
            // segment of 1.0 and a previous one of 0.4: a dot at 0.55, a remainder of 0.1, then a
            // dot 0.1 into the earlier segment.
            float distance = RouteDotSpacing;
            for(int i = corners.Length - 1; i > 0; i--)
            {
                float length = Vector3.Distance(corners[i - 1], corners[i]);
                for(; distance < length; distance += RouteDotSpacing)
                    routePoints.Add(Vector3.Lerp(
                        corners[i], corners[i - 1], distance / length));
                distance -= length;
            }
            return;
        }

        routePoints.Clear();
    }

    private SpriteRenderer CreateRouteMark(string name, Sprite sprite)
    {
        // Marks are parented to routeRoot, which must already exist.
        var mark = new GameObject(name).AddComponent<SpriteRenderer>();
        mark.transform.SetParent(routeRoot.transform, false);
        mark.sprite = sprite;
        mark.sortingOrder = RouteSortingOrder;
        return mark;
    }

    private static Sprite CreateRouteSprite(
        float pixelsPerUnit, params string[] rows)
    {
        // Rows are read top to bottom and flipped on write, since texture row 0 is the bottom;
        // every row must be as long as the first.
        int width = rows[0].Length;
        var texture = new Texture2D(width, rows.Length, TextureFormat.RGBA32, false)
        {
            filterMode = FilterMode.Point,
            wrapMode = TextureWrapMode.Clamp
        };
        var pixels = new Color32[width * rows.Length];

        for(int y = 0; y < rows.Length; y++)
            for(int x = 0; x < width; x++)
                pixels[(rows.Length - 1 - y) * width + x] =
                    rows[y][x] == 'x' ? Color.white : Color.clear;

        texture.SetPixels32(pixels);
        // This uploads the pixels and drops the CPU copy, so the texture can no longer be read or
        // edited.
        texture.Apply(false, true);
        return Sprite.Create(
            texture,
            new Rect(0f, 0f, width, rows.Length),
            Vector2.one * 0.5f,
            pixelsPerUnit);
    }

    private enum GuidanceTarget
    {
        None,
        Lighthouse,
        Generator
    }

    private void OnEnable()
    {
        var root = document.rootVisualElement;
        root.pickingMode = PickingMode.Ignore;
        panel = root.Q("ammo-panel");
        magazine = panel.Q<Label>("magazine");
        reserve = panel.Q<Label>("reserve");
        weaponBar = root.Q("weapon-bar");
        grenadeCount = root.Q<Label>("grenade-count");

        // Иконку гранаты подставляем в рантайме.
        root.Q("grenade-icon").style.backgroundImage =
            new StyleBackground(GrenadeProjectile.Icon);

        // Grenades get a first refresh here; weapons and ammo get theirs in RefreshWeapon at the
        // end, after guidance is bound.
        attackSystem.GrenadesChanged += RefreshGrenades;
        RefreshGrenades();

        attackSystem.WeaponChanged += RefreshWeapon;

        // Полосу патронов слотов обновляем при каждом изменении патронов слота.
        foreach(var type in slotTypes)
        {
            if(type == WeaponType.None)
                continue;

            var slot = attackSystem.GetWeapon(type);

            if(slot is not null)
                slot.AmmoChanged += RefreshAmmo;
        }

        BindGuidance(root);
        RefreshWeapon();
    }

    private void OnDisable()
    {
        UnbindGuidance();
        attackSystem.WeaponChanged -= RefreshWeapon;
        attackSystem.GrenadesChanged -= RefreshGrenades;

        foreach(var type in slotTypes)
        {
            if(type == WeaponType.None)
                continue;

            var slot = attackSystem.GetWeapon(type);

            if(slot is not null)
                slot.AmmoChanged -= RefreshAmmo;
        }

        if(panel != null)
            panel.style.display = DisplayStyle.None;
    }

    private void RefreshGrenades()
    {
        grenadeCount.text = attackSystem.GrenadeCount.ToString();
        grenadeCount.EnableInClassList(
            "weapon-slot-empty", attackSystem.GrenadeCount == 0);
    }

    /// <summary>Иконки и подсветка слотов — только мгновенные смены.</summary>
    private void RefreshWeapon()
    {
        // Unavailable weapons are hidden from the bar, and an icon is replaced only when the
        // weapon has one, so a slot without an icon keeps its previous image.
        for(int i = 0; i < slotTypes.Length; i++)
        {
            var type = slotTypes[i];
            var slot = weaponBar[i];

            // недоступное оружие в полоске не показываем вовсе
            slot.style.display = attackSystem.IsWeaponAvailable(type)
                ? DisplayStyle.Flex
                : DisplayStyle.None;

            slot.EnableInClassList(
                "weapon-slot-active", type == attackSystem.CurrentType);

            var icon = attackSystem.GetWeapon(type)?.Icon;

            if(icon != null)
                slot.Q("icon").style.backgroundImage = new StyleBackground(icon);
        }

        // With no selected type, observedWeapon stays null and RefreshAmmo hides the panel.
        observedWeapon = attackSystem.CurrentType == WeaponType.None
            ? null
            : attackSystem.CurrentWeapon;
        var weaponIcon = observedWeapon?.Icon;
        panel.Q("active-icon").style.backgroundImage = weaponIcon != null
            ? new StyleBackground(weaponIcon)
            : default;

        // Тип рисуем классом панели: по классу полоса перекрашивается стилями.
        panel.EnableInClassList(
            "ammo-pistol", attackSystem.CurrentType == WeaponType.Pistol);
        panel.EnableInClassList(
            "ammo-rifle", attackSystem.CurrentType == WeaponType.AssaultRifle);

        RefreshAmmo();
    }

    /// <summary>
    /// Обойма и запас слотов — вызывается событиями изменения патронов,
    /// без ежекадрового опроса.
    /// </summary>
    private void RefreshAmmo()
    {
        // Полоска слотов: патроны каждого слота, кроме рукопашной.
        for(int i = 1; i < slotTypes.Length; i++)
        {
            // Each slot label reads magazine/reserve, e.g. "12/48"; an absent weapon gives a blank
            // label that is never marked empty.
            var slot = attackSystem.GetWeapon(slotTypes[i]);
            var label = weaponBar[i].Q<Label>("slot-ammo");
            label.text = slot == null
                ? ""
                : $"{slot.CurrentAmmo}/{slot.ReserveAmmo}";

            label.EnableInClassList(
                "weapon-slot-empty", slot != null && slot.CurrentAmmo == 0);
        }

        // The panel tracks observedWeapon, so an ammo event from another slot updates the bar but
        // leaves the panel on the current weapon.
        panel.style.display = observedWeapon == null
            ? DisplayStyle.None
            : DisplayStyle.Flex;

        if(observedWeapon == null)
            return;

        magazine.text = observedWeapon.CurrentAmmo.ToString();
        reserve.text = observedWeapon.ReserveAmmo.ToString();

        // Пустая обойма отмечается классом панели.
        panel.EnableInClassList(
            "ammo-empty", observedWeapon.CurrentAmmo == 0);
    }
}
