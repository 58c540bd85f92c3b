// Stand-in for the NavMeshPlus package components. The surface builds the navmesh grid (see UnityEngine.AI.NavMesh)
// from the loaded scenes: walkable where an active object whose NavMeshModifier overrides its area to 0 lies (by its
// renderer's, else its collider's bounds), except where an active, enabled, solid 2D collider lies whose nearest
// NavMeshModifier up its parents overrides the area to 1 (not walkable), grown by the agent's radius.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace NavMeshPlus.Components
{
    public class NavMeshSurface : MonoBehaviour
    {
        const float AgentRadius = .25f;

        public int agentTypeID { get; set; }
        public NavMeshData navMeshData { get; set; }

        public void BuildNavMesh()
        {
            navMeshData = new NavMeshData();
            Collect(navMeshData);
            NavMesh.current = navMeshData;
        }

        // As in Unity the update finishes later (next frame), so `completed` handlers added after the call still run.
        public AsyncOperation UpdateNavMesh(NavMeshData data)
        {
            var operation = new AsyncOperation();
            StartCoroutine(Finish(data, operation));
            return operation;
        }

        IEnumerator Finish(NavMeshData data, AsyncOperation operation)
        {
            yield return null;
            Collect(data);
            operation.Complete();
        }

        private void OnDestroy()
        {
            if (NavMesh.current == navMeshData) NavMesh.current = null;
        }

        static void Collect(NavMeshData data)
        {
            var areas = new List<Rect>();
            var obstacles = new List<Rect>();
            foreach (var modifier in FindObjectsByType<NavMeshModifier>(FindObjectsSortMode.None))
            {
                if (!modifier.enabled || !modifier.gameObject.activeInHierarchy || !modifier.overrideArea || modifier.area != 0) continue;
                var renderer = modifier.GetComponent<Renderer>();
                var bounds = renderer ? renderer.bounds : modifier.GetComponent<Collider2D>().bounds;
                areas.Add(new Rect(bounds.min, bounds.size));
            }
            foreach (var collider in FindObjectsByType<Collider2D>(FindObjectsSortMode.None))
            {
                var modifier = collider.GetComponentInParent<NavMeshModifier>();
                if (!collider.enabled || !collider.gameObject.activeInHierarchy || collider.isTrigger || !modifier || !modifier.overrideArea || modifier.area != 1) continue;
                var bounds = collider.bounds;
                obstacles.Add(new Rect(bounds.min.x - AgentRadius, bounds.min.y - AgentRadius,
                    bounds.size.x + 2f * AgentRadius, bounds.size.y + 2f * AgentRadius));
            }
            data.Fill(areas, obstacles);
        }
    }

    public class NavMeshModifier : MonoBehaviour
    {
        public bool overrideArea { get; set; }
        public int area { get; set; }
    }
}
