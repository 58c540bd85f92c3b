// Stand-in for Unity's instantiation: deep copy of a GameObject hierarchy and its components' fields,
// references inside the copied hierarchy remapped to the copy, other Object references kept.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal sealed class Cloner
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> deepCache = new Dictionary<Type, bool>();
        readonly Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);

        internal static Object Clone(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
        {
            var cloner = new Cloner();
            var root = original as GameObject ?? (original as Component)?.gameObject;
            if (root is null)
            {
                var asset = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
                cloner.CopyFields(original, asset);
                asset.NewIdentity(original.name + "(Clone)");
                return asset;
            }
            int scene = parent is not null ? parent.gameObject.sceneHandle : Engine.TargetScene;
            var originals = root.Subtree();
            foreach (var go in originals)
            {
                var copy = new GameObject(go == root ? go.name + "(Clone)" : go.name, scene, false) { layer = go.layer, tag = go.tag };
                copy.ActiveFlag = go.activeSelf;
                cloner.map[go] = copy;
                foreach (var c in go.components)
                {
                    var cc = c is Transform ? new Transform() : (Component)RuntimeHelpers.GetUninitializedObject(c.GetType());
                    cc.NewIdentity("");
                    copy.Attach(cc);
                    cloner.map[c] = cc;
                }
            }
            foreach (var go in originals)
                foreach (var c in go.components)
                {
                    var cc = (Component)cloner.map[c];
                    if (c is Transform t)
                    {
                        var ct = (Transform)cc;
                        ct.localPosition = t.localPosition;
                        ct.localRotation = t.localRotation;
                        ct.localScale = t.localScale;
                        if (go != root) ct.Link((Transform)cloner.map[t.parent]);
                    }
                    else
                    {
                        if (c is Behaviour b) ((Behaviour)cc).on = b.on;
                        cloner.CopyFields(c, cc);
                    }
                }
            var rootCopy = (GameObject)cloner.map[root];
            var rt = rootCopy.transform;
            rt.Link(parent);
            if (placed) { rt.position = position; rt.rotation = rotation; }
            else if (parent is null) { rt.localPosition = root.transform.position; rt.localRotation = root.transform.rotation; }
            Engine.Refresh(rootCopy);
            return cloner.map[original] as Object;
        }

        static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var cached)) return cached;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
                list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
            return fieldCache[type] = list.ToArray();
        }

        static bool Deep(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string)) return false;
            if (!type.IsValueType) return true;
            if (deepCache.TryGetValue(type, out var deep)) return deep;
            deepCache[type] = false;
            foreach (var f in Fields(type)) if (Deep(f.FieldType)) return deepCache[type] = true;
            return false;
        }

        void CopyFields(object from, object to)
        {
            // Every instance field is copied here, private and non-serialized ones included, while
            // Unity's Instantiate copies only serialized fields and leaves the rest at the values
            // the constructor gives.
            foreach (var f in Fields(from.GetType())) f.SetValue(to, Copy(f.GetValue(from)));
        }

        object Copy(object value)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            var type = value.GetType();
            if (!Deep(type) || value is Type || value is MemberInfo) return value;
            if (value is Coroutine) return null;
            if (value is Delegate d) return CopyDelegate(d);
            if (type.IsValueType)
            {
                var box = RuntimeHelpers.GetUninitializedObject(type);
                CopyFields(value, box);
                return box;
            }
            if (map.TryGetValue(value, out var done)) return done;
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                map[value] = copy;
                if (array.Rank == 1 && Deep(type.GetElementType()))
                    for (int i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i)), i);
                return copy;
            }
            if (value is IDictionary dictionary)
            {
                var copy = (IDictionary)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (DictionaryEntry e in dictionary) copy[Copy(e.Key)] = Copy(e.Value);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(HashSet<>))
            {
                var copy = Activator.CreateInstance(type);
                map[value] = copy;
                var add = type.GetMethod("Add");
                foreach (var e in (IEnumerable)value) add.Invoke(copy, new[] { Copy(e) });
                return copy;
            }
            var plain = RuntimeHelpers.GetUninitializedObject(type);
            map[value] = plain;
            CopyFields(value, plain);
            return plain;
        }

        // Listeners of UnityEvents (UnityAction delegates) are kept, retargeted to the copy; C# events and other delegates are not copied.
        object CopyDelegate(Delegate d)
        {
            // Runtime listeners of a UnityEvent are kept here, retargeted to the copy, while Unity
            // copies only its persistent, serialized listeners.
            if (d.GetType().Namespace != "UnityEngine.Events") return null;
            var parts = d.GetInvocationList();
            for (int i = 0; i < parts.Length; i++)
                if (parts[i].Target is Object o && map.TryGetValue(o, out var mapped))
                    parts[i] = Delegate.CreateDelegate(d.GetType(), mapped, parts[i].Method);
            return Delegate.Combine(parts);
        }
    }
}
