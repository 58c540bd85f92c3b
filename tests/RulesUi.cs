using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;
using Xunit;
using static RulesWorld;
using static SceneKit;
using static TestWorld;

// Interface rules: the in-game settings and Escape, volumes kept across runs, radio subtitles.
public class RulesUi
{
    static AudioSettingsMenu Settings()
    {
        var menu = Obj("Settings", Vector3.zero);
        Document(menu, null);
        return menu.AddComponent<AudioSettingsMenu>();
    }

    static void Escape()
    {
        InputHost.Tap("escape");
        Frames(2);
    }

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
    public void Escape_TakenByTheOpenMinigame_LeavesSettingsClosed_OtherwiseTogglesThem()
    {
        LighthouseMinigame game = null;
        Build(() =>
        {
            Settings();
            game = Minigame(0f);
        });
        var shown = new List<bool>();
        int later = 0;
        Action<bool> seen = shown.Add;
        Func<bool> next = () => { later++; return false; };
        AudioSettingsMenu.VisibilityChanged += seen;
        AudioSettingsMenu.EscapeRequested += next;
        try
        {
            Assert.True(game.IsOpen);
            Escape();
            Assert.False(game.IsOpen);
            Assert.False(AudioSettingsMenu.IsOpen);
            Assert.Equal(0, later);
            Assert.Null(UIHost.FindButton("Назад"));

            Escape();
            Assert.Equal(1, later);
            Assert.True(AudioSettingsMenu.IsOpen);
            Assert.NotNull(UIHost.FindButton("Назад"));
            game.Open();
            Assert.False(game.IsOpen);
            Escape();
            Assert.False(AudioSettingsMenu.IsOpen);
            Assert.Equal(new[] { true, false }, shown);
        }
        finally
        {
            AudioSettingsMenu.VisibilityChanged -= seen;
            AudioSettingsMenu.EscapeRequested -= next;
        }
    }

    [Fact]
    public void Minigame_ShipLeftWaiting_OtherDocksForAPenaltyWave_GovernmentLostIsDefeat()
    {
        LighthouseMinigame game = null;
        Build(() =>
        {
            game = Minigame(0f);
            var waves = MakeWaves(100f);
            waves.gameObject.AddComponent<ZombieWaveBridge>().Set("minigame", game).Set("waves", waves);
        });
        InputHost.SetMousePosition(new Vector2(960, 540));
        int penalties = 0;
        game.onZombiePenaltyRequested.AddListener(() => penalties++);
        Seconds(2f);
        Assert.Equal((1, 1), (penalties, game.Penalties));
        Assert.True(game.IsRunning);
        Assert.Equal(2, Alive());

        Build(() => game = Minigame(1f));
        InputHost.SetMousePosition(new Vector2(960, 540));
        string defeat = null;
        game.onDefeat.AddListener(reason => defeat = reason);
        Seconds(2f);
        Assert.Equal("правительственный корабль утонул", defeat);
        Assert.False(game.IsRunning);
        Assert.False(LighthouseMinigame.HasOpenWindow);
    }

    static List<Slider> Sliders(AudioSettingsMenu menu)
    {
        var sliders = new List<Slider>();
        menu.GetComponent<UIDocument>().rootVisualElement.Query(className: "menu-slider").ForEach(e => sliders.Add((Slider)e));
        return sliders;
    }

    [Fact]
    public void Volumes_SetInTheSettingsPanel_AreKeptAfterARestart()
    {
        AudioSettingsMenu menu = null;
        Build(() => menu = Settings());
        try
        {
            Escape();
            var sliders = Sliders(menu);
            sliders[0].value = 0.25f;
            sliders[1].value = 0.5f;
            sliders[2].value = 0f;
            sliders[3].value = 0.75f;
            Escape();

            Build(() => menu = Settings());
            Assert.Equal((0.25f, 0.5f, 0f, 0.75f), (MusicSystem.MasterVolume, MusicSystem.MusicVolume, MusicSystem.SfxVolume, MusicSystem.RadioVolume));
            Assert.Equal(0.75f, Sliders(menu)[3].value);
        }
        finally
        {
            // Later tests start from the default volumes.
            foreach (var key in new[] { "MasterVolume", "MusicVolume", "SfxVolume", "RadioVolume" }) PlayerPrefs.DeleteKey(key);
            PlayerPrefs.Save();
        }
    }

    [Fact]
    public void RadioLine_ShowsInTheHostSetLast_MovesWithIt_EndsAfterItsTime()
    {
        UIDocument document = null;
        Build(() => document = Document(Obj("Hud", Vector3.zero), null));
        VisualElement over = new VisualElement(), minigame = new VisualElement();
        document.rootVisualElement.Add(over);
        document.rootVisualElement.Add(minigame);
        string Text(VisualElement host) => host.Q<Label>()?.text;
        try
        {
            RadioSubtitles.SetMinigameHost(minigame);
            RadioSubtitles.SetGameOverHost(over);
            MusicSystem.PlaySfx(SoundId.MinigameShipSpawned, true);
            Assert.StartsWith("Маяк, на подходе корабль", Text(over));
            Assert.Null(Text(minigame));
            Assert.True(RadioSubtitles.IsIntroducingGovernmentShips);

            RadioSubtitles.SetGameOverHost(null);
            Assert.Null(Text(over));
            Assert.StartsWith("Маяк, на подходе корабль", Text(minigame));
            Seconds(4.3f);
            Assert.Null(Text(minigame));
            Assert.False(RadioSubtitles.IsIntroducingGovernmentShips);

            MusicSystem.PlaySfx(SoundId.MinigameWrongDelivery, true);
            RadioSubtitles.SetGameOverHost(over);
            RadioSubtitles.SetMinigameHost(null);
            Assert.Equal("Чужой корабль доставлен на остров.", Text(over));
            MusicSystem.PlaySfx(SoundId.MinigameShipSpawned, true);
            Assert.False(RadioSubtitles.IsIntroducingGovernmentShips);

            // The radio goes with its scene, and so does the line it was playing.
            Build(() => { });
            RadioSubtitles.SetMinigameHost(minigame);
            Assert.Null(Text(minigame));
        }
        finally
        {
            RadioSubtitles.SetGameOverHost(null);
        }
    }
}
