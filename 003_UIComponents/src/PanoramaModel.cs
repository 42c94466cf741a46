/*
 * Holds one panorama image: its ids and locations as strings, its pose as position and rotation,
 * its size in pixels and a State saying whether it can be used.
 */
namespace UIComponents
{
    public class PanoramaModel
    {
        public enum ModelState { Unknown, Available, Error, Unsupported }
        public string Id { get; set; }
        public string PointCloudLocation { get; set; }
        public string Location { get; set; }
        public string SiteId { get; set; }
        public string Name { get; set; }

        public CLI.Vector3 Position { get; set; }
        public CLI.Quaternion Rotation { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public ModelState State { get; set; }
    }
}
