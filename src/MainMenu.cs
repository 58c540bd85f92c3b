/*
 * Builds the main menu screen with UI Toolkit code on the UIDocument's root, in edit mode as well
 * as play mode, and tears it down again on disable. In play mode, a water shader redraws the
 * backdrop into a render texture on a UI schedule, and the buttons play hover and click sounds
 * through MusicSystem. Settings swaps the button column for volume sliders that write through
 * MusicSystem, and player prefs are saved on return. Play checks that the game scene is in the
 * build, locks the buttons and loads that scene asynchronously.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

/// <summary>
/// ExecuteAlways lets the menu appear while editing; the execution order of 100 runs it after
/// default-order scripts.
/// </summary>
[ExecuteAlways, DefaultExecutionOrder(100), RequireComponent(typeof(UIDocument))]
public sealed class MainMenu : MonoBehaviour
{
    /// <summary>
    /// Full asset path, used both to check that the scene is in the build and to load it.
    /// </summary>
    private const string GameScene = "Assets/Scenes/GameScene.unity";
    
    [SerializeField] private Texture2D backdrop;
    private Material waterMaterial;
    private RenderTexture animatedBackdrop;
    private VisualElement screen, actions, audioSettings;
    private Button play, quit, settingsButton;
    private Label status;

    private void OnEnable()
    {
        if (Application.IsPlaying(gameObject))
        {
            // The cursor is shown and unlocked so the buttons can be clicked.
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }
        BuildMenu();
    }

    /// <summary>
    /// Start retries the build in case the document's root was not ready during OnEnable.
    /// </summary>
    private void Start() => BuildMenu();

    private void BuildMenu()
    {
        // Because screen != null returns early, whichever of OnEnable and Start runs second cannot
        // add a duplicate screen.
        if (this == null || !isActiveAndEnabled || screen != null) return;
        var document = GetComponent<UIDocument>();
        var root = document != null ? document.rootVisualElement : null;
        if (root == null) return;

        screen = new VisualElement();
        screen.AddToClassList("main-menu-screen");
        screen.StretchToParentSize();
        screen.style.backgroundColor = (Color)new Color32(12, 21, 37, 255);
        // The backdrop is scaled to fill the screen without distortion.
        screen.style.backgroundImage = new StyleBackground(backdrop);
        screen.style.backgroundSize = new StyleBackgroundSize(new BackgroundSize(BackgroundSizeType.Cover));
        var style = Resources.Load<StyleSheet>("MainMenu");
        if (style != null) screen.styleSheets.Add(style);
        root.Add(screen);

        // Only animate in play mode; edit mode keeps a still backdrop.
        if (Application.IsPlaying(gameObject)) AddBackdropAnimation();

        var content = new ScrollView(ScrollViewMode.Vertical)
        {
            horizontalScrollerVisibility = ScrollerVisibility.Hidden,
            verticalScrollerVisibility = ScrollerVisibility.Auto
        };
        content.style.flexGrow = 1;
        content.style.minHeight = 0;
        // Making the content container at least as tall as the view lets justifyContent centre the
        // panel vertically, while taller content scrolls.
        content.contentContainer.style.minHeight = Length.Percent(100);
        content.contentContainer.style.justifyContent = Justify.Center;
        content.contentContainer.style.paddingLeft = Length.Percent(7);
        content.contentContainer.style.paddingTop = content.contentContainer.style.paddingBottom = 12;
        screen.Add(content);

        var panel = new VisualElement();
        panel.style.width = Length.Percent(87);
        panel.style.maxWidth = 428;
        panel.AddToClassList("pixel-panel");
        panel.AddToClassList("main-menu-panel");
        panel.style.flexShrink = 0;
        content.Add(panel);

        var frame = new VisualElement();
        frame.AddToClassList("main-menu-frame");
        panel.Add(frame);

        var title = new Label("LIGHTHOUSE\nKEEPER");
        title.AddToClassList("menu-title");
        frame.Add(title);

        actions = new VisualElement();
        frame.Add(actions);
        play = AddButton(actions, "Начать игру", () => StartGame(), true);
        settingsButton = AddButton(actions, "Настройки", OpenAudioSettings);
        quit = AddButton(actions, "Выйти", Quit);

        // Status stays hidden until StartGame needs to report a missing scene.
        status = new Label();
        status.style.whiteSpace = WhiteSpace.Normal;
        status.style.display = DisplayStyle.None;
        actions.Add(status);
    }

    private void AddBackdropAnimation()
    {
        var shader = Resources.Load<Shader>("MenuWater");
        var image = new Image{pickingMode = PickingMode.Ignore, scaleMode = ScaleMode.ScaleAndCrop};
        // Without a supported shader or a backdrop, the static background image stays as it is.
        if (shader == null || !shader.isSupported || backdrop == null) return;
        waterMaterial = new Material(shader);
        // The texture matches the backdrop's size and uses point filtering so the pixel art stays
        // sharp.
        animatedBackdrop = new RenderTexture(backdrop.width, backdrop.height, 0) {filterMode = FilterMode.Point};
        image.image = animatedBackdrop;
        image.StretchToParentSize();
        // Index 0 places the animated image behind the scroll view.
        screen.Insert(0, image);

        var startedAt = Time.unscaledTimeAsDouble;
        void Render()
        {
            var time = Time.unscaledTimeAsDouble - startedAt;
            // Example: each cycle lasts 18 s. At 0 s the beam angle is 0 and the x offset is 1520;
            // at 4.5 s the offset is (0, 54); at 9 s the angle is π and x is -1520; then the beam
            // swings back.
            var phase = (float)(time % 18.0 / 18.0) * 2f * Mathf.PI;
            var beamAngle = Mathf.PI * (.5f - .5f * Mathf.Cos(phase));
            waterMaterial.SetVector("_BeamOffset", new Vector4(Mathf.Cos(beamAngle) * 1520f, Mathf.Sin(beamAngle) * 54f));
            waterMaterial.SetFloat("_MenuTime", (float)time);
            // Raising sine to the 24th power makes the glow a brief flash, peaking at .1 around
            // 4.5 s and 13.5 s into each cycle.
            waterMaterial.SetFloat("_SceneGlow", .1f * Mathf.Pow(Mathf.Abs(Mathf.Sin(phase)), 24f));
            Graphics.Blit(backdrop, animatedBackdrop, waterMaterial);
        }
        Render();
        // Render draws once now so the first frame is not blank, then repeats every 16 ms, which
        // is about 60 updates a second.
        image.schedule.Execute(Render).Every(16);
    }

    private void OpenAudioSettings()
    {
        // Any earlier panel is removed first so that opening settings repeatedly never stacks
        // panels.
        audioSettings?.RemoveFromHierarchy();
        audioSettings = new VisualElement();
        // The sliders go into the same frame as the hidden buttons and take their place.
        actions.parent.Add(audioSettings);
        actions.style.display = DisplayStyle.None;

        AudioSettingsMenu.AddSlider(audioSettings, "Общая", MusicSystem.MasterVolume, MusicSystem.SetMasterVolume);
        AudioSettingsMenu.AddSlider(audioSettings, "Музыка", MusicSystem.MusicVolume, MusicSystem.SetMusicVolume);
        AudioSettingsMenu.AddSlider(audioSettings, "Эффекты", MusicSystem.SfxVolume, MusicSystem.SetSfxVolume);
        AudioSettingsMenu.AddSlider(audioSettings, "Голос радио", MusicSystem.RadioVolume, MusicSystem.SetRadioVolume);
        AddButton(audioSettings, "Назад", CloseAudioSettings).Focus();
    }

    private void CloseAudioSettings()
    {
        // Slider changes are written to disk on leaving settings.
        PlayerPrefs.Save();
        audioSettings.RemoveFromHierarchy();
        audioSettings = null;
        actions.style.display = DisplayStyle.Flex;
        settingsButton.Focus();
    }

    private static Button AddButton(VisualElement panel, string text, System.Action action, bool primary = false)
    {
        // Clicks do nothing outside play mode, so the menu built in edit mode is inert; otherwise
        // the click sound plays before the action.
        var button = new Button(() => { if (!Application.isPlaying) return; MusicSystem.PlaySfx(SoundId.buttonClick); action(); }) { text = text };
        button.AddToClassList("menu-button");
        button.EnableInClassList("menu-button--primary", primary);
        // The hover sound skips disabled buttons, such as those locked while the game scene loads.
        button.RegisterCallback<PointerEnterEvent>(_ => { if (Application.isPlaying && button.enabledInHierarchy) MusicSystem.PlaySfx(SoundId.buttonHover); });
        panel.Add(button);
        return button;
    }

    private void StartGame()
    {
        // This check comes first because loading a scene that is not in the build would fail.
        if (!Application.CanStreamedLevelBeLoaded(GameScene))
        {
            status.text = "Игровая сцена не добавлена в сборку.";
            status.style.display = DisplayStyle.Flex;
            return;
        }
        // Disabling all buttons prevents a second load, or quitting, while the scene loads.
        play.SetEnabled(false);
        quit.SetEnabled(false);
        settingsButton.SetEnabled(false);
        play.text = "Загрузка…";
        SceneManager.LoadSceneAsync(GameScene);
    }

    private static void Quit() => Application.Quit();

    private void OnDisable()
    {
        // Disabling in edit mode skips the save. The screen is removed and nulled so the next
        // OnEnable builds it afresh.
        if (Application.IsPlaying(gameObject)) PlayerPrefs.Save();
        screen?.RemoveFromHierarchy();
        screen = null;
        if (animatedBackdrop != null)
        {
            // Release frees the texture's GPU memory before the object itself is destroyed.
            animatedBackdrop.Release();
            Object.Destroy(animatedBackdrop);
        }
        if (waterMaterial != null) Object.Destroy(waterMaterial);
        animatedBackdrop = null;
        waterMaterial = null;
    }
}
