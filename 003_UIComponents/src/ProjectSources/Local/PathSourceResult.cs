namespace UIComponents.ProjectSources.Local
{
    /// <summary>Whether a folder can serve as a local source (PointCloudsLocalSource.IsPathValid).</summary>
    public enum PathSourceResult { Valid, Empty, NotPresent, NotReadable, NotWritable, LowMemory, NotUnique }
}
