// Stand-in for UnityEngine.SceneManagement (Scene, SceneManager) and UnityEngine.AsyncOperation.
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public event Action<AsyncOperation> completed;
        internal void Complete() { isDone = true; completed?.Invoke(this); }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal readonly int handle;
        internal Scene(int handle) => this.handle = handle;

        public string name => Engine.scenes.TryGetValue(handle, out var n) ? n : null;
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene(Engine.activeHandle);

        // Loads in single mode at the end of the frame it was asked in.
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var name = Engine.SceneName(sceneName);
            if (!Engine.builders.ContainsKey(name))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            // A second load asked in the same frame replaces the pending one here, while Unity
            // runs both in turn.
            Engine.pendingLoad = (name, new AsyncOperation());
            return Engine.pendingLoad.Value.operation;
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene) => Engine.SetScene(go, scene.handle);
    }
}
