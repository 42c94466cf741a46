/*
 * Exposes a streamed point cloud to Revit through IPointCloudAccess. PointStreamAccess wraps one
 * CLI.Pointcloud: InitPointcloud creates it and records the local-to-project transform, and
 * UpdateExtents caches its bounds shifted by the cloud's reference position. GetExtent, GetOffset
 * and ReadPoints then answer Revit from that cached state. Point reads pass through
 * PointCloudQueryFilterAdapter, which lets the CLI query consult Revit's PointCloudFilter. Three
 * static properties shared by all instances pick the iterator kind and the level and spacing of
 * reads, and failures are logged once per fixed identifier and answered with an empty result.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.PointClouds;
using UIComponents;
using UIComponents.ProjectSources;
using System;
using static Logging.LoggingSentry;

namespace PointStreamRevit;

/// <summary>
/// The CLI query works in meters relative to the cloud's reference position, while Revit's filter
/// expects absolute internal units. Each test therefore adds the offset and converts with ToXYZ
/// before asking the filter.
/// </summary>
public class PointCloudQueryFilterAdapter : CLI.IPointFilter
{
    private CloudPoint _cloudPoint;
    private XYZ _min, _max;
    private PointCloudFilter _filter;
    private CLI.Vector3 _offset;
    public PointCloudQueryFilterAdapter(PointCloudFilter filter, CLI.Vector3 offset)
    {
        _filter = filter;
        _offset = offset;
    }

    public global::CLI.CellTestResult TestCell(global::CLI.BoundingBox box)
    {
        _min = (box.mMin + _offset).ToXYZ();
        _max = (box.mMax + _offset).ToXYZ();
        // The filter's integer answer is cast directly, so the numeric values of
        // CLI.CellTestResult must match those PointCloudFilter.TestCell returns.
        return (CLI.CellTestResult)_filter.TestCell(_min, _max);
    }

    public bool TestPoint(CLI.Vector3 pos)
    {
        var p = (pos + _offset).ToXYZ();
        _cloudPoint.X = (float)p.X;
        _cloudPoint.Y = (float)p.Y;
        _cloudPoint.Z = (float)p.Z;
        return _filter.TestPoint(_cloudPoint);
    }
}

public class PointStreamAccess : IPointCloudAccess
{
    public static PointStreamAccessApiSupport PointStreamAccessApiSupport { get; set; }
    public static float PointStreamAccessSpacing { get; set; }
    public static int PointStreamAccessMaxLevel { get; set; }
    /// <summary>
    /// Null until InitPointcloud runs. The methods that read the cloud check it first and return an
    /// empty result while it is null.
    /// </summary>
    CLI.Pointcloud? m_pointcloud;
    string m_identifier;
    /// <summary>
    /// Absolute extents in internal units, with the reference position already added. They are
    /// filled by UpdateExtents and stay null until it runs.
    /// </summary>
    XYZ? m_min;
    XYZ? m_max;
    XYZ? m_center;

    // It is the transform from (unit scaled) local_cloud to project as described in ProjectSetup.cs
    Transform m_trafoLocalToProject;

    public PointStreamAccess(string identifier)
    {
        m_identifier = identifier;
    }

    public void InitPointcloud(PointCloudModel pcm, ProjectSource src)
    {
        m_pointcloud = CreatePointcloud(pcm, src);
    }

    /// <summary>
    /// Creates a <see cref="CLI.Pointcloud"/> instance from a <see cref="PointCloudModel"/>
    /// </summary>
    /// <returns>a <see cref="CLI.Pointcloud"/> instance</returns>
    public CLI.Pointcloud CreatePointcloud(PointCloudModel pcm, ProjectSource src)
    {
        // Sets m_trafoLocalToProject as a side effect, so the transform getters reflect the last
        // cloud created here.
        var locObj = src.GetLocationObject(pcm);
        var externLocObjs = src.GetExternalAttributeLocationObjects(pcm);
        m_trafoLocalToProject = pcm.TrafoLocalToProject.ToTransform();

        return new CLI.Pointcloud(
            locObj,
            externLocObjs,
            m_identifier,
            Globals.MaxPointCount,
            Globals.ScaleMetersToFeet
        );
    }

    /// <summary>
    /// Must run after InitPointcloud and before GetExtent, GetOffset or the corner read in
    /// ReadPoints, because those use these cached values instead of querying the cloud.
    /// </summary>
    public void UpdateExtents()
    {
        try
        {
            if (m_pointcloud == null)
                return;

            var pcBox = m_pointcloud.boundingBox();
            var refPos = m_pointcloud.referencePosition();

            // Example: a box from (0,0,0) to (2,2,2) with reference position (10,0,0) gives min
            // (10,0,0) and max (12,2,2) in meters, which ToXYZ then scales to internal units.
            m_min = (pcBox.mMin + refPos).ToXYZ();
            m_max = (pcBox.mMax + refPos).ToXYZ();
            m_center = (pcBox.center() + refPos).ToXYZ();
        }
        catch (Exception ex)
        {
            CaptureExceptionAndMessageOnce(ex, "3F0B9E07-17AE-4DB1-8BEF-30EEF6A646D8");
        }
    }

    public IPointSetIterator CreatePointSetIterator(PointCloudFilter rFilter, double density, ElementId viewId)
    {
        try
        {
            if (m_pointcloud == null)
                return null;

            // With the IteratorWithDensity flag, the requested density is passed on. Otherwise the
            // licence check result chooses between an iterator with a final argument of 0 and a
            // stub.
            if (PointStreamAccessApiSupport.HasFlag(PointStreamAccessApiSupport.IteratorWithDensity))
            {
                return new PointStreamIterator(m_pointcloud, m_pointcloud.referencePosition(), rFilter, density);
            }
            else if (PointStreamApp.Instance.LicensedProduct.LicenseValid != CLI.LicenseCheckResult.OK)
            {
                return new PointStreamIterator(m_pointcloud, m_pointcloud.referencePosition(), rFilter, 0);
            }
            else
            {
                return new PointStreamIteratorStub(); // no license
            }
        }
        catch (Exception ex)
        {
            CaptureExceptionAndMessageOnce(ex, "57BE8AFD-0E3B-4A8A-95CB-76A6B13377D6");
            return null;
        }
    }

    public IPointSetIterator CreatePointSetIterator(PointCloudFilter rFilter, ElementId viewId)
    {
        try
        {
            if (m_pointcloud == null)
                return null;

            // Same choice as the density overload, but keyed on the Iterator flag and passing
            // PointStreamAccessMaxLevel where that overload passes density.
            if (PointStreamAccessApiSupport.HasFlag(PointStreamAccessApiSupport.Iterator))
            {
                return new PointStreamIterator(m_pointcloud, m_pointcloud.referencePosition(), rFilter, PointStreamAccessMaxLevel);
            }
            else if (PointStreamApp.Instance.LicensedProduct.LicenseValid != CLI.LicenseCheckResult.OK)
            {
                return new PointStreamIterator(m_pointcloud, m_pointcloud.referencePosition(), rFilter, 0);
            }
            else
            {
                return new PointStreamIteratorStub(); // no license
            }
        }
        catch (Exception ex)
        {
            CaptureExceptionAndMessageOnce(ex, "E9B539E1-19B1-40AC-8DB4-FAF5093B89D8");
            return null;
        }
    }

    public void Free()
    {
    }

    public PointCloudColorEncoding GetColorEncoding()
    {
        return PointCloudColorEncoding.ARGB;
    }

    public Outline GetExtent()
    {
        // called by AccessCacheItem
        try
        {
            if (m_pointcloud == null)
                return new Outline(XYZ.Zero, XYZ.Zero);

            return new Outline(m_min, m_max);
        }
        catch (Exception ex)
        {
            CaptureExceptionAndMessageOnce(ex, "009F7E9B-51C6-4360-93B3-42098BB52846");
            return new Outline(XYZ.Zero, XYZ.Zero);
        }
    }

    public string GetName()
    {
        return m_identifier;
    }

    public Transform GetTrafoLocalToProjectInMeters()
    {
        return m_trafoLocalToProject;
    }

    public Transform GetTrafoLocalToProjectInFeet()
    {
        // Copies the transform and scales only the origin, because the basis vectors carry no
        // length unit. For example, an origin of (2, 0, 0) meters becomes (2 × ScaleMetersToFeet,
        // 0, 0).
        var transform = new Transform(m_trafoLocalToProject);
        transform.Origin *= Globals.ScaleMetersToFeet;

        return transform;
    }

    public XYZ GetOffset()
    {
        try
        {
            if (m_pointcloud == null)
                return XYZ.Zero;
            return m_center ?? XYZ.Zero;
        }
        catch (Exception ex)
        {
            CaptureExceptionAndMessageOnce(ex, "6EBC78B5-247E-4395-A20B-F74C25FBE4DD");
            return XYZ.Zero;
        }
    }

    /// <summary>
    /// Returns 1.0 because the coordinates reported here, such as the extents and corners built
    /// with ToXYZ, are already in internal units.
    /// </summary>
    public double GetUnitsToFeetConversionFactor()
    {
        return 1.0;
    }

    // read points into Revit internal buffer, adapter interface
    public unsafe int ReadPoints(PointCloudFilter rFilter, ElementId viewId, IntPtr buffer, int nBufferSize)
    {

        try
        {
            if (m_pointcloud == null)
                return 0;

            CLI.Vector3 offset = m_pointcloud.referencePosition();
            // A buffer size of exactly 100 is treated as a framing request. At most 8 points are
            // written, the written count is returned, and the rest of the buffer is left
            // unchanged.
            if (nBufferSize == 100)
            {
                // being asked for 8 points only, called from AccessCacheItem
                // return all 8 corners of bbox for framing

                var ptCloud = (CloudPoint*)buffer.ToPointer();
                int i;
                for (i = 0; i < nBufferSize && i < 8; ++i)
                {
                    // Bits 0, 1 and 2 of i choose min or max for X, Y and Z. For example, i = 5
                    // (binary 101) gives (max X, min Y, max Z), and the 8 values of i cover each
                    // corner once.
                    ptCloud[i].X = (i & 1) == 0 ? (float)m_min!.X : (float)m_max!.X;
                    ptCloud[i].Y = (i & 2) == 0 ? (float)m_min!.Y : (float)m_max!.Y;
                    ptCloud[i].Z = (i & 4) == 0 ? (float)m_min!.Z : (float)m_max!.Z;
                    ptCloud[i].Color = 255;
                }
                return i;
            }

            // Every other request runs a query limited by the shared max level and spacing, and
            // the adapter maps the query's coordinates back into Revit space for the filter.
            var query = m_pointcloud.createPointCloudQuery(new PointCloudQueryFilterAdapter(rFilter, offset), PointStreamAccessMaxLevel, PointStreamAccessSpacing);
            return query.readPoints(buffer, nBufferSize);
        }
        catch (Exception ex)
        {
            CaptureExceptionAndMessageOnce(ex, "29B8468B-D46F-4C05-8C30-EC4B792A1AE3");
            return 0;
        }
    }
}
