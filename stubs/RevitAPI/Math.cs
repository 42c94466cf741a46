// Stands in for the Revit API (RevitAPI.dll): points, transforms, boxes, planes and 3D view orientations, computed for real.
using System;
using System.Globalization;

namespace Autodesk.Revit.DB
{
    /// <summary>A point or vector in feet (Revit's internal unit).</summary>
    public class XYZ
    {
        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static XYZ Zero => new XYZ(0, 0, 0);
        public static XYZ BasisX => new XYZ(1, 0, 0);
        public static XYZ BasisY => new XYZ(0, 1, 0);
        public static XYZ BasisZ => new XYZ(0, 0, 1);

        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator -(XYZ a) => a.Negate();
        public static XYZ operator *(double s, XYZ a) => new XYZ(s * a.X, s * a.Y, s * a.Z);
        public static XYZ operator *(XYZ a, double s) => s * a;

        public double GetLength() => Math.Sqrt(DotProduct(this));

        public XYZ Normalize() => (1.0 / GetLength()) * this;

        public double DotProduct(XYZ other) => X * other.X + Y * other.Y + Z * other.Z;

        public XYZ CrossProduct(XYZ other) =>
            new XYZ(Y * other.Z - Z * other.Y, Z * other.X - X * other.Z, X * other.Y - Y * other.X);

        public XYZ Negate() => new XYZ(-X, -Y, -Z);

        /// <summary>
        /// Each coordinate is formatted with the invariant culture and default double formatting.
        /// Revit's XYZ.ToString prints a fixed number of decimals, as in (1.000000000, 0.000000000,
        /// 0.000000000), so text built from points reads differently here.
        /// </summary>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", X, Y, Z);
    }

    /// <summary>An affine transform: a point p maps to Origin + p.X*BasisX + p.Y*BasisY + p.Z*BasisZ.</summary>
    public class Transform
    {
        private Transform()
        {
            Origin = XYZ.Zero;
            BasisX = XYZ.BasisX;
            BasisY = XYZ.BasisY;
            BasisZ = XYZ.BasisZ;
        }

        public Transform(Transform source)
        {
            Origin = source.Origin;
            BasisX = source.BasisX;
            BasisY = source.BasisY;
            BasisZ = source.BasisZ;
        }

        /// <summary>A new identity transform on every access (callers change the one they get).</summary>
        public static Transform Identity => new Transform();

        public XYZ Origin { get; set; }
        public XYZ BasisX { get; set; }
        public XYZ BasisY { get; set; }
        public XYZ BasisZ { get; set; }

        public double Scale => BasisX.GetLength();

        public Transform Inverse
        {
            get
            {
                // rows of the inverse 3x3 matrix are the cross products of the columns, divided by the determinant
                XYZ r0 = BasisY.CrossProduct(BasisZ);
                XYZ r1 = BasisZ.CrossProduct(BasisX);
                XYZ r2 = BasisX.CrossProduct(BasisY);
                double det = BasisX.DotProduct(r0);
                r0 = (1.0 / det) * r0;
                r1 = (1.0 / det) * r1;
                r2 = (1.0 / det) * r2;
                return new Transform
                {
                    BasisX = new XYZ(r0.X, r1.X, r2.X),
                    BasisY = new XYZ(r0.Y, r1.Y, r2.Y),
                    BasisZ = new XYZ(r0.Z, r1.Z, r2.Z),
                    Origin = new XYZ(-r0.DotProduct(Origin), -r1.DotProduct(Origin), -r2.DotProduct(Origin)),
                };
            }
        }

        public XYZ OfPoint(XYZ point) => Origin + OfVector(point);

        public XYZ OfVector(XYZ vector) => vector.X * BasisX + vector.Y * BasisY + vector.Z * BasisZ;

        /// <summary>This transform applied after <paramref name="right"/>.</summary>
        public Transform Multiply(Transform right) => new Transform
        {
            BasisX = OfVector(right.BasisX),
            BasisY = OfVector(right.BasisY),
            BasisZ = OfVector(right.BasisZ),
            Origin = OfPoint(right.Origin),
        };

        public static Transform operator *(Transform left, Transform right) => left.Multiply(right);

        public static Transform CreateTranslation(XYZ vector) => new Transform { Origin = vector };

        /// <summary>Rotation by <paramref name="angle"/> radians about <paramref name="axis"/> through <paramref name="origin"/>.</summary>
        public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ origin)
        {
            XYZ k = axis.Normalize();
            double cos = Math.Cos(angle), sin = Math.Sin(angle);
            XYZ Rotate(XYZ v) => cos * v + sin * k.CrossProduct(v) + (k.DotProduct(v) * (1 - cos)) * k;
            var rotation = new Transform { BasisX = Rotate(XYZ.BasisX), BasisY = Rotate(XYZ.BasisY), BasisZ = Rotate(XYZ.BasisZ) };
            rotation.Origin = origin - rotation.OfVector(origin);
            return rotation;
        }
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; } = XYZ.Zero;
        public XYZ Max { get; set; } = XYZ.Zero;
    }

    public class Outline
    {
        public Outline(XYZ minimumPoint, XYZ maximumPoint)
        {
            MinimumPoint = minimumPoint;
            MaximumPoint = maximumPoint;
        }

        public XYZ MinimumPoint { get; set; }
        public XYZ MaximumPoint { get; set; }
    }

    public class Plane
    {
        private const double Tolerance = 1e-9;

        private Plane(XYZ origin, XYZ xVec, XYZ yVec)
        {
            Origin = origin;
            Normal = xVec.CrossProduct(yVec);
        }

        public XYZ Origin { get; }
        public XYZ Normal { get; }

        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin)
        {
            XYZ n = normal.Normalize();
            XYZ helper = Math.Abs(n.X) < 0.9 ? XYZ.BasisX : XYZ.BasisY;
            XYZ xVec = (helper - helper.DotProduct(n) * n).Normalize();
            return new Plane(origin, xVec, n.CrossProduct(xVec));
        }

        /// <summary>As Revit: the two axes must be unit length and perpendicular.</summary>
        public static Plane CreateByOriginAndBasis(XYZ origin, XYZ basisX, XYZ basisY)
        {
            if (Math.Abs(basisX.GetLength() - 1) > Tolerance || Math.Abs(basisY.GetLength() - 1) > Tolerance
                || Math.Abs(basisX.DotProduct(basisY)) > Tolerance)
                throw new ArgumentException("basisX and basisY must be unit length and perpendicular.");
            return new Plane(origin, basisX, basisY);
        }

        /// <summary>Signed distance of a point from the plane, positive on the side the normal points to.</summary>
        internal double SignedDistance(XYZ point) => (point - Origin).DotProduct(Normal);
    }

    public class ViewOrientation3D
    {
        public ViewOrientation3D(XYZ eyePosition, XYZ upDirection, XYZ forwardDirection)
        {
            EyePosition = eyePosition;
            UpDirection = upDirection;
            ForwardDirection = forwardDirection;
        }

        public XYZ EyePosition { get; }
        public XYZ UpDirection { get; }
        public XYZ ForwardDirection { get; }
    }
}
