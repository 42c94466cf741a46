// Stands in for the Revit API (RevitAPI.dll): point cloud engines, accesses, filters and points (Autodesk.Revit.DB.PointClouds).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Autodesk.Revit.DB.PointClouds
{
    /// <summary>The engines by identifier; PointCloudType.Create asks the named engine for the type's access.</summary>
    public static class PointCloudEngineRegistry
    {
        private static readonly Dictionary<string, IPointCloudEngine> s_engines = new();

        public static void RegisterPointCloudEngine(string identifier, IPointCloudEngine engine, bool isFileBased)
        {
            lock (s_engines)
                s_engines[identifier] = engine;
        }

        public static void UnregisterPointCloudEngine(string identifier)
        {
            IPointCloudEngine engine;
            lock (s_engines)
            {
                if (!s_engines.Remove(identifier, out engine))
                    return;
            }
            engine.Free();
        }

        internal static IPointCloudEngine GetEngine(string identifier)
        {
            lock (s_engines)
                return s_engines.GetValueOrDefault(identifier);
        }
    }

    public interface IPointCloudEngine
    {
        IPointCloudAccess CreatePointCloudAccess(string identifier);
        void Free();
    }

    public interface IPointCloudAccess
    {
        string GetName();
        PointCloudColorEncoding GetColorEncoding();
        IPointSetIterator CreatePointSetIterator(PointCloudFilter rFilter, ElementId viewId);
        IPointSetIterator CreatePointSetIterator(PointCloudFilter rFilter, double density, ElementId viewId);
        int ReadPoints(PointCloudFilter rFilter, ElementId viewId, IntPtr buffer, int nBufferSize);
        Outline GetExtent();
        XYZ GetOffset();
        double GetUnitsToFeetConversionFactor();
        void Free();
    }

    public interface IPointSetIterator
    {
        int ReadPoints(IntPtr buffer, int nBufferSize);
        void Free();
    }

    public enum PointCloudColorEncoding
    {
        ARGB,
    }

    /// <summary>One point as Revit's buffers hold it: 16 bytes, X, Y, Z then the colour.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CloudPoint
    {
        public float X;
        public float Y;
        public float Z;
        public int Color;
    }

    /// <summary>
    /// Keeps what lies on the inner side of all its planes (the side their normals point to). TestCell gives -1 when a box
    /// lies outside one plane, 1 when it lies inside all planes, 0 otherwise.
    /// </summary>
    public class PointCloudFilter
    {
        private readonly List<Plane> m_planes;

        internal PointCloudFilter(IEnumerable<Plane> planes)
        {
            m_planes = planes.ToList();
        }

        public int TestCell(XYZ min, XYZ max)
        {
            var corners = Enumerable.Range(0, 8).Select(i => new XYZ(
                (i & 1) == 0 ? min.X : max.X, (i & 2) == 0 ? min.Y : max.Y, (i & 4) == 0 ? min.Z : max.Z)).ToList();
            if (m_planes.Any(p => corners.All(c => p.SignedDistance(c) < 0)))
                return -1;
            return m_planes.All(p => corners.All(c => p.SignedDistance(c) >= 0)) ? 1 : 0;
        }

        public bool TestPoint(CloudPoint point) => m_planes.All(p => p.SignedDistance(new XYZ(point.X, point.Y, point.Z)) >= 0);
    }

    public static class PointCloudFilterFactory
    {
        public static PointCloudFilter CreateMultiPlaneFilter(IList<Plane> planes) => new PointCloudFilter(planes);
    }
}
