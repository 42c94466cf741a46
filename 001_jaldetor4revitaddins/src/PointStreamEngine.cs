using System;
using System.Collections.Generic;
using Autodesk.Revit.DB.PointClouds;

namespace PointStreamRevit;

/// <summary>
/// How Revit's own point cloud path may read Quabevel point clouds, set in the settings (RevitPointCloudQueryApiSupport).
/// </summary>
[Flags]
public enum PointStreamAccessApiSupport
{
    /// <summary>
    /// Flags, so the values combine: 3 allows both Iterator and IteratorWithDensity.
    /// </summary>
    None = 0,
    Iterator = 1,
    IteratorWithDensity = 2
}

/// <summary>
/// The point cloud engine Revit asks for the point clouds of the Quabevel point cloud types, one access per type identifier.
/// </summary>
public class PointStreamEngine : IPointCloudEngine
{
    public const string EngineIdentifier = "Quabevel";

    public Dictionary<string, PointStreamAccess> AccessObjects { get; } = new();

    /// <summary>
    /// Each call makes a new access and replaces any access kept under the same identifier; the
    /// replaced one lives on only with whoever still holds it.
    /// </summary>
    public IPointCloudAccess CreatePointCloudAccess(string identifier)
    {
        var access = new PointStreamAccess(identifier);
        AccessObjects[identifier] = access;
        return access;
    }

    public void Free()
    {
        AccessObjects.Clear();
    }
}

/// <summary>
/// Reads the points of a point cloud that pass Revit's filter, buffer by buffer, with one query (each call carries on).
/// </summary>
public class PointStreamIterator : IPointSetIterator
{
    private CLI.PointCloudQuery m_query;

    /// <summary>
    /// Reads the octree down to maxLevel (0: the root level only, -1: all levels).
    /// </summary>
    public PointStreamIterator(CLI.Pointcloud pointcloud, CLI.Vector3 referencePosition, PointCloudFilter filter, int maxLevel)
    {
        m_query = pointcloud.createPointCloudQuery(new PointCloudQueryFilterAdapter(filter, referencePosition), maxLevel, PointStreamAccess.PointStreamAccessSpacing);
    }

    /// <summary>
    /// Reads all levels down to the point spacing the density (points per square foot) asks for.
    /// </summary>
    public PointStreamIterator(CLI.Pointcloud pointcloud, CLI.Vector3 referencePosition, PointCloudFilter filter, double density)
    {
        // Points per square foot to spacing: 4 points per square foot gives 1 / sqrt(4) = 0.5
        // feet, then divided by Globals.ScaleMetersToFeet for meters. A density of zero or below
        // passes 0 instead of an infinite spacing.
        float spacingInMeters = density > 0 ? (float)(1.0 / Math.Sqrt(density) / Globals.ScaleMetersToFeet) : 0;
        m_query = pointcloud.createPointCloudQuery(new PointCloudQueryFilterAdapter(filter, referencePosition), -1, spacingInMeters);
    }

    public int ReadPoints(IntPtr buffer, int nBufferSize)
    {
        // After Free the query is dropped, so every later read returns 0 points.
        if (m_query == null)
            return 0;
        return m_query.readPoints(buffer, nBufferSize);
    }

    public void Free()
    {
        m_query = null;
    }
}

/// <summary>
/// Gives Revit's own point cloud path no points: the view renderers draw the point clouds.
/// </summary>
public class PointStreamIteratorStub : IPointSetIterator
{
    public int ReadPoints(IntPtr buffer, int nBufferSize)
    {
        return 0;
    }

    public void Free()
    {
        // holds nothing
    }
}
