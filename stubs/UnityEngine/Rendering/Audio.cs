// Stand-in for UnityEngine.AudioSource and AudioClip: no sound; a clip "plays" for its length in real time.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private AudioClip() { }

        public int samples { get; private set; }
        public int frequency { get; private set; }
        public float length => (float)samples / frequency;
    }

    public sealed class AudioSource : Behaviour
    {
        private static readonly HashSet<AudioSource> Sounding = new(ReferenceEqualityComparer.Instance);
        private bool playing;
        private float time, oneShotLeft;

        public AudioClip clip { get; set; }
        /// <summary>
        /// Kept as set, while Unity clamps the volume to the 0 to 1 range.
        /// </summary>
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isPlaying => playing || oneShotLeft > 0f;

        private void OnEnable()
        {
            if (playOnAwake) Play();
        }

        private void OnDisable() => Stop();

        public void Play()
        {
            time = 0f;
            playing = clip != null;
            if (playing) Track();
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip == null) return;
            oneShotLeft = Mathf.Max(oneShotLeft, clip.length);
            Track();
        }

        public void Stop()
        {
            playing = false;
            time = oneShotLeft = 0f;
        }

        private void Track()
        {
            RenderingFrame.Hook();
            Sounding.Add(this);
        }

        internal static void Advance(float deltaTime)
        {
            foreach (var source in new List<AudioSource>(Sounding))
            {
                if (source == null || !source.playing && source.oneShotLeft <= 0f) { Sounding.Remove(source); continue; }
                source.oneShotLeft -= deltaTime;
                if (source.clip == null) source.playing = false;
                if (!source.playing) continue;
                source.time += deltaTime;
                if (source.time < source.clip.length) continue;
                if (source.loop) source.time %= source.clip.length;
                else source.playing = false;
            }
        }

        internal static void ClearStatics() => Sounding.Clear();
    }
}
