// Stand-in for UnityEngine.SceneManagement (Scene, SceneManager) and UnityEngine.AsyncOperation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress => isDone ? 1f : 0f;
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
        public string path => handle > 0 && isLoaded ? $"Assets/Scenes/{name}.unity" : "";
        public bool isLoaded => Engine.scenes.ContainsKey(handle);
        public bool IsValid() => isLoaded;

        public GameObject[] GetRootGameObjects()
        {
            var roots = new List<GameObject>();
            foreach (var go in Engine.objects)
                if (!go.destroyed && go.sceneHandle == handle && go.transform.parent is null) roots.Add(go);
            return roots.ToArray();
        }

        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public override bool Equals(object other) => other is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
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
            Engine.pendingLoad = (name, new AsyncOperation());
            return Engine.pendingLoad.Value.operation;
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene) => Engine.SetScene(go, scene.handle);
    }
}
