using System.IO;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PointStreamRevit;

public static class Globals
{
    /// <summary>
    /// Revit's internal unit is the foot.
    /// </summary>
    public const double ScaleMetersToFeet = 1.0 / 0.3048;

    /// <summary>
    /// Family symbol of the panorama symbols placed at the panorama positions (assets/Quabevel360Cam.rfa).
    /// </summary>
    public const string PanoCamFamilySymbolName = "Quabevel360Cam";

    /// <summary>
    /// Family symbol of the points placed by Measure Points (assets/QuabevelPickPoint.rfa).
    /// </summary>
    public const string PickPointFamilySymbolName = "QuabevelPickPoint";

    /// <summary>
    /// Points a point cloud keeps loaded at most.
    /// </summary>
    public const long MaxPointCount = 10_000_000;
}

public static class ResourceHelper
{
    /// <summary>
    /// Loads an image embedded in the assembly under its relative path (e.g. "icons/config-light-32.png").
    /// </summary>
    public static ImageSource LoadBitmapFromResource(string relPath, Assembly assembly)
    {
        string resourceName = assembly.GetName().Name + "." + relPath.Replace('/', '.').Replace('\\', '.');
        using (Stream stream = assembly.GetManifestResourceStream(resourceName))
        {
            if (stream == null)
                throw new FileNotFoundException("The resource " + resourceName + " is not embedded in " + assembly.GetName().Name + ".");

            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.StreamSource = stream;
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.EndInit();
            bitmap.Freeze();
            return bitmap;
        }
    }
}
