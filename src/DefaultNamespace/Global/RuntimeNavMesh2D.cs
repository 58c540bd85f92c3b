using NavMeshPlus.Components;
using UnityEngine;

namespace DefaultNamespace.Global
{
    /// <summary>
    /// Builds the scene's 2D navmesh when it wakes and updates it in the background when obstacles
    /// change (a crate lands or opens, a fence breaks). Requests made in one frame share a single
    /// update, and one made during an update runs after it.
    /// </summary>
    [RequireComponent(typeof(NavMeshSurface))]
    public sealed class RuntimeNavMesh2D : MonoBehaviour
    {
        private NavMeshSurface surface;
        private AsyncOperation update;
        private bool rebuildRequested;

        public NavMeshSurface Surface => surface ? surface : surface = GetComponent<NavMeshSurface>();

        /// <summary>
        /// True from a request until its update has finished, while paths may still follow the old
        /// mesh.
        /// </summary>
        public bool IsUpdating => rebuildRequested || update != null && !update.isDone;

        private void Awake() => Surface.BuildNavMesh();

        public void RequestRebuild() => rebuildRequested = true;

        private void LateUpdate()
        {
            if (!rebuildRequested || update != null && !update.isDone) return;
            rebuildRequested = false;
            update = Surface.UpdateNavMesh(Surface.navMeshData);
        }
    }
}
