/*
 * Mutable three-component double vector used for a point cloud's Length and Origin.
 */
namespace UIComponents
{
    public class Vec3
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }
}
