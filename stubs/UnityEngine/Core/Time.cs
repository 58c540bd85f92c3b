// Stand-in for UnityEngine.Time and UnityEngine.Application.
namespace UnityEngine
{
    public static class Time
    {
        internal static double now, fixedNow, unscaledNow;
        internal static float delta, unscaledDelta;
        internal static bool inFixedStep;

        public static float time => (float)(inFixedStep ? fixedNow : now);
        public static float deltaTime => inFixedStep ? fixedDeltaTime : delta;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static float unscaledTime => (float)unscaledNow;
        public static double unscaledTimeAsDouble => unscaledNow;
        public static float unscaledDeltaTime => unscaledDelta;
        public static int frameCount { get; internal set; }

        internal static void Reset()
        {
            now = fixedNow = unscaledNow = 0;
            delta = unscaledDelta = 0;
            inFixedStep = false;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
            frameCount = 0;
        }
    }

    public static class Application
    {
        /// <summary>
        /// Always true in this stub, while Unity gives false in the editor outside Play mode.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isFocused => true;
        public static bool IsPlaying(Object obj) => (obj as GameObject ?? (obj as Component)?.gameObject)?.sceneHandle != 0;
        public static void Quit() => Engine.QuitRequested = true;
        public static bool CanStreamedLevelBeLoaded(string levelName) => Engine.builders.ContainsKey(Engine.SceneName(levelName));
    }
}
