// Stand-in for UnityEngine.Matrix4x4: 4x4 transform matrices (TRS and its inverse, point/vector transforms).
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public struct Matrix4x4
    {
        // Row-major here; Unity's indexer [row, column] reads the same.
        [InlineArray(16)]
        private struct Elements { private float e; }

        private Elements m;

        public float this[int row, int column]
        {
            get => m[row * 4 + column];
            set => m[row * 4 + column] = value;
        }

        public static Matrix4x4 zero => default;

        public static Matrix4x4 identity
        {
            get
            {
                var r = new Matrix4x4();
                r.m[0] = r.m[5] = r.m[10] = r.m[15] = 1f;
                return r;
            }
        }

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            var r = identity;
            for (int c = 0; c < 3; c++)
            {
                var axis = q * new Vector3(c == 0 ? 1f : 0f, c == 1 ? 1f : 0f, c == 2 ? 1f : 0f) * s[c];
                r.m[c] = axis.x; r.m[4 + c] = axis.y; r.m[8 + c] = axis.z;
            }
            r.m[3] = pos.x; r.m[7] = pos.y; r.m[11] = pos.z;
            return r;
        }

        // The inverse of TRS(pos, q, s): S⁻¹·R⁻¹·T⁻¹. A zero scale gives zero, as Unity's inverse of a singular matrix does.
        internal static Matrix4x4 InverseTRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            if (s.x == 0f || s.y == 0f || s.z == 0f) return zero;
            var r = identity;
            for (int c = 0; c < 3; c++)
            {
                var axis = q * new Vector3(c == 0 ? 1f : 0f, c == 1 ? 1f : 0f, c == 2 ? 1f : 0f) / s[c];
                r.m[c * 4] = axis.x; r.m[c * 4 + 1] = axis.y; r.m[c * 4 + 2] = axis.z;
            }
            var t = r.MultiplyVector(-pos);
            r.m[3] = t.x; r.m[7] = t.y; r.m[11] = t.z;
            return r;
        }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            var r = new Matrix4x4();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                {
                    float sum = 0f;
                    for (int k = 0; k < 4; k++) sum += a[i, k] * b[k, j];
                    r.m[i * 4 + j] = sum;
                }
            return r;
        }

        public Vector3 MultiplyPoint3x4(Vector3 p) => MultiplyVector(p) + new Vector3(this[0, 3], this[1, 3], this[2, 3]);

        public Vector3 MultiplyVector(Vector3 v) => new Vector3(
            this[0, 0] * v.x + this[0, 1] * v.y + this[0, 2] * v.z,
            this[1, 0] * v.x + this[1, 1] * v.y + this[1, 2] * v.z,
            this[2, 0] * v.x + this[2, 1] * v.y + this[2, 2] * v.z);
    }
}
