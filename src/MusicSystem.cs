using System.Collections.Generic;
using DefaultNamespace.Audio;
using UnityEngine;

/// <summary>
/// Plays music and effects on a hidden object that survives scene loads, and hands radio lines to
/// RadioSubtitles. Each channel plays at the master volume × its own; the volumes are kept in
/// PlayerPrefs. A sound whose clip is missing plays nothing.
/// </summary>
public static class MusicSystem
{
    private const string MasterKey = "MasterVolume";
    private const string MusicKey = "MusicVolume";
    private const string SfxKey = "SfxVolume";
    private const string RadioKey = "RadioVolume";

    private static GameObject host;
    private static AudioSource music;
    private static AudioSource effects;
    private static readonly List<AudioSource> loops = new();
    /// <summary>Zombies hit since the combat music started; three of them make it intense.</summary>
    private static readonly HashSet<int> hitZombies = new();
    private static bool intense;

    public static float MasterVolume => PlayerPrefs.GetFloat(MasterKey, 1f);
    public static float MusicVolume => PlayerPrefs.GetFloat(MusicKey, 1f);
    public static float SfxVolume => PlayerPrefs.GetFloat(SfxKey, 1f);
    public static float RadioVolume => PlayerPrefs.GetFloat(RadioKey, 1f);

    public static void SetMasterVolume(float value) => SetVolume(MasterKey, value);
    public static void SetMusicVolume(float value) => SetVolume(MusicKey, value);
    public static void SetSfxVolume(float value) => SetVolume(SfxKey, value);
    public static void SetRadioVolume(float value) => SetVolume(RadioKey, value);

    private static float EffectsLevel => MasterVolume * SfxVolume;

    /// <summary>
    /// A radio line interrupts the previous one and shows its subtitle, even without a clip.
    /// </summary>
    public static void PlaySfx(SoundId id, bool radio = false)
    {
        if (radio)
            RadioSubtitles.Play(id, SoundLibrary.Find(id), MasterVolume * RadioVolume);
        else
            PlayOnce(SoundLibrary.Find(id));
    }

    /// <summary>Returns the clip's length in seconds, or 0 when nothing played.</summary>
    public static float PlayTimedSfx(SoundId id)
    {
        var clip = SoundLibrary.Find(id);
        PlayOnce(clip);
        return clip != null ? clip.length : 0f;
    }

    /// <summary>
    /// Plays the sound in a loop on a source of its own until the caller stops it. Stopped sources
    /// are reused.
    /// </summary>
    public static AudioSource PlayLoopedSfx(SoundId id)
    {
        loops.RemoveAll(loop => loop == null);
        var source = loops.Find(loop => !loop.isPlaying);
        if (source == null)
        {
            source = AddSource();
            loops.Add(source);
        }
        source.clip = SoundLibrary.Find(id);
        source.loop = true;
        source.volume = EffectsLevel;
        source.Play();
        return source;
    }

    /// <summary>
    /// Hits start the combat music, which turns intense once three different zombies were hit or a
    /// crowd is near. A track plays once, so the music ends by itself after the fighting does.
    /// </summary>
    public static void ReportCombatHit(int id, bool crowd)
    {
        if (music == null) music = AddSource();
        // A hit after the music has ended starts a new fight.
        if (!music.isPlaying)
        {
            hitZombies.Clear();
            intense = false;
        }
        hitZombies.Add(id);
        bool wasIntense = intense;
        intense |= crowd || hitZombies.Count >= 3;
        if (music.isPlaying && intense == wasIntense) return;

        music.clip = SoundLibrary.Find(intense ? SoundLibrary.IntenseCombatMusic : SoundLibrary.CombatMusic);
        music.volume = MasterVolume * MusicVolume;
        music.Play();
    }

    public static void EndCombatMusic()
    {
        if (music != null) music.Stop();
        hitZombies.Clear();
        intense = false;
    }

    private static void PlayOnce(AudioClip clip)
    {
        if (clip == null) return;
        if (effects == null) effects = AddSource();
        effects.PlayOneShot(clip, EffectsLevel);
    }

    private static AudioSource AddSource()
    {
        // Made on first use; a destroyed host (for example after the engine was reset) is made
        // again.
        if (host == null)
        {
            host = new GameObject("MusicSystem");
            Object.DontDestroyOnLoad(host);
        }
        return host.AddComponent<AudioSource>();
    }

    private static void SetVolume(string key, float value)
    {
        PlayerPrefs.SetFloat(key, Mathf.Clamp01(value));
        // Playing sources follow at once; one-shots take the level they started with.
        if (music != null) music.volume = MasterVolume * MusicVolume;
        foreach (var loop in loops)
            if (loop != null)
                loop.volume = EffectsLevel;
        RadioSubtitles.SetVolume(MasterVolume * RadioVolume);
    }
}
