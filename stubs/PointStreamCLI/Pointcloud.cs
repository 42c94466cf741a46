// Stand-in for the native point-cloud engine (CLI): a point cloud, its queries and the filters they ask.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace CLI
{
    /// <summary>Decides which octree cells and points a query takes; coordinates are relative to the cloud's referencePosition().</summary>
    public interface IPointFilter
    {
        CellTestResult TestCell(BoundingBox box);
        bool TestPoint(Vector3 pos);
    }

    /// <summary>A point cloud read from a location.</summary>
    public class Pointcloud : IDisposable
    {
        public Pointcloud(Location location, string name, long maxPointCount, double scale)
        {
            throw new NotImplementedException();
        }

        public Pointcloud(Location location, IEnumerable<Location> externalAttributeLocations, string name, long maxPointCount, double scale)
        {
            throw new NotImplementedException();
        }

        public bool Visible { get; set; }

        /// <summary>Colour all points are drawn in, ARGB.</summary>
        public uint UniformColor { get; set; }

        public float PointSize
        {
            get { throw new NotImplementedException(); }
        }

        public float OctreeNodePriorityThreshold
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public float TomographicContrast
        {
            set { throw new NotImplementedException(); }
        }

        public int MinOctreeLevelToKeep
        {
            set { throw new NotImplementedException(); }
        }

        public int MaxOctreeLevelToKeep
        {
            set { throw new NotImplementedException(); }
        }

        public string name()
        {
            throw new NotImplementedException();
        }

        /// <summary>The cloud's box relative to referencePosition(), in metres.</summary>
        public BoundingBox boundingBox()
        {
            throw new NotImplementedException();
        }

        /// <summary>World position the cloud's local coordinates are relative to, in metres.</summary>
        public Vector3 referencePosition()
        {
            throw new NotImplementedException();
        }

        public double unitScale()
        {
            throw new NotImplementedException();
        }

        public float maxPointSize()
        {
            throw new NotImplementedException();
        }

        public bool isAsyncReloadActive()
        {
            throw new NotImplementedException();
        }

        public void setMatrix(System.Numerics.Matrix4x4 matrix)
        {
            throw new NotImplementedException();
        }

        public void addExternalAttributeLocation(Location location)
        {
            throw new NotImplementedException();
        }

        public void setTranslationAndZRotationByCorrespondences(Vector3 srcPoint, Vector3 dstPoint, Vector3 srcDir, Vector3 dstDir)
        {
            throw new NotImplementedException();
        }

        /// <summary>A query for the points the filter takes, down to maxLevel (-1: all levels) and to point spacing minSpacing (0: no limit).</summary>
        public PointCloudQuery createPointCloudQuery(IPointFilter filter, int maxLevel, float minSpacing)
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>Reads the points a filter takes from a point cloud.</summary>
    public class PointCloudQuery
    {
        /// <summary>Writes up to maxCount 16-byte points (float X, Y, Z; int ARGB colour) to buffer; returns how many it wrote.</summary>
        public int readPoints(IntPtr buffer, int maxCount)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>Helpers for the engine's tests.</summary>
    public class TestHelper
    {
        public class PointQuery
        {
            /// <summary>Unmanaged room for count 16-byte points.</summary>
            public static IntPtr CreatePointBuffer(int count)
            {
                IntPtr buffer = Marshal.AllocHGlobal(count * 16);
                Marshal.Copy(new byte[count * 16], 0, buffer, count * 16);
                return buffer;
            }

            public static void FreePointBuffer(IntPtr buffer)
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
