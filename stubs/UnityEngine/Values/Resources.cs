// Stand-in for UnityEngine.Resources and TextAsset: loads text files found under any Resources folder
// copied beside the program (src/**/Resources/**); other asset kinds load as null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] data;

        public TextAsset(string text) : this(System.Text.Encoding.UTF8.GetBytes(text)) { }
        internal TextAsset(byte[] data) => this.data = data;

        public string text => System.Text.Encoding.UTF8.GetString(data);
        public byte[] bytes => (byte[])data.Clone();
        public override string ToString() => text;
    }

    public static class Resources
    {
        private static readonly HashSet<string> TextExtensions =
            new(StringComparer.OrdinalIgnoreCase) { ".txt", ".json", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml", ".fnt", ".md" };

        // Other parts may register a loader for a file extension (e.g. ".uss") in their type's static constructor.
        internal static readonly Dictionary<string, Func<string, Object>> Loaders = new(StringComparer.OrdinalIgnoreCase);

        private static Dictionary<string, List<string>> files;
        private static readonly Dictionary<string, Object> Loaded = new();

        static Resources() => Engine.Resetting += Loaded.Clear;

        public static T Load<T>(string path) where T : Object
        {
            RuntimeHelpers.RunClassConstructor(typeof(T).TypeHandle);
            return Find(path, typeof(T)) as T;
        }

        public static Object Load(string path) => Find(path, typeof(Object));

        private static Object Find(string path, Type type)
        {
            if (files == null)
            {
                files = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
                var root = AppContext.BaseDirectory;
                foreach (var file in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories))
                {
                    var relative = Path.GetRelativePath(root, file).Replace('\\', '/');
                    int at = ("/" + relative).LastIndexOf("/Resources/", StringComparison.Ordinal);
                    if (at < 0) continue;
                    var key = relative.Substring(at + "Resources/".Length);
                    key = key.Substring(0, key.Length - Path.GetExtension(key).Length);
                    if (!files.TryGetValue(key, out var list)) files[key] = list = new List<string>();
                    list.Add(file);
                }
            }
            if (!files.TryGetValue(path, out var candidates)) return null;
            foreach (var file in candidates)
            {
                if (!Loaded.TryGetValue(file, out var asset))
                {
                    var extension = Path.GetExtension(file);
                    if (TextExtensions.Contains(extension)) asset = new TextAsset(File.ReadAllBytes(file));
                    else if (Loaders.TryGetValue(extension, out var loader)) asset = loader(file);
                    else continue;
                    asset.name = Path.GetFileNameWithoutExtension(file);
                    Loaded[file] = asset;
                }
                if (type.IsInstanceOfType(asset)) return asset;
            }
            return null;
        }
    }
}
