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
        MetadataIncompatible,
        StorageError,
    }

    /// <summary>A filter's verdict on an octree cell (the values of Revit's cell test: -1 rejected, 0 partial, 1 accepted).</summary>
    public enum CellTestResult
    {
        V_CONFLICT = -1,
        V_UNKNOWN = 0,
        Undecided = V_UNKNOWN,
        V_INSIDE = 1,
    }

    /// <summary>How points (or panorama pixels) are coloured; names that mean the same mode share a value.</summary>
    public enum RenderMode
    {
        Default = 0,
        Rgb = Default,
        RGB = Default,
        Color = Default,
        color = Default,
        Standard,
        Normal,
        UnlitNormal = Normal,
        Tomo,
        Tomographic = Tomo,
        TomoPreview,
        Scan,
        Intensity = Scan,
        Analysis,
        QualityAnalysis = Analysis,
        DistanceToMesh = Analysis,
        Elevation,
        Classification,
        ClassificationColored,
        Visibility,
        depth,
        linear_depth,
        all_data,
        chroma_key,
    }

    /// <summary>Colour ramps; Num counts them.</summary>
    public enum ColorMap
    {
        Viridis = 0,
        Turbo,
        Heat,
        Num,
    }

    /// <summary>Log levels, lowest first.</summary>
    public enum LogLevel
    {
        Trace = 0,
        Debug,
        Info,
        Warn,
        Error,
        Critical,
        Off,
    }

    /// <summary>Kind of point-cloud storage behind a URL.</summary>
    public enum LocationType
    {
        PotreeV1,
        PotreeV2,
        EntwineHttps,
    }
}
