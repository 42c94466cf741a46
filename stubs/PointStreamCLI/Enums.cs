// Stand-in for the native point-cloud engine (CLI): enums its callers use.
namespace CLI
{
    /// <summary>Attributes a point cloud carries per point.</summary>
    [System.Flags]
    public enum PointAttributes
    {
        None = 0,
        Position = 1,
        Color = 2,
        Intensity = 4,
        Classification = 8,
    }

    /// <summary>Result code of the converter; 0 is success.</summary>
    public enum ConverterResult
    {
        Success = 0,
    }
}
