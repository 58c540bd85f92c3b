/*
 * Lets scenes be built in code the way Unity's scene loader would set them up. Set and Get read
 * and write members by name, including private and auto-property fields anywhere up the class
 * chain. Small factories make positioned GameObjects, solid-colour placeholder sprites and UI
 * documents. Asset finds files under a src folder by walking up from the run directory, and Uxml
 * and Actions load files through it. Boot resets the engine, registers the three scene builders,
 * starts the engine with Player's assembly, then loads the named scene.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

// What Unity's scene loader does for the builders: serialized fields set by reflection, placeholder art, assets from src/.
public static class SceneKit
{
    /// <summary>
    /// DeclaredOnly makes each lookup see only one class, so the loops below climb BaseType
    /// themselves to reach private members declared on base classes.
    /// </summary>
    const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    public static T Set<T>(this T target, string member, object value) where T : class
    {
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            // At each level a plain field wins, then the auto-property's hidden backing field,
            // which makes get-only auto-properties settable.
            var f = t.GetField(member, All) ?? t.GetField($"<{member}>k__BackingField", All);
            if (f != null) { f.SetValue(target, value); return target; }
            var p = t.GetProperty(member, All);
            if (p != null && p.CanWrite) { p.SetValue(target, value); return target; }
        }
        // Only reached when no class in the chain has a matching field or writable property.
        throw new MissingMemberException(target.GetType().Name, member);
    }

    public static object Get(this object target, string member)
    {
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(member, All) ?? t.GetField($"<{member}>k__BackingField", All);
            if (f != null) return f.GetValue(target);
            var p = t.GetProperty(member, All);
            // Indexers are skipped because they cannot be read without arguments.
            if (p != null && p.CanRead && p.GetIndexParameters().Length == 0) return p.GetValue(target);
        }
        throw new MissingMemberException(target.GetType().Name, member);
    }

    public static GameObject Obj(string name, Vector3 position, Transform parent = null)
    {
        var go = new GameObject(name);
        // The parent is set first, so the next line's position is in world space whatever the
        // parent's transform.
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.position = position;
        return go;
    }

    public static Sprite Blank(int width = 32, int height = 32, float pixelsPerUnit = 100, Color? color = null)
    {
        var texture = new Texture2D(width, height) { name = "placeholder" };
        var pixels = new Color32[width * height];
        Array.Fill(pixels, (Color32)(color ?? Color.white));
        texture.SetPixels32(pixels);
        texture.Apply();
        // With the centre pivot and defaults, the sprite is 32/100 = 0.32 units square around the
        // object.
        var sprite = Sprite.Create(texture, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f), pixelsPerUnit);
        sprite.name = "placeholder";
        return sprite;
    }

    public static string Asset(string relativeToSrc)
    {
        var file = Path.Combine(AppContext.BaseDirectory, relativeToSrc);
        if (File.Exists(file)) return file;
        // For example, from a bin folder it checks bin/src, then its parent's src, and so on to
        // the root, then repeats from the current directory.
        foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
            for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                if (File.Exists(file = Path.Combine(dir.FullName, "src", relativeToSrc))) return file;
        throw new FileNotFoundException("src/" + relativeToSrc);
    }

    public static VisualTreeAsset Uxml(string relativeToSrc) => VisualTreeAsset.LoadFromFile(Asset(relativeToSrc));

    public static InputActionAsset Actions() => InputActionAsset.FromJson(File.ReadAllText(Asset("Input/PlayerControls.inputactions")));

    public static UIDocument Document(GameObject on, string uxmlRelativeToSrc, int sortingOrder = 0)
    {
        // Each document gets its own PanelSettings, so its sortingOrder never affects another
        // document.
        var panel = ScriptableObject.CreateInstance<PanelSettings>();
        panel.sortingOrder = sortingOrder;
        var doc = on.AddComponent<UIDocument>();
        doc.panelSettings = panel;
        doc.sortingOrder = sortingOrder;
        if (uxmlRelativeToSrc != null) doc.visualTreeAsset = Uxml(uxmlRelativeToSrc);
        return doc;
    }

    public static void RegisterAll()
    {
        Engine.RegisterScene("MainMenu", MenuScenes.BuildMainMenu);
        Engine.RegisterScene("GameScene", GameScene.Build);
        Engine.RegisterScene("Harbor", HarborScene.Build);
    }

    public static void Boot(string scene)
    {
        Engine.Reset();
        RegisterAll();
        Engine.Start(typeof(Player).Assembly);
        Engine.LoadScene(scene);
    }
}
