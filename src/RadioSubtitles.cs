using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Plays radio lines and shows the text of the one playing in the host set last: the game over
/// screen's slot or the minigame's. The radio's source belongs to the scene, so a scene change
/// cuts the line and the ships are introduced afresh.
/// </summary>
public static class RadioSubtitles
{
    /// <summary>How long a line without a clip stays on screen.</summary>
    private const float DefaultSeconds = 4f;

    private static readonly Dictionary<SoundId, string> Lines = new()
    {
        { SoundId.MinigameShipSpawned, "Маяк, на подходе корабль. Синие — на остров, остальные — на скалы." },
        { SoundId.MinigameShipDocked, "Корабль причалил к маяку." },
        { SoundId.MinigameGovernmentShipDocked, "Правительственный корабль причалил к маяку." },
        { SoundId.MinigameGovernmentShipLost, "Правительственный корабль потерян." },
        { SoundId.MinigameWrongDelivery, "Чужой корабль доставлен на остров." },
        { SoundId.MinigameVictory, "Остров получил все корабли. Высылаем вертолёт." },
        { SoundId.ButtonClick, "Сбрасываем груз." },
        { SoundId.lighthouseEnergyEnded, "Маяк погас." },
    };

    private static AudioSource radio;
    private static VisualElement gameOverHost;
    private static VisualElement minigameHost;
    private static VisualElement host;
    private static Label subtitle;
    private static float lineEndsAt;
    private static float introEndsAt;
    private static bool shipsIntroduced;

    /// <summary>True while the radio plays its first ship line of the scene.</summary>
    public static bool IsIntroducingGovernmentShips => radio != null && Time.unscaledTime < introEndsAt;

    public static void SetGameOverHost(VisualElement slot)
    {
        gameOverHost = slot;
        SetHost(slot ?? minigameHost);
    }

    public static void SetMinigameHost(VisualElement slot)
    {
        minigameHost = slot;
        SetHost(slot ?? gameOverHost);
    }

    /// <summary>
    /// A new line replaces the one playing. Unscaled time keeps lines running on the paused game
    /// over screen.
    /// </summary>
    internal static void Play(SoundId id, AudioClip clip, float volume)
    {
        if (radio == null)
        {
            radio = new GameObject("Radio").AddComponent<AudioSource>();
            shipsIntroduced = false;
        }
        radio.Stop();
        radio.clip = clip;
        radio.volume = volume;
        radio.Play();

        lineEndsAt = Time.unscaledTime + (clip != null ? clip.length : DefaultSeconds);
        introEndsAt = 0f;
        if (id == SoundId.MinigameShipSpawned && !shipsIntroduced)
        {
            shipsIntroduced = true;
            introEndsAt = lineEndsAt;
        }

        Hide();
        if (!Lines.TryGetValue(id, out var text)) return;
        var label = new Label(text);
        label.AddToClassList("radio-subtitle");
        label.style.whiteSpace = WhiteSpace.Normal;
        // Runs only while the label is in a panel; a label moved to another host keeps it.
        label.schedule.Execute(() =>
        {
            if (subtitle == label && Time.unscaledTime >= lineEndsAt) Hide();
        }).Every(100);
        subtitle = label;
        host?.Add(label);
    }

    internal static void SetVolume(float volume)
    {
        if (radio != null) radio.volume = volume;
    }

    private static void SetHost(VisualElement next)
    {
        host = next;
        if (subtitle == null) return;
        subtitle.RemoveFromHierarchy();
        // A line whose radio went with its scene is over.
        if (radio == null || Time.unscaledTime >= lineEndsAt)
            subtitle = null;
        else
            host?.Add(subtitle);
    }

    private static void Hide()
    {
        subtitle?.RemoveFromHierarchy();
        subtitle = null;
    }
}
