// Stand-in for the NavMeshPlus package components: a surface and a modifier that hold their settings (the mesh is everywhere).
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

namespace NavMeshPlus.Components
{
    public class NavMeshSurface : MonoBehaviour
    {
        public int agentTypeID { get; set; }
        public NavMeshData navMeshData { get; set; }

        public void BuildNavMesh() => navMeshData = new NavMeshData();

        // As in Unity the update finishes later (next frame), so `completed` handlers added after the call still run.
        public AsyncOperation UpdateNavMesh(NavMeshData data)
        {
            navMeshData = data;
            var operation = new AsyncOperation();
            StartCoroutine(Finish(operation));
            return operation;
        }

        static IEnumerator Finish(AsyncOperation operation)
        {
            yield return null;
            operation.Complete();
        }
    }

    public class NavMeshModifier : MonoBehaviour
    {
        public bool overrideArea { get; set; }
        public int area { get; set; }
    }
}
