// Stand-in for UnityEngine.Animator: parameters only, no clips play.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        private readonly Dictionary<int, bool> bools = new();

        // FNV-1a: stable across runs, like Unity's hashes.
        public static int StringToHash(string name)
        {
            uint hash = 2166136261;
            foreach (char c in name) hash = (hash ^ c) * 16777619;
            return (int)hash;
        }

        public void SetBool(int id, bool value) => bools[id] = value;
    }
}
