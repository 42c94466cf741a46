// Stand-in for the native point-cloud engine (CLI): a point cloud, its queries and the filters they ask.
//
// Points are read from Potree 2.0 clouds (the format of the local source, the HTTP source, NavVis and RenderApp), in a
// folder or over HTTP(S). The subset of the format read:
// - metadata.json: points, offset[3], scale[3], spacing, boundingBox{min[3], max[3]} (the octree's cube, world
//   coordinates), hierarchy{firstChunkSize, depth}, encoding (only "DEFAULT", i.e. uncompressed), attributes[]{name, size}.
//   A point is a record of the attributes in that order, size bytes each; of them "position" (int32 x3, world =
//   value * scale + offset) and "rgb" (uint16 x3; values above 255 are 16 bit and taken divided by 256) are read.
// - hierarchy.bin: chunks of 22-byte node records, little endian: uint8 type (0 inner, 1 leaf, 2 proxy), uint8 childMask,
//   uint32 numPoints, int64 byteOffset, int64 byteSize; breadth first from the chunk's first node, whose children follow
//   in the order of the set childMask bits. The first chunk (firstChunkSize bytes at 0) starts with the root. A proxy's
//   byteOffset/byteSize give its own chunk in hierarchy.bin, which starts with the proxy's real record.
//   Child i of a cell is its octant with x upper half if bit 2 of i is set, y bit 1, z bit 0.
// - octree.bin: a node's points are its numPoints records at byteOffset (byteSize bytes).
// A Potree 1.x (cloud.js) or Entwine (ept.json) cloud gives its box from its metadata, but its points are not read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;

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
        private readonly string _name;
        private readonly double _scale;
        private readonly Vector3 _referencePosition;
        private readonly BoundingBox _boundingBox;
        private readonly List<Location> _externalAttributeLocations = new List<Location>();
        private PoTree2Octree _octree;
        private bool _disposed;
        private float _maxPointSize = 6;

        public Pointcloud(Location location, string name, long maxPointCount, double scale)
            : this(location, Array.Empty<Location>(), name, maxPointCount, scale)
        {
        }

        /// <summary>Opens the cloud at location; scale multiplies the coordinates queries write (e.g. metres to feet).</summary>
        public Pointcloud(Location location, IEnumerable<Location> externalAttributeLocations, string name, long maxPointCount, double scale)
        {
            _name = name;
            _scale = scale;
            MaxPointCount = maxPointCount;
            if (externalAttributeLocations != null)
                _externalAttributeLocations.AddRange(externalAttributeLocations);

            BoundingBox world;
            byte[] json;
            if ((json = location.readFile("metadata.json")) != null)
            {
                _octree = new PoTree2Octree(location, json);
                world = _octree.Box;
                PointSize = (float)(_octree.Spacing / System.Math.Pow(2, _octree.Depth) * scale);
            }
            else if ((json = location.readFile("cloud.js")) != null)
                world = PoTreeMetaData.fromCloudJs(json, name).BoundingBox;
            else if ((json = location.readFile("ept.json")) != null)
                world = EntwineMetaData.fromEptJson(json).Bounds;
            else
                throw new FileNotFoundException("No Potree or Entwine point cloud at " + location);

            _referencePosition = world.mMin;
            _boundingBox = new BoundingBox(Vector3.Zero, world.mMax - world.mMin);
            Translation = scale * world.mMin;
        }

        /// <summary>How many points the renderer keeps of this cloud at most.</summary>
        internal long MaxPointCount { get; }

        /// <summary>
        /// Maps the cloud's local coordinates times unitScale(), moved by Translation, to the renderer's frame (row vectors,
        /// as System.Numerics); at first the identity.
        /// </summary>
        internal System.Numerics.Matrix4x4 Matrix { get; private set; } = System.Numerics.Matrix4x4.Identity;

        /// <summary>The translation by referencePosition() times unitScale(), kept in double until setMatrix replaces it.</summary>
        internal Vector3 Translation { get; private set; }

        /// <summary>Locations of further attributes of the same octree (e.g. a visibility octree).</summary>
        internal IReadOnlyList<Location> ExternalAttributeLocations => _externalAttributeLocations;

        /// <summary>Set by the renderer while it loads this cloud in the background.</summary>
        internal bool AsyncReloadActive { get; set; }

        public bool Visible { get; set; } = true;

        /// <summary>Colour all points are drawn in, ARGB.</summary>
        public uint UniformColor { get; set; }

        /// <summary>Point size in unit-scaled world units: at first the spacing of the cloud's finest level.</summary>
        public float PointSize { get; internal set; }

        public float OctreeNodePriorityThreshold { get; set; } = 1;

        public float TomographicContrast { internal get; set; } = 0.5f;

        public int MinOctreeLevelToKeep { internal get; set; }

        public int MaxOctreeLevelToKeep { internal get; set; } = 20;

        public string name() => _name;

        /// <summary>The cloud's box relative to referencePosition(), in metres.</summary>
        public BoundingBox boundingBox() => _boundingBox;

        /// <summary>World position the cloud's local coordinates are relative to, in metres: the minimum of the octree's cube.</summary>
        public Vector3 referencePosition() => _referencePosition;

        public double unitScale() => _scale;

        /// <summary>Largest size, in pixels, a point is drawn.</summary>
        public float maxPointSize() => _maxPointSize;

        internal void setMaxPointSize(float size) => _maxPointSize = size;

        public bool isAsyncReloadActive() => AsyncReloadActive;

        public void setMatrix(System.Numerics.Matrix4x4 matrix)
        {
            Matrix = matrix;
            Translation = Vector3.Zero;
        }

        public void addExternalAttributeLocation(Location location)
        {
            _externalAttributeLocations.Add(location);
        }

        /// <summary>Moves the cloud in the renderer's frame so srcPoint lands on dstPoint and srcDir's heading turns about Z onto dstDir's.</summary>
        public void setTranslationAndZRotationByCorrespondences(Vector3 srcPoint, Vector3 dstPoint, Vector3 srcDir, Vector3 dstDir)
        {
            double angle = System.Math.Atan2(dstDir.Y, dstDir.X) - System.Math.Atan2(srcDir.Y, srcDir.X);
            Matrix = Matrix
                * System.Numerics.Matrix4x4.CreateTranslation((float)-srcPoint.X, (float)-srcPoint.Y, (float)-srcPoint.Z)
                * System.Numerics.Matrix4x4.CreateRotationZ((float)angle)
                * System.Numerics.Matrix4x4.CreateTranslation((float)dstPoint.X, (float)dstPoint.Y, (float)dstPoint.Z);
        }

        /// <summary>A query for the points the filter takes, down to maxLevel (-1: all levels) and to point spacing minSpacing (0: no limit).</summary>
        public PointCloudQuery createPointCloudQuery(IPointFilter filter, int maxLevel, float minSpacing)
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(Pointcloud));
            return new PointCloudQuery(_octree, filter, maxLevel, minSpacing, _referencePosition, _scale);
        }

        /// <summary>Drops the octree read so far; queries made before keep theirs.</summary>
        public void Dispose()
        {
            _disposed = true;
            _octree = null;
        }
    }

    /// <summary>
    /// Reads the points a filter takes from a point cloud, breadth first from the root. A cell the filter finds outside
    /// (V_CONFLICT) is skipped with its subtree; of a cell inside (V_INSIDE) all points are taken, and its subtree with no
    /// more tests; of any other cell each point is tested, then its children. A node's children are tested once its
    /// points are all taken, also those below maxLevel, which are then not read.
    /// </summary>
    public class PointCloudQuery
    {
        private readonly PoTree2Octree _octree;
        private readonly IPointFilter _filter;
        private readonly int _maxLevel;
        private readonly float _minSpacing;
        private readonly Vector3 _referencePosition;
        private readonly double _scale;
        private readonly Queue<(OctreeNode node, bool inside)> _queue = new Queue<(OctreeNode, bool)>();
        private bool _started;
        private OctreeNode _node;
        private bool _inside;
        private Vector3[] _points;
        private int[] _colors;
        private int _next;

        internal PointCloudQuery(PoTree2Octree octree, IPointFilter filter, int maxLevel, float minSpacing, Vector3 referencePosition, double scale)
        {
            _octree = octree;
            _filter = filter;
            _maxLevel = maxLevel;
            _minSpacing = minSpacing;
            _referencePosition = referencePosition;
            _scale = scale;
        }

        /// <summary>
        /// Writes up to maxCount 16-byte points (float X, Y, Z; int ARGB colour) to buffer, in world coordinates times the
        /// cloud's scale; returns how many it wrote. The next call carries on where this one stopped; 0 when all are read.
        /// </summary>
        public int readPoints(IntPtr buffer, int maxCount)
        {
            if (_octree == null)
                return 0;
            if (!_started)
            {
                _started = true;
                enqueue(_octree.Root, false);
            }
            int count = 0;
            while (count < maxCount)
            {
                if (_node == null)
                {
                    if (_queue.Count == 0)
                        break;
                    (_node, _inside) = _queue.Dequeue();
                    _octree.load(_node);
                    _octree.readPoints(_node, out _points, out _colors);
                    _next = 0;
                }
                for (; _next < _points.Length && count < maxCount; _next++)
                {
                    if (!_inside && !_filter.TestPoint(_points[_next]))
                        continue;
                    Vector3 p = (_points[_next] + _referencePosition) * _scale;
                    IntPtr record = buffer + 16 * count++;
                    Marshal.WriteInt32(record, 0, BitConverter.SingleToInt32Bits((float)p.X));
                    Marshal.WriteInt32(record, 4, BitConverter.SingleToInt32Bits((float)p.Y));
                    Marshal.WriteInt32(record, 8, BitConverter.SingleToInt32Bits((float)p.Z));
                    Marshal.WriteInt32(record, 12, _colors[_next]);
                }
                if (_next < _points.Length)
                    break;
                foreach (OctreeNode child in _node.Children)
                {
                    if (child != null)
                        enqueue(child, _inside);
                }
                _node = null;
            }
            return count;
        }

        private void enqueue(OctreeNode node, bool parentInside)
        {
            bool inside = parentInside;
            if (!inside)
            {
                CellTestResult result = _filter.TestCell(node.Box);
                if (result == CellTestResult.V_CONFLICT)
                    return;
                inside = result == CellTestResult.V_INSIDE;
            }
            if (_maxLevel >= 0 && node.Level > _maxLevel)
                return;
            if (_minSpacing > 0 && _octree.Spacing / System.Math.Pow(2, node.Level) < _minSpacing)
                return;
            _queue.Enqueue((node, inside));
        }
    }

    /// <summary>A node of a Potree 2.0 octree.</summary>
    internal class OctreeNode
    {
        internal int Level;
        /// <summary>Relative to the cloud's referencePosition().</summary>
        internal BoundingBox Box;
        /// <summary>0 inner, 1 leaf, 2 proxy: its hierarchy chunk is not read yet.</summary>
        internal byte Type = 2;
        internal uint NumPoints;
        /// <summary>Its points in octree.bin; of a proxy, its chunk in hierarchy.bin.</summary>
        internal long ByteOffset, ByteSize;
        internal readonly OctreeNode[] Children = new OctreeNode[8];
    }

    /// <summary>The octree of a Potree 2.0 cloud, its hierarchy read chunk by chunk as queries reach it.</summary>
    internal class PoTree2Octree
    {
        private const int NodeRecordSize = 22;
        private readonly Location _location;
        private readonly Vector3 _scale;
        /// <summary>metadata offset minus the cube's minimum: stored positions to local coordinates.</summary>
        private readonly Vector3 _localOffset;
        private readonly int _bytesPerPoint;
        private readonly int _positionAt;
        private readonly int _rgbAt = -1;

        /// <summary>The octree's cube in world coordinates.</summary>
        internal readonly BoundingBox Box;
        internal readonly double Spacing;
        internal readonly int Depth;
        internal readonly OctreeNode Root;

        internal PoTree2Octree(Location location, byte[] metadataJson)
        {
            _location = location;
            using JsonDocument doc = Json.parse(metadataJson);
            JsonElement m = doc.RootElement;
            string encoding = m.TryGetProperty("encoding", out JsonElement e) ? e.GetString() : "DEFAULT";
            if (encoding != "DEFAULT")
                throw new NotSupportedException("Potree 2.0 encoding " + encoding + " is not read, only DEFAULT: " + location);
            JsonElement box = m.GetProperty("boundingBox");
            Box = new BoundingBox(Json.vector(box.GetProperty("min")), Json.vector(box.GetProperty("max")));
            _scale = Json.vector(m.GetProperty("scale"));
            _localOffset = Json.vector(m.GetProperty("offset")) - Box.mMin;
            Spacing = m.GetProperty("spacing").GetDouble();
            JsonElement hierarchy = m.GetProperty("hierarchy");
            Depth = hierarchy.TryGetProperty("depth", out JsonElement depth) ? depth.GetInt32() : 0;
            _positionAt = -1;
            foreach (JsonElement attribute in m.GetProperty("attributes").EnumerateArray())
            {
                string name = attribute.GetProperty("name").GetString();
                if (name == "position")
                    _positionAt = _bytesPerPoint;
                else if (name == "rgb")
                    _rgbAt = _bytesPerPoint;
                _bytesPerPoint += attribute.GetProperty("size").GetInt32();
            }
            if (_positionAt < 0)
                throw new InvalidDataException("metadata.json has no position attribute: " + location);
            Root = new OctreeNode { Box = new BoundingBox(Vector3.Zero, Box.mMax - Box.mMin), ByteSize = hierarchy.GetProperty("firstChunkSize").GetInt64() };
        }

        /// <summary>If node is a proxy, reads its hierarchy chunk: its own record and the nodes below it down to the next proxies.</summary>
        internal void load(OctreeNode node)
        {
            lock (this)
            {
                if (node.Type != 2)
                    return;
                byte[] chunk = read("hierarchy.bin", node.ByteOffset, node.ByteSize);
                var nodes = new List<OctreeNode> { node };
                for (int i = 0; i < nodes.Count && (i + 1) * NodeRecordSize <= chunk.Length; i++)
                {
                    OctreeNode n = nodes[i];
                    int at = i * NodeRecordSize;
                    n.Type = chunk[at];
                    byte childMask = chunk[at + 1];
                    n.NumPoints = BitConverter.ToUInt32(chunk, at + 2);
                    n.ByteOffset = BitConverter.ToInt64(chunk, at + 6);
                    n.ByteSize = BitConverter.ToInt64(chunk, at + 14);
                    if (n.Type == 2)
                        continue;
                    for (int c = 0; c < 8; c++)
                    {
                        if ((childMask & (1 << c)) == 0)
                            continue;
                        n.Children[c] = new OctreeNode { Level = n.Level + 1, Box = childBox(n.Box, c) };
                        nodes.Add(n.Children[c]);
                    }
                }
            }
        }

        /// <summary>The node's points in local coordinates and their ARGB colours (opaque white without rgb).</summary>
        internal void readPoints(OctreeNode node, out Vector3[] points, out int[] colors)
        {
            points = new Vector3[node.NumPoints];
            colors = new int[node.NumPoints];
            if (node.NumPoints == 0)
                return;
            byte[] data = read("octree.bin", node.ByteOffset, node.ByteSize);
            for (int i = 0; i < points.Length; i++)
            {
                int at = i * _bytesPerPoint;
                points[i] = new Vector3(
                    BitConverter.ToInt32(data, at + _positionAt) * _scale.X + _localOffset.X,
                    BitConverter.ToInt32(data, at + _positionAt + 4) * _scale.Y + _localOffset.Y,
                    BitConverter.ToInt32(data, at + _positionAt + 8) * _scale.Z + _localOffset.Z);
                colors[i] = _rgbAt < 0 ? unchecked((int)0xFFFFFFFF) : unchecked((int)0xFF000000)
                    | channel(data, at + _rgbAt) << 16 | channel(data, at + _rgbAt + 2) << 8 | channel(data, at + _rgbAt + 4);
            }
        }

        private static int channel(byte[] data, int at)
        {
            int value = BitConverter.ToUInt16(data, at);
            return value > 255 ? value / 256 : value;
        }

        private byte[] read(string fileName, long offset, long size)
        {
            byte[] bytes = _location.readFile(fileName, offset, size) ?? throw new FileNotFoundException(fileName + " not found at " + _location);
            if (bytes.Length < size)
                throw new InvalidDataException(fileName + " ends before byte " + (offset + size) + " at " + _location);
            return bytes;
        }

        private static BoundingBox childBox(BoundingBox box, int index)
        {
            Vector3 half = 0.5 * box.sizes();
            Vector3 min = box.mMin;
            if ((index & 4) != 0)
                min.X += half.X;
            if ((index & 2) != 0)
                min.Y += half.Y;
            if ((index & 1) != 0)
                min.Z += half.Z;
            return new BoundingBox(min, min + half);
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
