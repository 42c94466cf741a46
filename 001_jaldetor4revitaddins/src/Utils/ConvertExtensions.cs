using CLI;
using Autodesk.Revit.DB;

namespace PointStreamRevit;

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

    // All transformations are converted from meters to internal units.
    public static Transform ToTransform(this Transformd self)
    {
        var transform = Transform.Identity;
        transform.Origin = new XYZ(self.X.origin.x * Globals.ScaleMetersToFeet, self.X.origin.y * Globals.ScaleMetersToFeet, self.X.origin.z * Globals.ScaleMetersToFeet);
        transform.BasisX = new XYZ(self.X.axisX.x, self.X.axisX.y, self.X.axisX.z);
        transform.BasisY = new XYZ(self.X.axisY.x, self.X.axisY.y, self.X.axisY.z);
        transform.BasisZ = new XYZ(self.X.axisZ.x, self.X.axisZ.y, self.X.axisZ.z);
        return transform;

    }
}
