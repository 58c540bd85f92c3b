using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

/// <summary>
/// The in-game settings: Escape opens and closes a panel with the four volumes and the camera
/// shake, built in code like the main menu's. Time keeps running behind it; the player's input
/// checks IsOpen instead.
/// </summary>
[RequireComponent(typeof(UIDocument))]
public sealed class AudioSettingsMenu : MonoBehaviour
{
    private const string ShakeEnabledKey = "CameraShakeEnabled";
    private const string ShakeStrengthKey = "CameraShakeStrength";

    private VisualElement screen;
    private Button back;

    public static bool IsOpen { get; private set; }

    /// <summary>Raised with true when the panel opens and false when it closes.</summary>
    public static event Action<bool> VisibilityChanged;

    /// <summary>
    /// Asked on Escape before the panel opens or closes. A handler that returns true has used the
    /// Escape, and the later handlers and the panel are left alone.
    /// </summary>
    public static event Func<bool> EscapeRequested;

    public static bool CameraShakeEnabled
    {
        get => PlayerPrefs.GetInt(ShakeEnabledKey, 1) != 0;
        private set => PlayerPrefs.SetInt(ShakeEnabledKey, value ? 1 : 0);
    }

    /// <summary>0 to 1, scaling every shake; 1 is the full shake.</summary>
    public static float CameraShakeStrength
    {
        get => PlayerPrefs.GetFloat(ShakeStrengthKey, 1f);
        private set => PlayerPrefs.SetFloat(ShakeStrengthKey, Mathf.Clamp01(value));
    }

    /// <summary>A 0 to 1 slider that reports every change; the main menu uses it too.</summary>
    public static Slider AddSlider(VisualElement parent, string label, float value, Action<float> onChange)
    {
        var slider = new Slider(label, 0f, 1f) { value = value };
        slider.AddToClassList("menu-slider");
        slider.RegisterValueChangedCallback(evt => onChange(evt.newValue));
        parent.Add(slider);
        return slider;
    }

    private void OnEnable()
    {
        var root = GetComponent<UIDocument>().rootVisualElement;
        // The root ignores picking so the hidden panel does not block clicks.
        root.pickingMode = PickingMode.Ignore;

        screen = new VisualElement();
        screen.StretchToParentSize();
        screen.style.display = DisplayStyle.None;
        screen.style.justifyContent = Justify.Center;
        screen.style.alignItems = Align.Center;
        screen.style.backgroundColor = new Color(0f, 0f, 0f, .6f);
        var menuStyles = Resources.Load<StyleSheet>("MainMenu");
        if (menuStyles != null) screen.styleSheets.Add(menuStyles);
        root.Add(screen);

        var panel = new VisualElement();
        panel.style.width = Length.Percent(87);
        panel.style.maxWidth = 428;
        panel.AddToClassList("pixel-panel");
        panel.AddToClassList("main-menu-panel");
        screen.Add(panel);

        var frame = new VisualElement();
        frame.AddToClassList("main-menu-frame");
        panel.Add(frame);

        var title = new Label("Настройки");
        title.AddToClassList("menu-title");
        frame.Add(title);

        AddSlider(frame, "Общая", MusicSystem.MasterVolume, MusicSystem.SetMasterVolume);
        AddSlider(frame, "Музыка", MusicSystem.MusicVolume, MusicSystem.SetMusicVolume);
        AddSlider(frame, "Эффекты", MusicSystem.SfxVolume, MusicSystem.SetSfxVolume);
        AddSlider(frame, "Голос радио", MusicSystem.RadioVolume, MusicSystem.SetRadioVolume);

        var shake = new Toggle("Тряска камеры") { value = CameraShakeEnabled };
        frame.Add(shake);
        var strength = AddSlider(frame, "Сила тряски", CameraShakeStrength, value => CameraShakeStrength = value);
        // The strength only matters while shaking is on.
        strength.SetEnabled(CameraShakeEnabled);
        shake.RegisterValueChangedCallback(evt =>
        {
            CameraShakeEnabled = evt.newValue;
            strength.SetEnabled(evt.newValue);
        });

        back = new Button(() =>
        {
            MusicSystem.PlaySfx(SoundId.UiClick);
            SetOpen(false);
        }) { text = "Назад" };
        back.AddToClassList("menu-button");
        frame.Add(back);
    }

    private void Update()
    {
        var keyboard = Keyboard.current;
        if (keyboard == null || !keyboard.escapeKey.wasPressedThisFrame) return;
        if (EscapeRequested != null)
            foreach (Func<bool> handler in EscapeRequested.GetInvocationList())
                if (handler()) return;
        SetOpen(!IsOpen);
    }

    private void SetOpen(bool open)
    {
        if (IsOpen == open) return;
        IsOpen = open;
        screen.style.display = open ? DisplayStyle.Flex : DisplayStyle.None;
        if (open)
            back.Focus();
        else
            // Writes the changed settings to disk.
            PlayerPrefs.Save();
        VisibilityChanged?.Invoke(open);
    }

    /// <summary>
    /// Disabling (game over suspends this) closes the panel, so nothing stays blocked.
    /// </summary>
    private void OnDisable()
    {
        SetOpen(false);
        screen.RemoveFromHierarchy();
        screen = null;
    }
}
