// Stand-in for Unity's Quaternion: unit quaternions for rotations, Euler angles applied z, then x, then y (as Unity documents).
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        Vector3 Axis => new Vector3(x, y, z);
        static Quaternion Of(Vector3 axis, float w) => new Quaternion(axis.x, axis.y, axis.z, w);

        /// <summary>Rotation by b, then by a.</summary>
        public static Quaternion operator *(Quaternion a, Quaternion b) =>
            Of(a.w * b.Axis + b.w * a.Axis + Vector3.Cross(a.Axis, b.Axis), a.w * b.w - Vector3.Dot(a.Axis, b.Axis));

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            // v + w t + u x t with t = 2 (u x v): the sandwich product q v q* for a unit q
            Vector3 t = 2f * Vector3.Cross(q.Axis, v);
            return v + q.w * t + Vector3.Cross(q.Axis, t);
        }

        public static Quaternion Inverse(Quaternion q)
        {
            float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            return n > 0 ? Of(-q.Axis / n, q.w / n) : Of(-q.Axis, q.w);
        }

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            Vector3 n = axis.normalized;
            if (n.sqrMagnitude == 0) return identity;
            double half = angle * Math.PI / 360;
            return Of(n * (float)Math.Sin(half), (float)Math.Cos(half));
        }

        public static Quaternion Euler(float x, float y, float z) => AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
        public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

        /// <summary>The angles that Euler turns back into this rotation, each in [0, 360).</summary>
        public Vector3 eulerAngles
        {
            get
            {
                Quaternion q = normalized;
                Vector3 fwd = q * Vector3.forward, right = q * Vector3.right, up = q * Vector3.up;
                // forward = (sin y cos x, -sin x, cos y cos x); right.y = sin z cos x and up.y = cos z cos x
                double ax = Math.Asin(Math.Max(-1, Math.Min(1, -fwd.y))), ay, az;
                if (Math.Abs(fwd.y) < 0.999999f) { ay = Math.Atan2(fwd.x, fwd.z); az = Math.Atan2(right.y, up.y); }
                else { ay = Math.Atan2(-right.z, right.x); az = 0; } // looking straight up or down: the turn is all y
                return new Vector3(Degrees(ax), Degrees(ay), Degrees(az));
            }
            set => this = Euler(value);
        }

        static float Degrees(double radians)
        {
            float d = (float)(radians * 180 / Math.PI) % 360f;
            if (d < 0) d += 360f;
            return d >= 360f ? 0f : d + 0f;
        }

        public Quaternion normalized
        {
            get
            {
                float n = (float)Math.Sqrt(x * x + y * y + z * z + w * w);
                return n > 0 ? Of(Axis / n, w / n) : identity;
            }
        }

        /// <summary>The rotation a fraction t (0..1) of the way from a to b, along the shorter arc.</summary>
        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            t = Mathf.Clamp01(t);
            a = a.normalized; b = b.normalized;
            float cos = Vector3.Dot(a.Axis, b.Axis) + a.w * b.w;
            if (cos < 0) { b = Of(-b.Axis, -b.w); cos = -cos; }
            double angle = Math.Acos(Math.Min(1f, cos));
            double sin = Math.Sin(angle);
            float wa = sin < 1e-4 ? 1 - t : (float)(Math.Sin((1 - t) * angle) / sin), wb = sin < 1e-4 ? t : (float)(Math.Sin(t * angle) / sin);
            return Of(a.Axis * wa + b.Axis * wb, a.w * wa + b.w * wb).normalized;
        }

        /// <summary>The smallest rotation that turns the direction from into the direction to.</summary>
        public static Quaternion FromToRotation(Vector3 from, Vector3 to)
        {
            from = from.normalized; to = to.normalized;
            if (from.sqrMagnitude == 0 || to.sqrMagnitude == 0) return identity;
            Vector3 axis = Vector3.Cross(from, to);
            float cos = Mathf.Clamp(Vector3.Dot(from, to), -1, 1);
            if (axis.sqrMagnitude < 1e-12f)
            {
                if (cos > 0) return identity;
                axis = Vector3.Cross(from, Math.Abs(from.x) < 0.9f ? Vector3.right : Vector3.up); // opposite: turn half round any perpendicular
            }
            return AngleAxis((float)(Math.Acos(cos) * 180 / Math.PI), axis);
        }

        public override bool Equals(object o) => o is Quaternion q && q.x == x && q.y == y && q.z == z && q.w == w;
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.00000}, {1:0.00000}, {2:0.00000}, {3:0.00000})", x, y, z, w);
    }
}
