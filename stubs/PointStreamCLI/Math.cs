// Stand-in for the native point-cloud engine (CLI): its math and geometry value types, written from their callers.
using System;

namespace CLI
{
    /// <summary>A 3D vector of doubles (metres in the engine's frames).</summary>
    public struct Vector3
    {
        public double X;
        public double Y;
        public double Z;

        public static readonly Vector3 Zero = new Vector3(0, 0, 0);
        public static readonly Vector3 One = new Vector3(1, 1, 1);
        public static readonly Vector3 UnitX = new Vector3(1, 0, 0);
        public static readonly Vector3 UnitY = new Vector3(0, 1, 0);
        public static readonly Vector3 UnitZ = new Vector3(0, 0, 1);

        public Vector3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double Length() => System.Math.Sqrt(X * X + Y * Y + Z * Z);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3 operator *(double s, Vector3 v) => new Vector3(s * v.X, s * v.Y, s * v.Z);
        public static Vector3 operator *(Vector3 v, double s) => s * v;

        /// <summary>Rotates v by angleRad about the axis through the origin (Rodrigues' formula).</summary>
        public static Vector3 RotateAxisAngle(Vector3 v, Vector3 axis, double angleRad)
        {
            double len = axis.Length();
            if (len == 0)
                return v;
            Vector3 k = (1.0 / len) * axis;
            double cos = System.Math.Cos(angleRad), sin = System.Math.Sin(angleRad);
            double dot = k.X * v.X + k.Y * v.Y + k.Z * v.Z;
            Vector3 cross = new Vector3(k.Y * v.Z - k.Z * v.Y, k.Z * v.X - k.X * v.Z, k.X * v.Y - k.Y * v.X);
            return cos * v + sin * cross + (dot * (1 - cos)) * k;
        }
    }

    /// <summary>An axis-aligned box given by its minimum and maximum corners.</summary>
    public struct BoundingBox
    {
        public Vector3 mMin;
        public Vector3 mMax;

        public BoundingBox(Vector3 min, Vector3 max)
        {
            mMin = min;
            mMax = max;
        }

        public Vector3 center() => 0.5 * (mMin + mMax);

        public Vector3 sizes() => mMax - mMin;

        /// <summary>True if p lies in the box, borders included.</summary>
        public bool inside(Vector3 p) =>
            p.X >= mMin.X && p.X <= mMax.X &&
            p.Y >= mMin.Y && p.Y <= mMax.Y &&
            p.Z >= mMin.Z && p.Z <= mMax.Z;
    }

    /// <summary>A plane through mOrigin with normal mNormal.</summary>
    public struct Plane
    {
        public Vector3 mNormal;
        public Vector3 mOrigin;
    }

    /// <summary>A 4x4 matrix of doubles; mRC is the element in row R, column C (translation in column 3).</summary>
    public struct Matrix44
    {
        public double m00, m01, m02, m03;
        public double m10, m11, m12, m13;
        public double m20, m21, m22, m23;
        public double m30, m31, m32, m33;

        public Matrix44(double m00, double m01, double m02, double m03,
                        double m10, double m11, double m12, double m13,
                        double m20, double m21, double m22, double m23,
                        double m30, double m31, double m32, double m33)
        {
            this.m00 = m00; this.m01 = m01; this.m02 = m02; this.m03 = m03;
            this.m10 = m10; this.m11 = m11; this.m12 = m12; this.m13 = m13;
            this.m20 = m20; this.m21 = m21; this.m22 = m22; this.m23 = m23;
            this.m30 = m30; this.m31 = m31; this.m32 = m32; this.m33 = m33;
        }

        public static Matrix44 Identity => new Matrix44(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);
    }

    /// <summary>A rotation as a unit quaternion (X, Y, Z imaginary, W real).</summary>
    public struct Quaternion
    {
        public double X;
        public double Y;
        public double Z;
        public double W;
    }

    /// <summary>A point of a point cloud.</summary>
    public struct Point
    {
    }

    /// <summary>A triangle mesh: xyz coordinates interleaved, three vertex indices per triangle.</summary>
    public class TriangleMesh
    {
        private readonly float[] _xyz;
        private readonly int[] _indices;

        public TriangleMesh(float[] xyzInterleaved, int[] triangleIndices)
        {
            _xyz = xyzInterleaved;
            _indices = triangleIndices;
        }

        public int numVertices() => _xyz.Length / 3;

        public int numTriangles() => _indices.Length / 3;
    }
}
