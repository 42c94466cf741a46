using CLI;
using Autodesk.Revit.DB;

namespace PointStreamRevit;

/// <summary>
/// ToVector3 and ToXYZ are inverses. Vector3 is in meters and XYZ in feet, so (1, 0, 0) m becomes
/// (ScaleMetersToFeet, 0, 0).
/// </summary>
public static class ConvertExtensions
{
    /// <summary>
    /// Converts from internal units to meters.
    /// </summary>
    public static Vector3 ToVector3(this XYZ self)
    {
        return new Vector3(self.X / Globals.ScaleMetersToFeet, self.Y / Globals.ScaleMetersToFeet, self.Z / Globals.ScaleMetersToFeet);
    }

    /// <summary>
    /// Converts from meters to internal units.
    /// </summary>
    public static XYZ ToXYZ(this Vector3 self)
    {
        return new XYZ(self.X * Globals.ScaleMetersToFeet, self.Y * Globals.ScaleMetersToFeet, self.Z * Globals.ScaleMetersToFeet);
    }

    // The transformation keeps the units of the matrix (meters); ToFeet() converts it to internal units.
    public static Transform ToTransform(this Matrix44 self)
    {
        var transform = Transform.Identity;
        transform.Origin = new XYZ(self.m03, self.m13, self.m23);
        transform.BasisX = new XYZ(self.m00, self.m10, self.m20);
        transform.BasisY = new XYZ(self.m01, self.m11, self.m21);
        transform.BasisZ = new XYZ(self.m02, self.m12, self.m22);
        return transform;

    }

    /// <summary>
    /// Converts a transformation from meters to internal units (a copy whose origin is scaled).
    /// </summary>
    public static Transform ToFeet(this Transform self)
    {
        // Returns a copy, so the source transform keeps meters.
        var transform = new Transform(self);
        transform.Origin *= Globals.ScaleMetersToFeet;
        return transform;
    }

    /// <summary>
    /// The transformation as a matrix acting on column vectors (basis vectors and origin in the columns).
    /// </summary>
    public static System.Numerics.Matrix4x4 ToMatrix(this Transform self)
    {
        // The translation lands in M14, M24 and M34, the last column. Values are narrowed from
        // double to float.
        return new System.Numerics.Matrix4x4(
            (float)self.BasisX.X, (float)self.BasisY.X, (float)self.BasisZ.X, (float)self.Origin.X,
            (float)self.BasisX.Y, (float)self.BasisY.Y, (float)self.BasisZ.Y, (float)self.Origin.Y,
            (float)self.BasisX.Z, (float)self.BasisY.Z, (float)self.BasisZ.Z, (float)self.Origin.Z,
            0, 0, 0, 1);
    }

    public static ElementId ToElementId(this long self)
    {
        return new ElementId(self);
    }

    public static long ToLongValue(this ElementId self)
    {
        return self.Value;
    }
}
