// Stand-in for UnityEngine.Component, Behaviour, MonoBehaviour and ScriptableObject.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go = Engine.creatingFor;
        internal Engine.Messages msgs;
        internal long seq;
        internal int order;
        internal bool awoken, started, enabledState;

        internal virtual bool Enabled => true;

        public GameObject gameObject => go;
        public Transform transform => go.transform;
        /// <summary>
        /// Unity reports a tag that is not defined as an error. This stub only compares the
        /// strings, so such a tag just gives false.
        /// </summary>
        public bool CompareTag(string tag) => go.tag == tag;

        public T GetComponent<T>() => go.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
        public T GetComponentInParent<T>(bool includeInactive = false) => go.GetComponentInParent<T>(includeInactive);
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
            => go.SendMessage(methodName, value, options);
    }

    public class Behaviour : Component
    {
        internal bool on = true;
        internal override bool Enabled => on;

        public bool enabled
        {
            get => on;
            set { if (on == value) return; on = value; Engine.Sync(this); }
        }

        // True from OnEnable to OnDisable, as in Unity (false in Awake and while a scene is being built).
        public bool isActiveAndEnabled => enabledState;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!go.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = this };
            co.stack.Push(routine);
            Engine.coroutines.Add(co);
            Engine.Advance(co);
            return co;
        }

        /// <summary>
        /// Only a Coroutine handle stops a routine here. Unity's StopCoroutine also accepts the
        /// IEnumerator or the method name.
        /// </summary>
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            foreach (var message in new[] { "Awake", "OnEnable" }) Engine.Call(so, Engine.Method(type, message, 0), null);
            return so;
        }
    }
}
