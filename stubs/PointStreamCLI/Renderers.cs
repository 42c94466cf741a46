// Stand-in for the native point-cloud engine (CLI): its point-cloud and panorama renderers.
// No renderer is rebuilt here. Both keep what they are set to and hand it back; a state change makes needsRedraw() true
// until render(), and every frame is drawn in the background colour (getColorImage, writePngImage).
// The point-cloud renderer keeps its clouds and picks among their points in its frame: a cloud's local coordinates times
// its unitScale() through its matrix, then the renderer's model matrix. Position picks take and give metres (that frame
// without the cloud's unit scale) and search a sphere around the position; their tolerances, and pickPlane's window, count pick cells of PickCellSize. Screen picks project the points
// with the camera and take the nearest to the eye within the pixel tolerance.
// The panorama renderer hands out its panorama's pixels as points (see getNextPointChunk).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CLI
{
    /// <summary>A renderer that loads its data in the background.</summary>
    public interface IRenderer
    {
        void startAsyncLoading();
        void stopAsyncLoading();
    }

    /// <summary>Camera, viewport, background and redraw state both renderers share.</summary>
    public abstract class RendererBase : IRenderer
    {
        private int _width, _height;
        private byte[] _background = { 0, 0, 0, 255 };
        private bool _autoAdjustZRange;
        private RenderMode _renderMode;
        private bool _redraw = true;
        protected Vector3 _eye = Vector3.Zero, _viewDir = Vector3.UnitY, _up = Vector3.UnitZ;
        protected bool _orthographic;
        protected float _fovYDeg = 60, _zNear = 0.01f, _zFar = 1000, _offsetX, _offsetY, _verticalExtent = 2;

        /// <summary>Asks for a new frame.</summary>
        protected void changed() => _redraw = true;

        public bool needsRedraw() => _redraw;

        /// <summary>Draws the frame: the background colour all over.</summary>
        public void render() => _redraw = false;

        /// <summary>Copies the last frame, BGRA32, into dst (height rows of stride bytes).</summary>
        public void getColorImage(IntPtr dst, int stride, int height)
        {
            byte[] row = frameRow(stride / 4);
            for (int y = 0; y < height; y++)
                Marshal.Copy(row, 0, dst + y * stride, row.Length);
        }

        /// <summary>Writes the last frame as a PNG file.</summary>
        public void writePngImage(string path)
        {
            int width = Math.Max(1, _width), height = Math.Max(1, _height);
            byte[] row = frameRow(width), pixels = new byte[row.Length * height];
            for (int y = 0; y < height; y++)
                Buffer.BlockCopy(row, 0, pixels, y * row.Length, row.Length);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, pixels, row.Length)));
            using (var file = File.Create(path))
                encoder.Save(file);
        }

        private byte[] frameRow(int width)
        {
            var row = new byte[width * 4];
            for (int i = 0; i < row.Length; i++)
                row[i] = _background[i % 4];
            return row;
        }

        public void setViewport(int width, int height)
        {
            _width = width;
            _height = height;
            changed();
        }

        public void setCameraPose(Vector3 eye, Vector3 viewDir, Vector3 up)
        {
            _eye = eye;
            _viewDir = viewDir;
            _up = up;
            changed();
        }

        public void setPerspective(float fovYDeg, float zNear, float zFar, float offsetX, float offsetY)
        {
            _orthographic = false;
            _fovYDeg = fovYDeg;
            _zNear = zNear;
            _zFar = zFar;
            _offsetX = offsetX;
            _offsetY = offsetY;
            changed();
        }

        public Vector3 rightDirection() => normalized(cross(_viewDir, _up));

        public Vector3 upDirection() => normalized(cross(rightDirection(), _viewDir));

        public void setAutoAdjustZRange(bool enable)
        {
            _autoAdjustZRange = enable;
            changed();
        }

        public bool autoAdjustZRangeEnabled() => _autoAdjustZRange;

        public void setBackgroundColor(byte r, byte g, byte b, byte a)
        {
            _background = new[] { b, g, r, a };
            changed();
        }

        public void setRenderMode(RenderMode mode)
        {
            _renderMode = mode;
            changed();
        }

        public abstract void startAsyncLoading();

        public abstract void stopAsyncLoading();

        /// <summary>Where p lands on the viewport, in pixels from its top left corner, and its distance in front of the eye; false if it is not in front.</summary>
        protected bool project(Vector3 p, out double x, out double y, out double depth)
        {
            Vector3 d = p - _eye, right = rightDirection(), up = upDirection();
            depth = dot(d, normalized(_viewDir));
            double halfHeight = _orthographic ? _verticalExtent / 2 : depth * Math.Tan(_fovYDeg * Math.PI / 360);
            double aspect = _height > 0 ? (double)_width / _height : 1;
            x = (dot(d, right) / (halfHeight * aspect) + 1) / 2 * _width;
            y = (1 - dot(d, up) / halfHeight) / 2 * _height;
            return depth > _zNear && depth < _zFar;
        }

        protected static double dot(Vector3 a, Vector3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        protected static Vector3 cross(Vector3 a, Vector3 b) => new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        protected static Vector3 normalized(Vector3 v)
        {
            double length = v.Length();
            return length > 0 ? (1 / length) * v : v;
        }
    }

    /// <summary>Draws point clouds.</summary>
    public class PointCloudRenderer : RendererBase
    {
        /// <summary>Side of a pick cell in the renderer's frame; pick tolerances count these.</summary>
        public const double PickCellSize = 0.01;

        private readonly List<Pointcloud> _clouds = new List<Pointcloud>();
        private bool _loading;
        private float? _maxPointSize;
        private bool _showBoundingBoxes;
        private Vector3 _colorStart, _colorEnd;
        private ColorMap _colorMap;
        private float _brightness, _contrast = 1;
        private System.Numerics.Matrix4x4 _modelMatrix = System.Numerics.Matrix4x4.Identity;
        private TriangleMesh _distanceMesh;

        /// <summary>The version of this build (major.minor.build).</summary>
        public static string versionString()
        {
            return typeof(PointCloudRenderer).Assembly.GetName().Version.ToString(3);
        }

        /// <summary>The commit this build was made from, shortened; "" if not known.</summary>
        public static string shortCommitSHA1()
        {
            string commit = buildMetadata("CommitSHA1");
            return commit.Length > 7 ? commit.Substring(0, 7) : commit;
        }

        /// <summary>The branch this build was made from; "" if not known.</summary>
        public static string branchName()
        {
            return buildMetadata("BranchName");
        }

        private static string buildMetadata(string key)
        {
            foreach (var m in typeof(PointCloudRenderer).Assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyMetadataAttribute), false))
            {
                var metadata = (System.Reflection.AssemblyMetadataAttribute)m;
                if (metadata.Key == key)
                    return metadata.Value ?? "";
            }
            return "";
        }

        /// <summary>
        /// Drops what the engine keeps of the clouds it has read between runs. The stand-in reads every cloud straight from
        /// its files and keeps nothing beyond the open Pointcloud objects, so there is nothing to drop.
        /// </summary>
        public static void destroyCache()
        {
        }

        public void add(Pointcloud pointcloud)
        {
            _clouds.Add(pointcloud);
            pointcloud.AsyncReloadActive = _loading;
            if (_maxPointSize.HasValue)
                pointcloud.setMaxPointSize(_maxPointSize.Value);
            changed();
        }

        public void removeAll()
        {
            _clouds.Clear();
            changed();
        }

        public void removeByName(string name)
        {
            _clouds.RemoveAll(c => c.name() == name);
            changed();
        }

        /// <summary>Starts loading the clouds in the background (each isAsyncReloadActive() until stopAsyncLoading).</summary>
        public override void startAsyncLoading()
        {
            setLoading(true);
            changed();
        }

        public override void stopAsyncLoading()
        {
            setLoading(false);
        }

        private void setLoading(bool loading)
        {
            _loading = loading;
            foreach (Pointcloud cloud in _clouds)
                cloud.AsyncReloadActive = loading;
        }

        public void setOrthographic(float verticalExtent, float zNear, float zFar)
        {
            _orthographic = true;
            _verticalExtent = verticalExtent;
            _zNear = zNear;
            _zFar = zFar;
            changed();
        }

        public bool isPerspective() => !_orthographic;

        public bool isOrthographic() => _orthographic;

        /// <summary>The box around all loaded point clouds, in the renderer's frame.</summary>
        public BoundingBox boundingBox()
        {
            BoundingBox? all = null;
            foreach (Pointcloud cloud in _clouds)
            {
                foreach (Vector3 p in corners(cloud.boundingBox(), frameOf(cloud)))
                    all = all.HasValue ? new BoundingBox(min(all.Value.mMin, p), max(all.Value.mMax, p)) : new BoundingBox(p, p);
            }
            return all ?? default;
        }

        /// <summary>The octree nodes drawn in the last frame: none, the frame shows no points.</summary>
        public long numVisibleOctreeNodes() => 0;

        /// <summary>The points drawn in the last frame: none, the frame shows no points.</summary>
        public long numVisiblePoints() => 0;

        /// <summary>Forgets the nodes drawn so far; the next frame picks them anew.</summary>
        public void clearVisibleOctreeNodes()
        {
            changed();
        }

        /// <summary>Sets the point size of all clouds loaded.</summary>
        public void setPointSize(float size)
        {
            foreach (Pointcloud cloud in _clouds)
                cloud.PointSize = size;
            changed();
        }

        public void setMaxPointSize(float size)
        {
            _maxPointSize = size;
            foreach (Pointcloud cloud in _clouds)
                cloud.setMaxPointSize(size);
            changed();
        }

        public void setShowBoundingBoxes(bool show)
        {
            _showBoundingBoxes = show;
            changed();
        }

        public void setColorizationRange(Vector3 start, Vector3 end, ColorMap map)
        {
            _colorStart = start;
            _colorEnd = end;
            _colorMap = map;
            changed();
        }

        /// <summary>Sets brightness and contrast to fit the frame; a frame of one colour needs neither (0 and 1).</summary>
        public void autoAdjustBrightnessAndContrast()
        {
            _brightness = 0;
            _contrast = 1;
            changed();
        }

        public float brightness() => _brightness;

        public float contrast() => _contrast;

        public void setBrightness(float brightness)
        {
            _brightness = brightness;
            changed();
        }

        public void setContrast(float contrast)
        {
            _contrast = contrast;
            changed();
        }

        public void setModelMatrix(System.Numerics.Matrix4x4 matrix)
        {
            _modelMatrix = matrix;
            changed();
        }

        /// <summary>The loaded point nearest to the pixel (x, y) within tolerancePx pixels, or null; of several, the nearest to the eye.</summary>
        public Vector3? pickClosestPointWithTolerance(int x, int y, int tolerancePx)
        {
            Vector3? best = null;
            double bestDepth = double.MaxValue;
            visitPoints(cell =>
            {
                double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
                foreach (Vector3 corner in cell)
                {
                    if (!project(corner, out double cx, out double cy, out _))
                        return true;
                    minX = Math.Min(minX, cx); maxX = Math.Max(maxX, cx);
                    minY = Math.Min(minY, cy); maxY = Math.Max(maxY, cy);
                }
                return minX <= x + tolerancePx && maxX >= x - tolerancePx && minY <= y + tolerancePx && maxY >= y - tolerancePx;
            }, p =>
            {
                if (project(p, out double px, out double py, out double depth) && depth < bestDepth &&
                    (px - x) * (px - x) + (py - y) * (py - y) <= (double)tolerancePx * tolerancePx)
                {
                    best = p;
                    bestDepth = depth;
                }
            });
            return best;
        }

        /// <summary>The loaded point at position (within half a pick cell), or null.</summary>
        public Vector3? pickPoint(Vector3 position)
        {
            return nearest(position, PickCellSize / 2);
        }

        /// <summary>The loaded point nearest to position within tolerance pick cells, or null.</summary>
        public Vector3? pickClosestPointWithTolerance(Vector3 position, int tolerance)
        {
            return nearest(position, tolerance * PickCellSize);
        }

        /// <summary>
        /// The plane fitted (least squares) to the loaded points in the cube of windowSize pick cells around position, through
        /// their centroid, its normal facing the eye; null if there are fewer than three, they lie on a line, or fewer than
        /// half of them are within inlierThreshold of the plane.
        /// </summary>
        public Plane? pickPlane(Vector3 position, uint windowSize, float inlierThreshold)
        {
            double half = windowSize * PickCellSize / 2;
            var window = new BoundingBox(position - new Vector3(half, half, half), position + new Vector3(half, half, half));
            var points = new List<Vector3>();
            visitPoints(cell => overlaps(cell, window), p =>
            {
                if (window.inside(p))
                    points.Add(p);
            }, true);
            if (points.Count < 3)
                return null;

            Vector3 c = Vector3.Zero;
            foreach (Vector3 p in points)
                c += p;
            c = (1.0 / points.Count) * c;
            double xx = 0, xy = 0, xz = 0, yy = 0, yz = 0, zz = 0;
            foreach (Vector3 p in points)
            {
                Vector3 d = p - c;
                xx += d.X * d.X; xy += d.X * d.Y; xz += d.X * d.Z;
                yy += d.Y * d.Y; yz += d.Y * d.Z; zz += d.Z * d.Z;
            }
            // The normal is the direction of least spread: solve the covariance system along the axis with the largest determinant.
            double detX = yy * zz - yz * yz, detY = xx * zz - xz * xz, detZ = xx * yy - xy * xy;
            double detMax = Math.Max(detX, Math.Max(detY, detZ));
            if (detMax <= 0)
                return null;
            Vector3 n = detMax == detX ? new Vector3(detX, xz * yz - xy * zz, xy * yz - xz * yy)
                      : detMax == detY ? new Vector3(xz * yz - xy * zz, detY, xy * xz - yz * xx)
                      : new Vector3(xy * yz - xz * yy, xy * xz - yz * xx, detZ);
            n = normalized(n);
            if (dot(n, _eye - c) < 0)
                n = -1.0 * n;
            int inliers = points.FindAll(p => Math.Abs(dot(p - c, n)) < inlierThreshold).Count;
            if (inliers * 2 < points.Count)
                return null;
            return new Plane { mNormal = n, mOrigin = c };
        }

        public bool hasMeshForDistanceColorization() => _distanceMesh != null;

        public void setMeshForDistanceColorization(TriangleMesh mesh)
        {
            _distanceMesh = mesh;
            changed();
        }

        private Vector3? nearest(Vector3 position, double radius)
        {
            var around = new BoundingBox(position - new Vector3(radius, radius, radius), position + new Vector3(radius, radius, radius));
            Vector3? best = null;
            double bestDistance = radius;
            visitPoints(cell => overlaps(cell, around), p =>
            {
                double distance = (p - position).Length();
                if (distance <= bestDistance)
                {
                    best = p;
                    bestDistance = distance;
                }
            }, true);
            return best;
        }

        /// <summary>
        /// Hands visit every point of the visible clouds in the renderer's frame, skipping the octree cells (given by their
        /// eight corners in the frame) mayHold turns down.
        /// </summary>
        private void visitPoints(Func<Vector3[], bool> mayHold, Action<Vector3> visit, bool inMeters = false)
        {
            IntPtr buffer = Marshal.AllocHGlobal(16);
            try
            {
                foreach (Pointcloud cloud in _clouds.ToArray())
                {
                    if (!cloud.Visible)
                        continue;
                    Func<Vector3, Vector3> frame = frameOf(cloud);
                    if (inMeters)
                    {
                        // Position picks are in metres (PickHelper): the frame without the cloud's unit scale.
                        Func<Vector3, Vector3> scaled = frame;
                        frame = p => (1.0 / cloud.unitScale()) * scaled(p);
                    }
                    // The filter takes no point, so one call reads the whole query.
                    cloud.createPointCloudQuery(new Visitor(box => mayHold(corners(box, frame)), p => visit(frame(p))), -1, 0).readPoints(buffer, 1);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>Maps the cloud's local coordinates to the renderer's frame.</summary>
        private Func<Vector3, Vector3> frameOf(Pointcloud cloud)
        {
            System.Numerics.Matrix4x4 m = cloud.Matrix * _modelMatrix;
            double s = cloud.unitScale();
            Vector3 t = cloud.Translation;
            return p =>
            {
                p = s * p + t;
                return new Vector3(
                    p.X * m.M11 + p.Y * m.M21 + p.Z * m.M31 + m.M41,
                    p.X * m.M12 + p.Y * m.M22 + p.Z * m.M32 + m.M42,
                    p.X * m.M13 + p.Y * m.M23 + p.Z * m.M33 + m.M43);
            };
        }

        private static Vector3[] corners(BoundingBox box, Func<Vector3, Vector3> frame)
        {
            var result = new Vector3[8];
            for (int i = 0; i < 8; i++)
                result[i] = frame(new Vector3((i & 4) != 0 ? box.mMax.X : box.mMin.X, (i & 2) != 0 ? box.mMax.Y : box.mMin.Y, (i & 1) != 0 ? box.mMax.Z : box.mMin.Z));
            return result;
        }

        private static bool overlaps(Vector3[] cell, BoundingBox box)
        {
            Vector3 lo = cell[0], hi = cell[0];
            foreach (Vector3 p in cell)
            {
                lo = min(lo, p);
                hi = max(hi, p);
            }
            return lo.X <= box.mMax.X && hi.X >= box.mMin.X && lo.Y <= box.mMax.Y && hi.Y >= box.mMin.Y && lo.Z <= box.mMax.Z && hi.Z >= box.mMin.Z;
        }

        private static Vector3 min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z));

        private static Vector3 max(Vector3 a, Vector3 b) => new Vector3(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z));

        /// <summary>A query filter that hands every point of the cells it lets through to a visitor and takes none.</summary>
        private class Visitor : IPointFilter
        {
            private readonly Func<BoundingBox, bool> _mayHold;
            private readonly Action<Vector3> _visit;

            internal Visitor(Func<BoundingBox, bool> mayHold, Action<Vector3> visit)
            {
                _mayHold = mayHold;
                _visit = visit;
            }

            public CellTestResult TestCell(BoundingBox box) => _mayHold(box) ? CellTestResult.V_UNKNOWN : CellTestResult.V_CONFLICT;

            public bool TestPoint(Vector3 pos)
            {
                _visit(pos);
                return false;
            }
        }
    }

    /// <summary>Draws a panorama.</summary>
    public class PanoRenderer : RendererBase
    {
        private PanoramaLoader _loader;
        private Task _loading;
        private byte[] _colors;
        private ushort[] _depths;
        private int _chunkPosition;

        public PanoRenderer(PanoramaLoader loader)
        {
            setPanoramaLoader(loader);
        }

        public void setPanoramaLoader(PanoramaLoader loader)
        {
            stopAsyncLoading();
            _loader = loader;
            _loading = null;
            _colors = null;
            _depths = null;
            _chunkPosition = 0;
            changed();
        }

        /// <summary>Starts reading the panorama's image and depths in the background.</summary>
        public override void startAsyncLoading()
        {
            if (_loading == null && _loader != null)
                _loading = Task.Run(load);
        }

        /// <summary>Waits until the panorama in reading is read.</summary>
        public override void stopAsyncLoading()
        {
            _loading?.ContinueWith(_ => { }).Wait();
        }

        private void load()
        {
            _colors = _loader.readColors();
            _depths = _loader.readDepths();
            changed();
        }

        /// <summary>
        /// Writes up to maxCount 16-byte points (float x, y, z; byte r, g, b, a) of the panorama to buffer; 0 when all are
        /// handed out. One point per pixel, row by row: at its depth along its ray in the panorama's frame (centre at the
        /// origin, metres), coloured as the pixel; a pixel without depth lies at x = float.MaxValue.
        /// </summary>
        public int getNextPointChunk(IntPtr buffer, int maxCount)
        {
            startAsyncLoading();
            _loading.GetAwaiter().GetResult();
            int width = _loader.Width, height = _loader.Height;
            int count = Math.Max(0, Math.Min(maxCount, width * height - _chunkPosition));
            var records = new byte[count * 16];
            for (int i = 0; i < count; i++)
            {
                int k = _chunkPosition + i;
                double depth = (_depths?[k] ?? 0) / 1000.0;
                double azimuth = Math.PI - 2 * Math.PI * (k % width + 0.5) / width;
                double elevation = Math.PI / 2 - Math.PI * (k / width + 0.5) / height;
                float x = depth > 0 ? (float)(depth * Math.Cos(elevation) * Math.Cos(azimuth)) : float.MaxValue;
                float y = (float)(depth * Math.Cos(elevation) * Math.Sin(azimuth));
                float z = (float)(depth * Math.Sin(elevation));
                int at = i * 16;
                BitConverter.TryWriteBytes(records.AsSpan(at), x);
                BitConverter.TryWriteBytes(records.AsSpan(at + 4), y);
                BitConverter.TryWriteBytes(records.AsSpan(at + 8), z);
                records[at + 12] = _colors[k * 4 + 2];
                records[at + 13] = _colors[k * 4 + 1];
                records[at + 14] = _colors[k * 4];
                records[at + 15] = _colors[k * 4 + 3];
            }
            Marshal.Copy(records, 0, buffer, records.Length);
            _chunkPosition += count;
            return count;
        }

        /// <summary>Starts getNextPointChunk over from the first point.</summary>
        public void resetPointChunkPosition()
        {
            _chunkPosition = 0;
        }
    }
}
