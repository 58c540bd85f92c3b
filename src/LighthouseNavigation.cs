/*
 * Runs a lighthouse-guided boat puzzle on a UI Toolkit overlay whose chart uses a fixed 900 by 450
 * logical space that is scaled to the on-screen chart size for input and drawing. Open builds the
 * panel on first use, generates a reef layout and resets the course. After that, the owner must
 * call Tick every frame with the keyboard. The player aims the lamp with the mouse, and the boat
 * replays the lamp's path 0.35 seconds late. Hitting a reef or reaching the harbor ends the run,
 * and a win lets Enter move to a harder level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

public sealed class LighthouseNavigation : MonoBehaviour
{
    // Logical units.
    private const float BoatRadius = 8f;
    private const float RouteMargin = 12f;
    private const int GridStep = 20;

    private UIDocument document;
    private PanelSettings settings;
    private VisualElement overlay;
    private VisualElement chart;
    private Label status;
    private Label title;
    private Label timer;
    private VisualElement boatSprite;
    private Vector2 aim;
    private Vector2 light;
    private Vector2 boat;
    private Vector2 heading;
    private float elapsed;
    private bool started;
    private bool finished;
    /// <summary>
    /// Each reef is packed as x, y and radius in z, all in logical units.
    /// </summary>
    private readonly List<Vector3> reefs = new List<Vector3>();
    /// <summary>
    /// Keeps the key of every layout generated in this component's lifetime, so no layout repeats
    /// across levels or reopenings.
    /// </summary>
    private readonly HashSet<string> usedLayouts = new HashSet<string>();
    private readonly System.Random random = new System.Random();
    private int level = 1;
    private static readonly Vector2 Start = new Vector2(450, 420);
    private static readonly Vector2 Harbor = new Vector2(450, 45);
    private static readonly Vector2[] GridDirections = new[] { Vector2.left, Vector2.right, Vector2.up, Vector2.down };
    /// <summary>
    /// Lamp positions stamped with elapsed time; the boat follows them once they are 0.35 seconds
    /// old.
    /// </summary>
    private readonly Queue<(float Time, Vector2 Target)> trail = new Queue<(float, Vector2)>();

    public bool IsOpen => overlay != null && overlay.style.display == DisplayStyle.Flex;

    public bool Won { get; private set; }

    /// <summary>
    /// Retries whole layouts until one has exactly the wanted reef count, a clear grid route to the
    /// harbor, and a key not used before. The count is 6 at level 1 and grows by one per level up
    /// to 14 from level 9 on. Radii are 23 to 42 because the upper bound of Random.Next is
    /// exclusive. A reef of radius 30 must keep 50 units from the start and the harbor, and two
    /// reefs must be 18 units further apart than their radii sum.
    /// </summary>
    private void GenerateReefs()
    {
        int count = 6 + Mathf.Min(level - 1, 8);
        while (true)
        {
            reefs.Clear();
            for (int attempt = 0; attempt < 500 && reefs.Count < count; attempt++)
            {
                float radius = random.Next(23, 43);
                Vector2 center = new Vector2(random.Next(65, 836), random.Next(80, 376));
                float keepOut = radius + BoatRadius + RouteMargin;
                if (Vector2.Distance(center, Start) < keepOut ||
                    Vector2.Distance(center, Harbor) < keepOut ||
                    reefs.Exists(reef => Vector2.Distance(center, new Vector2(reef.x, reef.y)) < radius + reef.z + 18f))
                {
                    continue;
                }

                reefs.Add(new Vector3(center.x, center.y, radius));
            }

            // A pass that runs out of its 500 placement attempts is thrown away whole.
            if (reefs.Count != count || !HasRoute())
            {
                continue;
            }

            // Sorting makes the key independent of placement order, so the same reefs found in a
            // different order still count as a repeat.
            reefs.Sort((left, right) => left.x != right.x ? left.x.CompareTo(right.x) : left.y.CompareTo(right.y));
            string layout = string.Join("|", reefs.ConvertAll(reef => $"{(int)reef.x},{(int)reef.y},{(int)reef.z}"));
            if (usedLayouts.Add(layout))
            {
                break;
            }
        }
    }

    /// <summary>
    /// Breadth-first search on a 20-unit grid anchored at Start, so points sit at 450 ± 20k and 420
    /// ± 20k with exact float values that hash reliably. Each step must pass IsClear. The search
    /// succeeds once a node within 30 units has a clear straight run to the harbor; for example,
    /// 450,40 is 5 units from it.
    /// </summary>
    private bool HasRoute()
    {
        var frontier = new Queue<Vector2>();
        var reachable = new HashSet<Vector2> { Start };
        frontier.Enqueue(Start);

        while (frontier.Count > 0)
        {
            Vector2 current = frontier.Dequeue();
            if (Vector2.Distance(current, Harbor) <= 30f && IsClear(current, Harbor))
            {
                return true;
            }

            foreach (Vector2 direction in GridDirections)
            {
                Vector2 next = current + direction * GridStep;
                // These bounds match the clamp on the aim in the pointer-move handler, so the
                // search only uses points the lamp can reach.
                if (next.x < 18f || next.x > 882f ||
                    next.y < 18f || next.y > 432f ||
                    reachable.Contains(next) || !IsClear(current, next))
                {
                    continue;
                }

                reachable.Add(next);
                frontier.Enqueue(next);
            }
        }

        return false;
    }

    /// <summary>
    /// Clearance is the reef radius plus the boat radius plus a 12-unit margin. Collision in Tick
    /// uses no margin, so a found route leaves slack for steering.
    /// </summary>
    private bool IsClear(Vector2 from, Vector2 to)
    {
        return !reefs.Exists(reef => DistanceToSegment(new Vector2(reef.x, reef.y), from, to) < reef.z + BoatRadius + RouteMargin);
    }

    /// <summary>
    /// Projects the point onto the segment, clamps the fraction to 0 to 1 so ends count as
    /// endpoints, then measures to that closest point.
    /// </summary>
    private static float DistanceToSegment(Vector2 point, Vector2 start, Vector2 end)
    {
        Vector2 span = end - start;
        float amount = Mathf.Clamp01(Vector2.Dot(point - start, span) / span.sqrMagnitude);
        return Vector2.Distance(point, start + span * amount);
    }

    public void Open()
    {
        if (overlay == null) BuildPanel();
        overlay.style.display = DisplayStyle.Flex;
        // Every opening generates a new layout, even if a run was unfinished when Escape hid the
        // panel.
        GenerateReefs();
        ResetCourse();
    }

    /// <summary>
    /// Escape only hides the overlay and leaves all run state in place. Enter advances only after a
    /// win. R restarts the same layout at any time.
    /// </summary>
    public void Tick(Keyboard keys)
    {
        if (keys.escapeKey.wasPressedThisFrame)
        {
            overlay.style.display = DisplayStyle.None;
            return;
        }

        if (Won && keys.enterKey.wasPressedThisFrame)
        {
            level++;
            GenerateReefs();
            ResetCourse();
        }
        else if (keys.rKey.wasPressedThisFrame)
        {
            ResetCourse();
        }

        if (!started || finished) return;

        // Unscaled time keeps the minigame running while the game's time scale is zero.
        float step = Time.unscaledDeltaTime;
        elapsed += step;
        UpdateTimer();
        light = Vector2.MoveTowards(light, aim, 170f * step);
        trail.Enqueue((elapsed, light));

        // Releases every stamp at least 0.35 seconds old, so a long frame moves the boat through
        // several points, each checked for a crash or arrival.
        while (trail.Count > 0 && trail.Peek().Time <= elapsed - 0.35f)
        {
            Vector2 target = trail.Dequeue().Target;
            // Heading changes only on moves longer than about 0.03 units, so a stopped boat keeps
            // its last facing.
            if ((target - boat).sqrMagnitude > 0.001f) heading = (target - boat).normalized;
            boat = target;

            foreach (Vector3 reef in reefs)
            {
                if (Vector2.Distance(boat, new Vector2(reef.x, reef.y)) < reef.z + BoatRadius)
                {
                    EndCourse(false);
                    break;
                }
            }

            // 26 units matches the outer harbor disc drawn in PaintChart.
            if (!finished && Vector2.Distance(boat, Harbor) < 26f)
            {
                EndCourse(true);
            }
            // Stops replaying the trail so the boat stays where the run ended.
            if (finished) break;
        }

        PositionBoatSprite();
        chart.MarkDirtyRepaint();
    }

    private void EndCourse(bool success)
    {
        finished = true;
        Won = success;
        status.text = success
            ? "Корабль в порту   /   Enter Далее   /   R Заново   /   Esc Назад"
            : "Корабль сел на мель   /   R Заново   /   Esc Назад";
    }

    /// <summary>
    /// Keeps the level and the reefs, and requires a new click on the boat before input counts
    /// again.
    /// </summary>
    private void ResetCourse()
    {
        boat = light = aim = Start;
        heading = Vector2.down;
        trail.Clear();
        elapsed = 0f;
        UpdateTimer();
        PositionBoatSprite();
        started = finished = Won = false;
        title.text = $"УРОВЕНЬ {level}  /  ПРОВЕДИТЕ КОРАБЛЬ В ПОРТ";
        status.text = "Нажмите на корабль, чтобы начать   /   Esc Назад";
        chart.MarkDirtyRepaint();
    }

    private void BuildPanel()
    {
        settings = ScriptableObject.CreateInstance<PanelSettings>();
        settings.themeStyleSheet = Resources.Load<ThemeStyleSheet>("LighthouseNavigationTheme");
        var panelObject = new GameObject("Navigation Panel");
        panelObject.transform.SetParent(transform, false);
        // The object is inactive while the UIDocument is added, so its panel settings are set
        // before it first enables.
        panelObject.SetActive(false);
        document = panelObject.AddComponent<UIDocument>();
        document.panelSettings = settings;
        panelObject.SetActive(true);

        overlay = new VisualElement();
        overlay.StretchToParentSize();
        overlay.style.backgroundColor = new Color(0.025f, 0.05f, 0.075f, 0.93f);
        overlay.style.alignItems = Align.Center;
        overlay.style.justifyContent = Justify.Center;
        document.rootVisualElement.Add(overlay);

        title = new Label();
        title.style.fontSize = 22;
        title.style.color = new Color(0.96f, 0.84f, 0.6f);
        overlay.Add(title);

        timer = new Label();
        timer.style.color = Color.white;
        overlay.Add(timer);

        chart = new VisualElement();
        chart.style.flexShrink = 0;
        overlay.RegisterCallback<GeometryChangedEvent>(evt =>
        {
            // Keeps the chart at 2:1 like the logical space. For an overlay of 1200 by 600, the
            // size is min(1000, 1056, 900) = 900, giving a 900 by 450 chart at one pixel per unit.
            float size = Mathf.Min(1000f, evt.newRect.width * 0.88f, evt.newRect.height * 1.5f);
            chart.style.width = size;
            chart.style.height = size * 0.5f;
            chart.MarkDirtyRepaint();
        });
        chart.style.backgroundColor = new Color(0.11f, 0.22f, 0.28f);
        chart.generateVisualContent += PaintChart;
        chart.RegisterCallback<PointerDownEvent>(evt =>
        {
            // A run starts only with a left click within 36 units of the start point, where the
            // boat waits.
            if (!started && evt.button == (int)MouseButton.LeftMouse && Vector2.Distance(ToChart(evt.localPosition), Start) <= 36f)
            {
                started = true;
                status.text = "Направляйте мышью   /   R Заново   /   Esc Назад";
            }
        });
        chart.RegisterCallback<PointerMoveEvent>(evt =>
        {
            if (!started || finished) return;
            Vector2 position = ToChart(evt.localPosition);
            aim = new Vector2(Mathf.Clamp(position.x, 18, 882), Mathf.Clamp(position.y, 18, 432));
        });
        var boatArt = Resources.Load<Texture2D>("KenneyDinghy");
        // Without the texture, no sprite is made and PaintChart draws the boat as a polygon.
        if (boatArt != null)
        {
            boatSprite = new VisualElement { pickingMode = PickingMode.Ignore };
            boatSprite.style.position = Position.Absolute;
            boatSprite.style.backgroundImage = new StyleBackground(boatArt);
            chart.Add(boatSprite);
            chart.RegisterCallback<GeometryChangedEvent>(_ => PositionBoatSprite());
        }
        overlay.Add(chart);

        status = new Label();
        status.style.fontSize = 15;
        status.style.color = Color.white;
        overlay.Add(status);
    }

    private void UpdateTimer()
    {
        // Formats minutes, seconds and tenths. For 75.37 seconds, tenths is 753, which gives 01,
        // then 75 % 60 = 15, then 3, so 01:15.3.
        int tenths = Mathf.FloorToInt(elapsed * 10f);
        string next = $"{tenths / 600:00}:{tenths / 10 % 60:00}.{tenths % 10}";
        // Assigning only on change avoids rebuilding the label each frame.
        if (timer.text != next) timer.text = next;
    }

    private void PositionBoatSprite()
    {
        // The layout width is NaN until the chart's first layout pass, and no sprite exists when
        // the texture failed to load.
        if (boatSprite == null || float.IsNaN(chart.layout.width)) return;

        float pixelsPerUnit = chart.contentRect.width / 900f;
        float height = 28f * pixelsPerUnit;
        // The sprite is 28 units tall with a 20:38 width-to-height ratio, centered on the boat.
        float width = height * 20f / 38f;
        boatSprite.style.width = width;
        boatSprite.style.height = height;
        boatSprite.style.left = boat.x * pixelsPerUnit - width / 2f;
        boatSprite.style.top = boat.y * pixelsPerUnit - height / 2f;
        // The reset heading, straight down the chart (0,1), gives atan2(0,-1) = 180 degrees plus
        // 180, so zero rotation. Heading up gives 180 degrees.
        float angle = Mathf.Atan2(heading.x, -heading.y) * Mathf.Rad2Deg + 180f;
        boatSprite.style.rotate = new Rotate(new Angle(angle));
    }

    private Vector2 ToChart(Vector2 point)
    {
        // Converts pointer pixels to logical units, the reverse of Point in PaintChart.
        return new Vector2(point.x * 900f / chart.contentRect.width, point.y * 450f / chart.contentRect.height);
    }

    private void PaintChart(MeshGenerationContext context)
    {
        Painter2D paint = context.painter2D;
        Vector2 size = chart.contentRect.size;

        // Maps logical units to the chart's current pixel size.
        Vector2 Point(Vector2 chartPoint) => new Vector2(chartPoint.x * size.x / 900f, chartPoint.y * size.y / 450f);

        void Polygon(Color color, Vector2[] points)
        {
            paint.fillColor = color;
            paint.BeginPath();
            paint.MoveTo(Point(points[0]));
            for (int index = 1; index < points.Length; index++) paint.LineTo(Point(points[index]));
            paint.ClosePath();
            paint.Fill();
        }

        // Approximates a circle with a 20-sided polygon.
        void Disc(Vector2 center, float radius, Color color)
        {
            var points = new Vector2[20];
            for (int i = 0; i < points.Length; i++)
            {
                float angle = i * Mathf.PI * 2f / points.Length;
                points[i] = center + radius * new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
            }
            Polygon(color, points);
        }

        // The wave marks come from fixed arithmetic, so they stay in place between repaints. For
        // example, mark 1 sits at 152,71.
        for (int mark = 0; mark < 42; mark++)
        {
            float x = mark * 137 % 840 + 15;
            float y = mark * 59 % 420 + 12;
            Polygon(new Color(0.34f, 0.57f, 0.61f, 0.22f), new[] { new Vector2(x, y), new Vector2(x + 28, y), new Vector2(x + 19, y + 2), new Vector2(x, y + 2) });
        }

        // The lamp is at the bottom centre. Light never gets there, because aim is clamped to y ≤
        // 432, so the beam direction is never zero.
        var lamp = new Vector2(450, 450);
        Vector2 aimDirection = (light - lamp).normalized;
        // Half the beam's far width, at right angles to the beam.
        Vector2 aimEdge = new Vector2(-aimDirection.y, aimDirection.x) * 19f;
        Polygon(new Color(1f, 0.79f, 0.32f, 0.25f), new[] { lamp, light - aimEdge, light + aimEdge });
        Disc(light, 17f, new Color(1f, 0.82f, 0.36f, 0.6f));

        Disc(Harbor, 26f, new Color(0.2f, 0.53f, 0.46f));
        Disc(Harbor, 13f, new Color(0.55f, 0.85f, 0.65f));

        // Reefs are drawn after the beam and the harbor, so they lie on top of them. Each is a
        // pale disc with a darker six-sided rock scaled by its radius.
        foreach (Vector3 reef in reefs)
        {
            var center = new Vector2(reef.x, reef.y);
            Disc(center, reef.z, new Color(0.36f, 0.52f, 0.54f));
            Polygon(new Color(0.18f, 0.19f, 0.23f), new[]
            {
                center + new Vector2(-0.91f, 0.15f) * reef.z, center + new Vector2(-0.55f, -0.68f) * reef.z,
                center + new Vector2(0.28f, -0.91f) * reef.z, center + new Vector2(0.9f, -0.16f) * reef.z,
                center + new Vector2(0.49f, 0.74f) * reef.z, center + new Vector2(-0.36f, 0.82f) * reef.z
            });
        }

        // The sprite shows the boat, so the fallback polygon is skipped.
        if (boatSprite != null) return;

        var side = new Vector2(-heading.y, heading.x);
        Polygon(new Color(0.99f, 0.91f, 0.69f), new[]
        {
            boat + heading * 14f, boat - heading * 8f + side * 7f,
            boat - heading * 12f, boat - heading * 8f - side * 7f
        });
    }

    private void OnDestroy()
    {
        // Assets made with CreateInstance are not freed along with the GameObject, so this
        // component destroys them itself.
        if (settings != null) Destroy(settings);
    }
}
