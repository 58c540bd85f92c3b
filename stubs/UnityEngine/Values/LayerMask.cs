// Stand-in for UnityEngine.LayerMask, plus the project's layer names (Unity's TagManager settings).
namespace UnityEngine
{
    internal static class ProjectSettings
    {
        // Unity's built-in layers, then the project's own.
        internal static readonly string[] Layers =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "Obstacle", "", "", "", "", "", "", "", "", "",
            "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", ""
        };
    }

    public struct LayerMask
    {
        private int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static int NameToLayer(string layerName) =>
            string.IsNullOrEmpty(layerName) ? -1 : System.Array.IndexOf(ProjectSettings.Layers, layerName);

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            // A null array throws NullReferenceException here, unlike Unity, which throws
            // ArgumentNullException.
            foreach (var name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
