// Stand-in for the native point-cloud engine (CLI): its point-cloud and panorama renderers.
using System;

namespace CLI
{
    /// <summary>A renderer that loads its data in the background.</summary>
    public interface IRenderer
    {
        void startAsyncLoading();
        void stopAsyncLoading();
    }

    /// <summary>Draws point clouds.</summary>
    public class PointCloudRenderer : IRenderer
    {
        public PointCloudRenderer()
        {
            throw new NotImplementedException();
        }

        public static string versionString()
        {
            throw new NotImplementedException();
        }

        public static string shortCommitSHA1()
        {
            throw new NotImplementedException();
        }

        public static string branchName()
        {
            throw new NotImplementedException();
        }

        public static void destroyCache()
        {
            throw new NotImplementedException();
        }

        public void add(Pointcloud pointcloud)
        {
            throw new NotImplementedException();
        }

        public void removeAll()
        {
            throw new NotImplementedException();
        }

        public void removeByName(string name)
        {
            throw new NotImplementedException();
        }

        public bool needsRedraw()
        {
            throw new NotImplementedException();
        }

        public void render()
        {
            throw new NotImplementedException();
        }

        /// <summary>Copies the last frame, BGRA32, into dst (height rows of stride bytes).</summary>
        public void getColorImage(IntPtr dst, int stride, int height)
        {
            throw new NotImplementedException();
        }

        public void setViewport(int width, int height)
        {
            throw new NotImplementedException();
        }

        public void setCameraPose(Vector3 eye, Vector3 viewDir, Vector3 up)
        {
            throw new NotImplementedException();
        }

        public void setPerspective(float fovYDeg, float zNear, float zFar, float offsetX, float offsetY)
        {
            throw new NotImplementedException();
        }

        public Vector3 rightDirection()
        {
            throw new NotImplementedException();
        }

        public Vector3 upDirection()
        {
            throw new NotImplementedException();
        }

        public void setAutoAdjustZRange(bool enable)
        {
            throw new NotImplementedException();
        }

        public bool autoAdjustZRangeEnabled()
        {
            throw new NotImplementedException();
        }

        public void setBackgroundColor(byte r, byte g, byte b, byte a)
        {
            throw new NotImplementedException();
        }

        public void setRenderMode(RenderMode mode)
        {
            throw new NotImplementedException();
        }

        public void startAsyncLoading()
        {
            throw new NotImplementedException();
        }

        public void stopAsyncLoading()
        {
            throw new NotImplementedException();
        }

        public void setOrthographic(float verticalExtent, float zNear, float zFar)
        {
            throw new NotImplementedException();
        }

        public bool isPerspective()
        {
            throw new NotImplementedException();
        }

        public bool isOrthographic()
        {
            throw new NotImplementedException();
        }

        /// <summary>The box around all loaded point clouds.</summary>
        public BoundingBox boundingBox()
        {
            throw new NotImplementedException();
        }

        public long numVisibleOctreeNodes()
        {
            throw new NotImplementedException();
        }

        public long numVisiblePoints()
        {
            throw new NotImplementedException();
        }

        public void clearVisibleOctreeNodes()
        {
            throw new NotImplementedException();
        }

        public void setPointSize(float size)
        {
            throw new NotImplementedException();
        }

        public void setMaxPointSize(float size)
        {
            throw new NotImplementedException();
        }

        public void setShowBoundingBoxes(bool show)
        {
            throw new NotImplementedException();
        }

        public void setColorizationRange(Vector3 start, Vector3 end, ColorMap map)
        {
            throw new NotImplementedException();
        }

        public void autoAdjustBrightnessAndContrast()
        {
            throw new NotImplementedException();
        }

        public float brightness()
        {
            throw new NotImplementedException();
        }

        public float contrast()
        {
            throw new NotImplementedException();
        }

        public void setBrightness(float brightness)
        {
            throw new NotImplementedException();
        }

        public void setContrast(float contrast)
        {
            throw new NotImplementedException();
        }

        public void setModelMatrix(System.Numerics.Matrix4x4 matrix)
        {
            throw new NotImplementedException();
        }

        /// <summary>Writes the last frame as a PNG file.</summary>
        public void writePngImage(string path)
        {
            throw new NotImplementedException();
        }

        /// <summary>The loaded point nearest to the pixel (x, y) within tolerancePx pixels, or null.</summary>
        public Vector3? pickClosestPointWithTolerance(int x, int y, int tolerancePx)
        {
            throw new NotImplementedException();
        }

        /// <summary>The loaded point at position, or null.</summary>
        public Vector3? pickPoint(Vector3 position)
        {
            throw new NotImplementedException();
        }

        /// <summary>The loaded point nearest to position within the tolerance, or null.</summary>
        public Vector3? pickClosestPointWithTolerance(Vector3 position, int tolerance)
        {
            throw new NotImplementedException();
        }

        /// <summary>The plane fitted to the loaded points around position, or null.</summary>
        public Plane? pickPlane(Vector3 position, uint windowSize, float inlierThreshold)
        {
            throw new NotImplementedException();
        }

        public bool hasMeshForDistanceColorization()
        {
            throw new NotImplementedException();
        }

        public void setMeshForDistanceColorization(TriangleMesh mesh)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>Draws a panorama.</summary>
    public class PanoRenderer : IRenderer
    {
        public PanoRenderer(PanoramaLoader loader)
        {
            throw new NotImplementedException();
        }

        public void setPanoramaLoader(PanoramaLoader loader)
        {
            throw new NotImplementedException();
        }

        public bool needsRedraw()
        {
            throw new NotImplementedException();
        }

        public void render()
        {
            throw new NotImplementedException();
        }

        /// <summary>Copies the last frame, BGRA32, into dst (height rows of stride bytes).</summary>
        public void getColorImage(IntPtr dst, int stride, int height)
        {
            throw new NotImplementedException();
        }

        public void setViewport(int width, int height)
        {
            throw new NotImplementedException();
        }

        public void setCameraPose(Vector3 eye, Vector3 viewDir, Vector3 up)
        {
            throw new NotImplementedException();
        }

        public void setPerspective(float fovYDeg, float zNear, float zFar, float offsetX, float offsetY)
        {
            throw new NotImplementedException();
        }

        public Vector3 rightDirection()
        {
            throw new NotImplementedException();
        }

        public Vector3 upDirection()
        {
            throw new NotImplementedException();
        }

        public void setAutoAdjustZRange(bool enable)
        {
            throw new NotImplementedException();
        }

        public bool autoAdjustZRangeEnabled()
        {
            throw new NotImplementedException();
        }

        public void setBackgroundColor(byte r, byte g, byte b, byte a)
        {
            throw new NotImplementedException();
        }

        public void setRenderMode(RenderMode mode)
        {
            throw new NotImplementedException();
        }

        public void startAsyncLoading()
        {
            throw new NotImplementedException();
        }

        public void stopAsyncLoading()
        {
            throw new NotImplementedException();
        }

        /// <summary>Writes the last frame as a PNG file.</summary>
        public void writePngImage(string path)
        {
            throw new NotImplementedException();
        }

        /// <summary>Writes up to maxCount 16-byte points (float x, y, z; byte r, g, b, a) of the panorama to buffer; 0 when all are handed out.</summary>
        public int getNextPointChunk(IntPtr buffer, int maxCount)
        {
            throw new NotImplementedException();
        }

        /// <summary>Starts getNextPointChunk over from the first point.</summary>
        public void resetPointChunkPosition()
        {
            throw new NotImplementedException();
        }
    }
}
