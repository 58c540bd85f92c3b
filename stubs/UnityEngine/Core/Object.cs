// Stand-in for UnityEngine.Object: names, instance ids, Unity's null semantics, Instantiate, Destroy (also immediate), Find*.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        internal int id = ++lastId;
        internal bool destroyed;
        string objName = "";

        public string name
        {
            get => this is Component c ? c.gameObject.objName : objName;
            set { if (this is Component c) c.gameObject.objName = value; else objName = value; }
        }

        internal void NewIdentity(string newName) { id = ++lastId; destroyed = false; objName = newName; }

        public int GetInstanceID() => id;
        public override string ToString() => destroyed ? "null" : $"{name} ({GetType().FullName})";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => id;

        static bool Alive(Object o) => o is not null && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, default, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, true, position, rotation);

        public static void Destroy(Object obj, float t = 0f) { if (obj) Engine.ScheduleDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) { if (obj) Engine.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // The whole hierarchy of a child object is moved here, while Unity only warns and does
            // nothing for an object that is not a root.
            if (go) Engine.SetScene(go.transform.root.gameObject, Engine.DontDestroyHandle);
        }

        public static T[] FindObjectsByType<T>() where T : Object => Find<T>(false, false).ToArray();
        /// <summary>
        /// The sort mode is ignored and results always come in creation order, while Unity sorts by
        /// instance ID only when asked for that mode.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => Find<T>(false, false).ToArray();
        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive = FindObjectsInactive.Exclude) where T : Object
            => First(Find<T>(findObjectsInactive == FindObjectsInactive.Include, true));
        public static T FindAnyObjectByType<T>(FindObjectsInactive findObjectsInactive = FindObjectsInactive.Exclude) where T : Object
            => First(Find<T>(findObjectsInactive == FindObjectsInactive.Include, true));

        static T First<T>(List<T> list) => list.Count > 0 ? list[0] : default;

        // Scene objects only (prefab assets are outside every scene), in creation order (= instance id order).
        internal static List<T> Find<T>(bool inactive, bool first)
        {
            var found = new List<T>();
            foreach (var go in Engine.objects)
            {
                if (go.destroyed || go.sceneHandle == 0 || !inactive && !go.activeInHierarchy) continue;
                if (go is T g) found.Add(g);
                foreach (var c in go.components)
                    if (c is T t && !c.destroyed) { found.Add(t); if (first) return found; }
                if (first && found.Count > 0) return found;
            }
            return found;
        }
    }
}
