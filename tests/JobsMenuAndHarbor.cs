/*
 * Plays the main menu and the Harbor scene with real input through the Play helpers. The menu test
 * checks that a music volume survives a reboot and a shutdown, then tries quit and start. The
 * harbor tests shoot, repair and run the helicopter's arrival, then steer the chart's boat: Route
 * plans a grid path around the reef discs read back from the chart's painted shapes, and the mouse
 * is dragged along it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using Xunit;
using static Play;
using static TestWorld;

// Job 1, the main menu; jobs 18 and 19, the harbor scene.
public class JobsMenuAndHarbor
{
    static Slider Volume(string label) => Shown().OfType<Slider>().Single(s => s.label == label);

    [Fact]
    public void Job1_MainMenu_VolumesPersist_StartLoadsTheGame_QuitEndsTheProgram()
    {
        // The finally block removes and saves MusicVolume even when an assertion fails, so later
        // boots start without it.
        try
        {
            Boot("MainMenu");
            Click("Настройки");
            Assert.Equal(4, Shown().OfType<Slider>().Count());
            Volume("Музыка").value = .3f;
            Click("Назад");

            Boot("MainMenu");
            Click("Настройки");
            Assert.Equal(.3f, Volume("Музыка").value);
            // The program's end writes a change made without "Назад", as Unity's quit does.
            Volume("Музыка").value = .6f;
            Engine.Shutdown();
            Assert.Contains("\"MusicVolume\":0.6", File.ReadAllText(Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS")));
            Boot("MainMenu");
            Click("Выйти");
            Assert.True(Engine.QuitRequested);

            Boot("MainMenu");
            Click("Начать игру");
            Assert.Equal("GameScene", SceneManager.GetActiveScene().name);
            Assert.NotNull(Find<Player>());
        }
        finally
        {
            PlayerPrefs.DeleteKey("MusicVolume");
            PlayerPrefs.Save();
        }
    }

    static Transform LighthousePlayer() => Named("Lighthouse Player").transform;

    /// <summary>
    /// One frame between aiming and the click lets the shot use the new mouse position; each Shoot
    /// runs three frames in all.
    /// </summary>
    static void Shoot(Vector3 at)
    {
        Aim(at);
        Frames(1);
        Tap("leftButton");
    }

    [Fact]
    public void Job18_LighthousePlayerShootsTheDummyAndTheZombies_RepairsTheFenceWithF()
    {
        Boot("Harbor");
        var dummy = Find<TrainingDummy>();
        var planks = Named("Harbor Fence").GetComponentsInChildren<SpriteRenderer>();
        int Standing() => planks.Count(p => p.enabled);
        Shoot(dummy.transform.position);
        Assert.Equal(75, dummy.Health);

        // The first wave hits the fence until a plank falls; then it is shot down.
        Assert.True(Until(() => Standing() < 4, 20f));
        // Shoots whichever zombie Find returns until none is left, and a destroyed one tests
        // false. Shoot's frames add to Until's, so the 600 checks of this 10 s cap can span 2400
        // frames.
        Assert.True(Until(() =>
        {
            var zombie = Find<LighthouseZombie>();
            if (zombie) Shoot(zombie.transform.position);
            return !zombie;
        }, 10f));
        int left = Standing();

        Assert.True(WalkTo(() => LighthousePlayer().position, new Vector2(-2.6f, -2.2f)));
        Hold("f", 3.5f);
        Assert.True(Standing() > left);
    }

    [Fact]
    public void Job18_TheHelicopterLeavesAtItsOwnSize_SoItsNextArrivalStartsFromIt()
    {
        Boot("Harbor");
        var arrival = Find<HelicopterArrival>();
        var helicopter = Named("Helicopter").transform;
        var size = helicopter.localScale;
        arrival.StartCoroutine(arrival.Play());
        Seconds(5.5f);
        LighthousePlayer().position = Named("Landing Point").transform.position;
        Assert.True(Until(() => !helicopter.gameObject.activeSelf, 8f));
        // Vector3.Equals compares each component exactly, so any leftover scaling fails.
        Assert.Equal(size, helicopter.localScale);
    }

    [Fact]
    public void Job19_TheChartOpensAtTheConsole_TheBoatSteeredToTheHarbourLightsTheLantern()
    {
        Boot("Harbor");
        var lantern = Named("Lantern").GetComponent<SpriteRenderer>();
        // Up to the stairs, across into the lighthouse room, to the console.
        Assert.True(WalkTo(() => LighthousePlayer().position, new Vector2(-1f, -.5f)));
        Assert.True(WalkTo(() => LighthousePlayer().position, new Vector2(6.8f, -.5f)));
        Assert.True(WalkTo(() => LighthousePlayer().position, new Vector2(6.8f, 0f)));
        Assert.False(Named("Roof").activeSelf);
        Tap("e");
        // The chart is the first shown element with more than 40 painted shapes; a null from
        // Painted makes the comparison false.
        var chart = Shown().First(e => UIHost.Painted(e)?.Count > 40);

        // The reefs are the painted 20-sided discs of reef colour; chart units are 900×450.
        float scale = chart.worldBound.width / 900f;
        // A reef is a 20-point polygon in reef colour, kept in chart units as (x, y, radius): the
        // centre is the mean of its points and the radius the distance to the first point, so at
        // scale 2 a disc at (200, 100) of radius 30 becomes (100, 50, 15).
        var reefs = UIHost.Painted(chart)
            .Where(p => p.points.Length == 20 && Mathf.Abs(p.fillColor.r - .36f) < .01f && Mathf.Abs(p.fillColor.g - .52f) < .01f)
            .Select(p =>
            {
                var centre = p.points.Aggregate(Vector2.zero, (sum, point) => sum + point) / 20f;
                return new Vector3(centre.x / scale, centre.y / scale, Vector2.Distance(centre, p.points[0]) / scale);
            }).ToList();
        Assert.InRange(reefs.Count, 6, 14);
        // Chart units times scale, plus the chart's top-left, give the panel point, and y is
        // flipped against Screen.height for the mouse.
        void Mouse(Vector2 unit)
        {
            var panel = chart.worldBound.position + unit * scale;
            InputHost.SetMousePosition(new Vector2(panel.x, Screen.height - panel.y));
            Frames(1);
        }

        Mouse(new Vector2(450, 420));
        Tap("leftButton");
        // Zip with Skip(1) pairs each route point with the next. Each leg is traced in 2-unit
        // mouse steps, one frame apiece, and MoveTowards stops at the leg's end, so a 20-unit leg
        // moves through 2, 4 … 20.
        foreach (var (from, to) in Route(reefs).Zip(Route(reefs).Skip(1)))
            for (float done = 2f; done < Vector2.Distance(from, to) + 2f; done += 2f)
                Mouse(Vector2.MoveTowards(from, to, done));
        Seconds(1f);
        Assert.True(lantern.enabled);

        Tap("escape");
        Assert.DoesNotContain(Shown(), e => e == chart);
    }

    // A route on a 20-unit grid from the boat to the harbour, keeping 20 units off every reef.
    static List<Vector2> Route(List<Vector3> reefs)
    {
        Vector2 start = new(450, 420), harbour = new(450, 45);
        // Clear projects each reef centre onto the segment, clamping t so the nearest point stays
        // on it, and needs the radius plus 20 of clearance. For reef (100, 100, 15) and a step
        // (60, 140)→(140, 140), t is .5 and the nearest point is 40 away, so 40 ≥ 35 passes.
        bool Clear(Vector2 a, Vector2 b) => reefs.All(r =>
        {
            var centre = new Vector2(r.x, r.y);
            float t = Mathf.Clamp01(Vector2.Dot(centre - a, b - a) / (b - a).sqrMagnitude);
            return Vector2.Distance(centre, a + (b - a) * t) >= r.z + 20f;
        });
        // previous holds each reached node's parent and doubles as the visited set.
        var previous = new Dictionary<Vector2, Vector2> { [start] = start };
        var frontier = new Queue<Vector2>(new[] { start });
        while (frontier.Count > 0)
        {
            var node = frontier.Dequeue();
            // The search ends at the first node within 30 units whose straight hop to the harbour
            // is clear.
            if (Vector2.Distance(node, harbour) <= 30f && Clear(node, harbour))
            {
                var route = new List<Vector2> { harbour };
                // Walks back through previous, inserting at the front; if node is start, the route
                // is just start then harbour.
                for (var at = node; at != start; at = previous[at]) route.Insert(0, at);
                route.Insert(0, start);
                return route;
            }
            foreach (var step in new[] { Vector2.left, Vector2.right, Vector2.up, Vector2.down })
            {
                var next = node + step * 20f;
                if (next.x < 18 || next.x > 882 || next.y < 18 || next.y > 432 || previous.ContainsKey(next) || !Clear(node, next)) continue;
                previous[next] = node;
                frontier.Enqueue(next);
            }
        }
        throw new Xunit.Sdk.XunitException("no route through the painted reefs");
    }
}
