// Stand-in for the native point-cloud engine (CLI): panorama images and their loader.
//
// A panorama is a description file <x>.json beside its equirectangular image <x>.png or <x>.jpg (in a point cloud's
// "panoramas" folder for the local source). The description:
//   {
//     "name": "pano_0001",             optional; the file name without extension if absent
//     "width": 8192, "height": 4096,   size of the image in pixels
//     "position": [x, y, z],           the camera centre in the point cloud's frame, metres
//     "rotation": [x, y, z, w],        unit quaternion from the panorama's frame to the point cloud's; optional, [0, 0, 0, 1] if absent
//     "depth": "pano_0001_depth.png"   optional; a 16-bit grey image of the same size beside it: distance along each pixel's
//                                      ray in millimetres, 0 where there is none
//   }
// In the panorama's frame the image centre looks along +X with +Z up: pixel column u has the azimuth
// pi - 2 pi (u + 0.5) / width about +Z, row v the elevation pi/2 - pi (v + 0.5) / height.
using System;
using System.IO;
using System.Text.Json;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CLI
{
    /// <summary>Loads a panorama from its description file (a .json beside its image).</summary>
    public class PanoramaLoader
    {
        private readonly PanoramaImage _image;

        public PanoramaLoader(string panoJsonPath)
        {
            _image = new PanoramaImage(panoJsonPath, true);
        }

        public string Name
        {
            get { return _image.Name; }
        }

        public int Width
        {
            get { return _image.Width; }
        }

        public int Height
        {
            get { return _image.Height; }
        }

        /// <summary>A small frozen image of the panorama.</summary>
        public ImageSource previewImage()
        {
            var preview = new BitmapImage();
            preview.BeginInit();
            preview.UriSource = new Uri(imagePath());
            preview.DecodePixelWidth = Math.Min(512, Math.Max(1, Width));
            preview.CacheOption = BitmapCacheOption.OnLoad;
            preview.EndInit();
            preview.Freeze();
            return preview;
        }

        internal PanoramaImage Image => _image;

        /// <summary>The image's pixels, BGRA32, row by row.</summary>
        internal byte[] readColors() => readPixels(imagePath(), PixelFormats.Bgra32, 4);

        /// <summary>The image's path: a missing image is reported when the loader loads, not when it is made.</summary>
        private string imagePath() => File.Exists(_image.ImagePath) ? _image.ImagePath
            : throw new FileNotFoundException("No .png or .jpg beside the panorama description", _image.ImagePath);

        /// <summary>The depth image's distances in millimetres, row by row; null if the panorama has none.</summary>
        internal ushort[] readDepths()
        {
            if (_image.DepthPath == null)
                return null;
            byte[] bytes = readPixels(_image.DepthPath, PixelFormats.Gray16, 2);
            var depths = new ushort[bytes.Length / 2];
            Buffer.BlockCopy(bytes, 0, depths, 0, bytes.Length);
            return depths;
        }

        private byte[] readPixels(string path, PixelFormat format, int bytesPerPixel)
        {
            BitmapSource frame = BitmapDecoder.Create(new Uri(path), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad).Frames[0];
            if (frame.PixelWidth != Width || frame.PixelHeight != Height)
                throw new InvalidDataException($"{path} is {frame.PixelWidth}x{frame.PixelHeight}, the panorama {Width}x{Height}");
            var converted = new FormatConvertedBitmap(frame, format, null, 0);
            var pixels = new byte[Width * Height * bytesPerPixel];
            converted.CopyPixels(pixels, Width * bytesPerPixel, 0);
            return pixels;
        }
    }

    /// <summary>What a panorama's description file says of it.</summary>
    public class PanoramaImage
    {
        /// <summary>Reads the description; the image beside it is looked for, not read (a loader reads it).</summary>
        public PanoramaImage(string panoJsonPath, bool headerOnly)
        {
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllBytes(panoJsonPath)))
            {
                JsonElement root = doc.RootElement;
                Name = root.TryGetProperty("name", out JsonElement name) ? name.GetString() : Path.GetFileNameWithoutExtension(panoJsonPath);
                Width = root.GetProperty("width").GetInt32();
                Height = root.GetProperty("height").GetInt32();
                JsonElement p = root.GetProperty("position");
                Position = new Vector3(p[0].GetDouble(), p[1].GetDouble(), p[2].GetDouble());
                Rotation = root.TryGetProperty("rotation", out JsonElement r)
                    ? new Quaternion { X = r[0].GetDouble(), Y = r[1].GetDouble(), Z = r[2].GetDouble(), W = r[3].GetDouble() }
                    : new Quaternion { W = 1 };
                if (root.TryGetProperty("depth", out JsonElement depth))
                    DepthPath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(panoJsonPath)), depth.GetString());
            }

            ImagePath = Path.ChangeExtension(Path.GetFullPath(panoJsonPath), ".png");
            if (!File.Exists(ImagePath))
                ImagePath = Path.ChangeExtension(ImagePath, ".jpg");
        }

        public string Name { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public Vector3 Position { get; set; }
        public Quaternion Rotation { get; set; }

        internal string ImagePath { get; }
        internal string DepthPath { get; }
    }
}
