// Stand-in for UnityEngine.ParticleSystem and its modules: counts live particles, ages them, runs the stop action.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local, World }
    public enum ParticleSystemScalingMode { Hierarchy, Local }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemStopAction { None = 0, Destroy = 2 }

    public sealed class ParticleSystemRenderer : Renderer { }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        // Remaining lifetimes of the live particles, kept outside the component so copies made by
        // Instantiate never share them.
        private static readonly Dictionary<ParticleSystem, List<float>> Live = new(ReferenceEqualityComparer.Instance);

        private float duration = 5f, startLifetime = 5f;
        private bool loop = true, playOnAwake = true, startSize3D, emissionEnabled = true, shapeEnabled = true, colorEnabled;
        private ParticleSystemSimulationSpace simulationSpace;
        private ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
        private int maxParticles = 1000;
        private ParticleSystemStopAction stopAction;
        private MinMaxGradient colorOverLifetimeColor = Color.white;
        private bool playing, emitting;
        private float playedTime;

        public MainModule main => new(this);
        public EmissionModule emission => new(this);
        public ShapeModule shape => new(this);
        public ColorOverLifetimeModule colorOverLifetime => new(this);

        // Unity plays a system on activation when playOnAwake is set.
        private void OnEnable()
        {
            if (playOnAwake) Play();
        }

        /// <summary>
        /// Starts the clock only: nothing is spawned over time or in bursts, unlike Unity's
        /// emission module, so particles come only from Emit.
        /// </summary>
        public void Play()
        {
            if (!emitting) playedTime = 0f;
            playing = emitting = true;
            Track();
        }

        /// <summary>
        /// withChildren is ignored, so child systems keep running, whereas Unity stops them too
        /// when it is true.
        /// </summary>
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            emitting = false;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear && Live.TryGetValue(this, out var list)) list.Clear();
        }

        /// <summary>
        /// Only the lifetime in emitParams is used; position, velocity, size, rotation and colour
        /// are dropped, while Unity gives each emitted particle those values.
        /// </summary>
        public void Emit(EmitParams emitParams, int count)
        {
            var list = Track();
            float lifetime = emitParams.lifetimeSet ? emitParams.startLifetime : startLifetime;
            for (int i = 0; i < count && list.Count < maxParticles; i++) list.Add(lifetime);
        }

        private List<float> Track()
        {
            RenderingFrame.Hook();
            if (!Live.TryGetValue(this, out var list)) Live[this] = list = new List<float>();
            return list;
        }

        internal static void Advance(float deltaTime)
        {
            foreach (var pair in new List<KeyValuePair<ParticleSystem, List<float>>>(Live))
            {
                var system = pair.Key;
                if (system == null) { Live.Remove(system); continue; }
                if (!system.gameObject.activeInHierarchy) continue;
                var list = pair.Value;
                for (int i = list.Count - 1; i >= 0; i--)
                    if ((list[i] -= deltaTime) <= 0f) list.RemoveAt(i);
                if (!system.playing) continue;
                system.playedTime += deltaTime;
                if (!system.loop && system.playedTime >= system.duration) system.emitting = false;
                if (system.emitting || list.Count > 0) continue;
                system.playing = false;
                Live.Remove(system);
                if (system.stopAction == ParticleSystemStopAction.Destroy) Destroy(system.gameObject);
            }
        }

        internal static void ClearStatics() => Live.Clear();

        /// <summary>
        /// Holds a constant only, while Unity's MinMaxCurve also has curve and random-between-two
        /// modes.
        /// </summary>
        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) => this.constant = constant;
            public static implicit operator MinMaxCurve(float constant) => new(constant);
        }

        public struct MinMaxGradient
        {
            public Color color;
            public Gradient gradient;
            public static implicit operator MinMaxGradient(Color color) => new() { color = color };
            public static implicit operator MinMaxGradient(Gradient gradient) => new() { gradient = gradient };
        }

        public struct EmitParams
        {
            private float lifetime;
            internal bool lifetimeSet;
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float rotation { get; set; }
            public float startSize { get; set; }
            public Vector3 startSize3D { get; set; }
            public Color32 startColor { get; set; }
            public float startLifetime { get => lifetime; set { lifetime = value; lifetimeSet = true; } }
        }

        public readonly struct MainModule
        {
            private readonly ParticleSystem s;
            internal MainModule(ParticleSystem system) => s = system;
            public float duration { get => s.duration; set => s.duration = value; }
            public bool loop { get => s.loop; set => s.loop = value; }
            public bool playOnAwake { get => s.playOnAwake; set => s.playOnAwake = value; }
            public MinMaxCurve startLifetime { get => s.startLifetime; set => s.startLifetime = value.constant; }
            public bool startSize3D { get => s.startSize3D; set => s.startSize3D = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => s.simulationSpace; set => s.simulationSpace = value; }
            public ParticleSystemScalingMode scalingMode { get => s.scalingMode; set => s.scalingMode = value; }
            public int maxParticles { get => s.maxParticles; set => s.maxParticles = value; }
            public ParticleSystemStopAction stopAction { get => s.stopAction; set => s.stopAction = value; }
        }

        public readonly struct EmissionModule
        {
            private readonly ParticleSystem s;
            internal EmissionModule(ParticleSystem system) => s = system;
            public bool enabled { get => s.emissionEnabled; set => s.emissionEnabled = value; }
        }

        public readonly struct ShapeModule
        {
            private readonly ParticleSystem s;
            internal ShapeModule(ParticleSystem system) => s = system;
            public bool enabled { get => s.shapeEnabled; set => s.shapeEnabled = value; }
        }

        public readonly struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem s;
            internal ColorOverLifetimeModule(ParticleSystem system) => s = system;
            public bool enabled { get => s.colorEnabled; set => s.colorEnabled = value; }
            public MinMaxGradient color { get => s.colorOverLifetimeColor; set => s.colorOverLifetimeColor = value; }
        }
    }
}
