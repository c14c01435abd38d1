// Stand-in for Unity's Matrix4x4, as Transform and Shapes' Draw.Matrix use it: position, rotation and scale
// matrices, their products and inverses (the last row is always 0 0 0 1, so it is not stored).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Matrix4x4
    {
        // where the unit x, y and z axes go, and where the origin goes
        Vector3 ax, ay, az, origin;

        public static Matrix4x4 identity => new Matrix4x4 { ax = Vector3.right, ay = Vector3.up, az = Vector3.forward };

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) =>
            new Matrix4x4 { ax = q * new Vector3(s.x, 0, 0), ay = q * new Vector3(0, s.y, 0), az = q * new Vector3(0, 0, s.z), origin = pos };

        public Vector3 MultiplyVector(Vector3 v) => ax * v.x + ay * v.y + az * v.z;
        public Vector3 MultiplyPoint3x4(Vector3 p) => MultiplyVector(p) + origin;

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => new Matrix4x4
            { ax = a.MultiplyVector(b.ax), ay = a.MultiplyVector(b.ay), az = a.MultiplyVector(b.az), origin = a.MultiplyPoint3x4(b.origin) };

        /// <summary>The matrix that undoes this one; all zero when there is none (a scale of 0 on some axis).</summary>
        public Matrix4x4 inverse
        {
            get
            {
                // the rows of the inverse of the axes' matrix are the cross products of the other two axes, over the volume
                Vector3 rx = Vector3.Cross(ay, az), ry = Vector3.Cross(az, ax), rz = Vector3.Cross(ax, ay);
                float volume = Vector3.Dot(ax, rx);
                if (volume == 0) return default;
                rx /= volume; ry /= volume; rz /= volume;
                var inv = new Matrix4x4 { ax = new Vector3(rx.x, ry.x, rz.x), ay = new Vector3(rx.y, ry.y, rz.y), az = new Vector3(rx.z, ry.z, rz.z) };
                inv.origin = -inv.MultiplyVector(origin);
                return inv;
            }
        }
    }
}
