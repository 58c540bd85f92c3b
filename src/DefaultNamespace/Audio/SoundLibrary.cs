using System.Collections.Generic;
using UnityEngine;

namespace DefaultNamespace.Audio
{
    /// <summary>
    /// Finds clips by name under Resources/Audio. Misses are cached too, so a missing clip is
    /// looked up once and then plays nothing.
    /// </summary>
    public static class SoundLibrary
    {
        /// <summary>Music tracks, which have no SoundId.</summary>
        public const string CombatMusic = "Music/Combat";
        public const string IntenseCombatMusic = "Music/CombatIntense";

        private static readonly Dictionary<string, AudioClip> Clips = new();

        public static AudioClip Find(SoundId id) => Find(id.ToString());

        public static AudioClip Find(string name)
        {
            if (!Clips.TryGetValue(name, out var clip))
            {
                clip = Resources.Load<AudioClip>("Audio/" + name);
                Clips[name] = clip;
            }
            return clip;
        }
    }
}
