// Stand-in for the native point-cloud engine (CLI): panorama images and their loader.
using System;
using System.Windows.Media;

namespace CLI
{
    /// <summary>Loads a panorama from its description file (a .json beside its image).</summary>
    public class PanoramaLoader
    {
        public PanoramaLoader(string panoJsonPath)
        {
            throw new NotImplementedException();
        }

        public string Name
        {
            get { throw new NotImplementedException(); }
        }

        public int Width
        {
            get { throw new NotImplementedException(); }
        }

        public int Height
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>A small frozen image of the panorama.</summary>
        public ImageSource previewImage()
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>What a panorama's description file says of it.</summary>
    public class PanoramaImage
    {
        public PanoramaImage(string panoJsonPath, bool headerOnly)
        {
            throw new NotImplementedException();
        }

        public string Name { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public Vector3 Position { get; set; }
        public Quaternion Rotation { get; set; }
    }
}
