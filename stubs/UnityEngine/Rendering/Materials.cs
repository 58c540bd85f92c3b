// Stand-in for UnityEngine.Shader, Material and MaterialPropertyBlock: property values kept by id; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly string[] BuiltIn = { "Sprites/Default" };
        private static readonly Dictionary<string, Shader> Found = new();
        private static readonly Dictionary<string, int> Ids = new();

        private Shader() { }

        /// <summary>
        /// Fixed at true, whereas Unity reports whether the shader can run on the current graphics
        /// hardware.
        /// </summary>
        public bool isSupported => true;

        public static Shader Find(string name)
        {
            // Only Sprites/Default is known, so any other name gives null, while Unity finds any
            // shader available at runtime.
            if (System.Array.IndexOf(BuiltIn, name) < 0) return null;
            if (!Found.TryGetValue(name, out var shader) || shader == null)
                Found[name] = shader = new Shader { name = name };
            return shader;
        }

        public static int PropertyToID(string name)
        {
            if (!Ids.TryGetValue(name, out var id)) Ids[name] = id = Ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        private static readonly int MainTex = Shader.PropertyToID("_MainTex");
        private readonly Dictionary<int, object> values;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader.name;
            values = new Dictionary<int, object>();
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            values = new Dictionary<int, object>(source.values);
        }

        public Shader shader { get; set; }
        public Texture mainTexture { get => Get<Texture>(MainTex); set => values[MainTex] = value; }

        private T Get<T>(int id) => values.TryGetValue(id, out var value) ? (T)value : default;

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => values[nameID] = value;
        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => values[nameID] = value;
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, object> values = new();

        public void Clear() => values.Clear();
        public void SetFloat(int nameID, float value) => values[nameID] = value;
        public void SetVector(int nameID, Vector4 value) => values[nameID] = value;
    }
}
