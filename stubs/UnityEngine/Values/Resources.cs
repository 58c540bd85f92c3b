// Stand-in for UnityEngine.Resources: loads the assets that have a registered loader (.uss style sheets) from any
// Resources folder copied beside the program (src/**/Resources/**); other asset kinds load as null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Resources
    {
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
                    if (!Loaders.TryGetValue(Path.GetExtension(file), out var loader)) continue;
                    asset = loader(file);
                    asset.name = Path.GetFileNameWithoutExtension(file);
                    Loaded[file] = asset;
                }
                if (type.IsInstanceOfType(asset)) return asset;
            }
            return null;
        }
    }
}
