namespace UIComponents
{
    /// <summary>How an inserted point cloud is placed in the host's model.</summary>
    public enum InsertMode { CenterToCenter, OriginToInternalOrigin, BySharedCoordinates, OriginToLastPlaced }

    /// <summary>A point cloud the user chose to insert, with its source and placement.</summary>
    public class InsertResultType
    {
        public InsertMode Mode { get; set; }
        public PointCloudModel PointCloud { get; set; }
        public ProjectSources.ProjectSource Source { get; set; }
        /// <summary>
        /// In InsertUrlDialog, true only when the placement menu's checkbox was checked.
        /// </summary>
        public bool UseSpatialReference { get; set; }
    }
}
