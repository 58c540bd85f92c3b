/*
 * Builds the ship minigame from its UXML templates and checks how a ship left waiting ends, then
 * routes radio subtitle lines between two hosts on a HUD document. Results are read from
 * UnityEvents, static flags and label text. RadioSubtitles keeps its hosts statically, so the
 * radio test clears the game-over host in finally.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;
using Xunit;
using static RulesWorld;
using static SceneKit;
using static TestWorld;

// Interface rules: the ship minigame's outcomes, radio subtitles.
public class RulesUi
{
    /// <summary>
    /// Chance 0 makes every ship another one and chance 1 makes every ship a government one. A 0.1
    /// s first spawn and 1 s of waiting settle each outcome within 2 s.
    /// </summary>
    static LighthouseMinigame Minigame(float governmentChance)
    {
        var game = Obj("Minigame", Vector3.zero);
        Document(game, "UI/Minigame/LighthouseMinigame.uxml", 50);
        return game.AddComponent<LighthouseMinigame>()
            .Set("shipTemplate", Uxml("UI/Minigame/Ship.uxml")).Set("rockTemplate", Uxml("UI/Minigame/Rock.uxml"))
            .Set("islandTemplate", Uxml("UI/Minigame/Island.uxml")).Set("lighthouseTemplate", Uxml("UI/Minigame/Lighthouse.uxml"))
            .Set("lightTemplate", Uxml("UI/Minigame/Light.uxml"))
            .Set("governmentIslandSprite", Blank(60, 24, 16)).Set("lighthouseIslandSprite", Blank(30, 24, 16))
            .Set("governmentShipSprite", Blank(12, 8, 16)).Set("otherShipSprites", new[] { Blank(12, 8, 16) })
            .Set("rockCount", 1).Set("governmentChance", governmentChance).Set("firstSpawnDelay", 0.1f).Set("waitingSeconds", 1f).Set("lightSpotRadius", 1f);
    }

    [Fact]
    public void Minigame_ShipLeftWaiting_OtherDocksForAPenaltyWave_GovernmentLostIsDefeat()
    {
        LighthouseMinigame game = null;
        Build(() =>
        {
            game = Minigame(0f);
            var waves = MakeWaves(100f);
            // The bridge passes the penalty request on to the waves. With 100 s between regular
            // waves, the 2 zombies alive can only be a penalty wave of base size 2.
            waves.gameObject.AddComponent<ZombieWaveBridge>().Set("minigame", game).Set("waves", waves);
        });
        InputHost.SetMousePosition(new Vector2(960, 540));
        int penalties = 0;
        game.onZombiePenaltyRequested.AddListener(() => penalties++);
        Seconds(2f);
        Assert.Equal((1, 1), (penalties, game.Penalties));
        Assert.True(game.IsRunning);
        Assert.Equal(2, Alive());

        // With every ship a government one, the same wait sinks it, so defeat carries this reason,
        // the game stops and no window stays open.
        Build(() => game = Minigame(1f));
        InputHost.SetMousePosition(new Vector2(960, 540));
        string defeat = null;
        game.onDefeat.AddListener(reason => defeat = reason);
        Seconds(2f);
        Assert.Equal("правительственный корабль утонул", defeat);
        Assert.False(game.IsRunning);
        Assert.False(LighthouseMinigame.HasOpenWindow);
    }

    [Fact]
    public void RadioLine_ShowsInTheHostSetLast_MovesWithIt_EndsAfterItsTime()
    {
        UIDocument document = null;
        Build(() => document = Document(Obj("Hud", Vector3.zero), null));
        VisualElement over = new VisualElement(), minigame = new VisualElement();
        document.rootVisualElement.Add(over);
        document.rootVisualElement.Add(minigame);
        // Null when the host holds no Label, which is how a missing line is asserted.
        string Text(VisualElement host) => host.Q<Label>()?.text;
        try
        {
            // The line appears in the host set last, here the game-over host.
            RadioSubtitles.SetMinigameHost(minigame);
            RadioSubtitles.SetGameOverHost(over);
            MusicSystem.PlaySfx(SoundId.MinigameShipSpawned, true);
            Assert.StartsWith("Маяк, на подходе корабль", Text(over));
            Assert.Null(Text(minigame));
            Assert.True(RadioSubtitles.IsIntroducingGovernmentShips);

            // Clearing that host moves the running line to the minigame host, and the line ends by
            // 4.3 s.
            RadioSubtitles.SetGameOverHost(null);
            Assert.Null(Text(over));
            Assert.StartsWith("Маяк, на подходе корабль", Text(minigame));
            Seconds(4.3f);
            Assert.Null(Text(minigame));
            Assert.False(RadioSubtitles.IsIntroducingGovernmentShips);

            MusicSystem.PlaySfx(SoundId.MinigameWrongDelivery, true);
            // A line already playing moves to the newly set host.
            RadioSubtitles.SetGameOverHost(over);
            RadioSubtitles.SetMinigameHost(null);
            Assert.Equal("Чужой корабль доставлен на остров.", Text(over));
            MusicSystem.PlaySfx(SoundId.MinigameShipSpawned, true);
            Assert.False(RadioSubtitles.IsIntroducingGovernmentShips);

            // The radio goes with its scene, and so does the line it was playing.
            Build(() => { });
            // After the fresh Build the old line is gone, so setting the host again shows nothing.
            RadioSubtitles.SetMinigameHost(minigame);
            Assert.Null(Text(minigame));
        }
        finally
        {
            RadioSubtitles.SetGameOverHost(null);
        }
    }
}
