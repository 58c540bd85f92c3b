// Stand-in for UnityEngine.GameObject: components (RequireComponent, one renderer each, lookup also by interface), activation, layer, tag, scene, messages.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal int sceneHandle;
        bool active = true;
        Transform tr;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Engine.TargetScene, true) { }

        internal GameObject(string name, int scene, bool withTransform)
        {
            this.name = name;
            sceneHandle = scene;
            Engine.objects.Add(this);
            if (withTransform) AddComponent(typeof(Transform));
        }

        public Transform transform => tr;
        /// <summary>
        /// Any integer is stored as the layer here, while Unity accepts only 0 to 31 and reports an
        /// error for other values.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag here, while Unity reports an error for a tag that is not
        /// defined in its tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public Scene scene => new Scene(sceneHandle);
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (tr.parent is null || tr.parent.gameObject.activeInHierarchy);
        internal bool ActiveFlag { set => active = value; }

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            Engine.Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (req != null && !req.IsAbstract && GetComponent(req) == null && AddComponent(req) == null) return null;
            // As in Unity, an object holds one renderer: a second one is refused with an error.
            if (typeof(Renderer).IsAssignableFrom(type) && GetComponent(typeof(Renderer)) is Component held)
            {
                Debug.LogError($"{type.Name} cannot be added to {name}: it already has the renderer {held.GetType().Name}.");
                return null;
            }
            // Apart from the renderer check, a component type is added again even if it carries
            // DisallowMultipleComponent, which Unity honours by refusing the duplicate.
            var previous = Engine.creatingFor;
            Engine.creatingFor = this;
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            finally { Engine.creatingFor = previous; }
            Attach(c);
            Engine.Sync(c);
            return c;
        }

        internal void Attach(Component c)
        {
            c.go = this;
            if (c is Transform t) tr = t;
            components.Add(c);
            Engine.Register(c);
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
        public T[] GetComponents<T>() => Collect<T>(false, false).ToArray();

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = tr; t is not null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    var c = t.gameObject.GetComponent<T>();
                    if (c != null) return c;
                }
            return default;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var all = Collect<T>(true, includeInactive);
            return all.Count > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Collect<T>(true, includeInactive).ToArray();

        List<T> Collect<T>(bool children, bool includeInactive)
        {
            var list = new List<T>();
            foreach (var go in children ? Subtree() : new List<GameObject> { this })
                if (!children || includeInactive || go.activeInHierarchy)
                    foreach (var c in go.components) if (c is T t) list.Add(t);
            return list;
        }

        internal List<GameObject> Subtree(List<GameObject> list = null)
        {
            list ??= new List<GameObject>();
            list.Add(this);
            foreach (var child in tr.children) child.gameObject.Subtree(list);
            return list;
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (!Send(methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }

        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (var go in Subtree()) received |= go.Send(methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"BroadcastMessage {methodName} has no receiver!");
        }

        // Reaches disabled behaviours too, as Unity does, but not inactive objects.
        bool Send(string methodName, object value)
        {
            if (destroyed || !activeInHierarchy) return false;
            bool received = false;
            foreach (var c in components.ToArray())
            {
                var m = Engine.Method(c.GetType(), methodName, -1);
                if (m == null) continue;
                received = true;
                Engine.Call(c, m, m.GetParameters().Length == 0 ? null : new[] { value });
            }
            return received;
        }
    }
}
