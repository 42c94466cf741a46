using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using CLI;

namespace Quabevel.Tests.Revit
{
    /// <summary>
    /// A tiny Potree 2.0 cloud for tests: a cube of edge 8 at Min, spacing 2, four nodes on three levels. The root r has
    /// children r0 (octant 0) and r7 (octant 7); r7 has r72 (x lower, y upper, z lower), stored in a hierarchy chunk of
    /// its own. Each point record is position (int32 x3, scale 0.001), intensity (uint16) and rgb (uint16 x3, 16 bit).
    /// </summary>
    public static class PotreeTestData
    {
        /// <summary>
        /// Every point of a node is written with the node's colour, so a read point's colour tells
        /// which node it came from.
        /// </summary>
        public class Node
        {
            public string Name;
            public int Argb;
            /// <summary>World coordinates, metres.</summary>
            public Vector3[] Points;
        }

        /// <summary>World minimum of the cloud's cube, which is also its referencePosition().</summary>
        public static readonly Vector3 Min = new Vector3(10, 20, 30);
        /// <summary>
        /// Cube edge in metres, matching boundingBox in metadata.json: Min + 8 = (18, 28, 38).
        /// </summary>
        public const double Size = 8;

        /// <summary>The nodes breadth first, the order a query that takes everything reads them in.</summary>
        public static readonly Node[] Nodes =
        {
            new Node { Name = "r", Argb = Argb(255, 0, 0), Points = new[] { new Vector3(10.5, 20.5, 30.5), new Vector3(17.5, 27.5, 37.5), new Vector3(14, 24, 34), new Vector3(11, 27, 33) } },
            new Node { Name = "r0", Argb = Argb(0, 255, 0), Points = new[] { new Vector3(11, 21, 31), new Vector3(12, 22, 32), new Vector3(13.5, 23.5, 33.5) } },
            new Node { Name = "r7", Argb = Argb(0, 0, 255), Points = new[] { new Vector3(15, 25, 35), new Vector3(16, 26, 36), new Vector3(17, 27, 37) } },
            new Node { Name = "r72", Argb = Argb(200, 100, 50), Points = new[] { new Vector3(14.5, 26.5, 34.5), new Vector3(15.5, 27.5, 35.5) } },
        };

        /// <summary>
        /// 4 + 3 + 3 + 2 = 12, written as "points" in metadata.json.
        /// </summary>
        public static int PointCount => Nodes.Sum(n => n.Points.Length);

        /// <summary>
        /// Alpha is always 0xFF. unchecked is needed because 0xFF000000 is above int.MaxValue. For
        /// example, Argb(255, 0, 0) = 0xFFFF0000. Components outside 0..255 would spill into the
        /// neighbouring byte.
        /// </summary>
        public static int Argb(int r, int g, int b) => unchecked((int)0xFF000000) | r << 16 | g << 8 | b;

        /// <summary>Writes metadata.json, hierarchy.bin and octree.bin into folder (created if need be); returns folder.</summary>
        public static string Write(string folder)
        {
            Directory.CreateDirectory(folder);
            var octree = new MemoryStream();
            var w = new BinaryWriter(octree);
            var placed = new Dictionary<string, (long offset, long size)>();
            foreach (Node node in Nodes)
            {
                // Each node's records are contiguous, in Nodes order. The offset and byte size
                // recorded here are what the hierarchy points at.
                long start = octree.Length;
                foreach (Vector3 p in node.Points)
                {
                    // Positions are stored relative to Min (the metadata offset) in steps of the
                    // 0.001 scale. For example, 10.5 - 10 = 0.5 m gives 500.
                    w.Write((int)Math.Round((p.X - Min.X) / 0.001));
                    w.Write((int)Math.Round((p.Y - Min.Y) / 0.001));
                    w.Write((int)Math.Round((p.Z - Min.Z) / 0.001));
                    w.Write((ushort)7);
                    // Multiplying by 257 widens 8 bit to 16 bit so that 255 becomes 65535, e.g.
                    // 200 gives 51400. One record is 12 + 2 + 6 = 20 bytes, the sum of the
                    // attribute sizes.
                    w.Write((ushort)((node.Argb >> 16 & 255) * 257));
                    w.Write((ushort)((node.Argb >> 8 & 255) * 257));
                    w.Write((ushort)((node.Argb & 255) * 257));
                }
                placed[node.Name] = (start, octree.Length - start);
            }
            File.WriteAllBytes(Path.Combine(folder, "octree.bin"), octree.ToArray());

            // First chunk: r, r0, r7, then r72 as a proxy pointing at the second chunk, which holds r72 itself.
            var hierarchy = new MemoryStream();
            var h = new BinaryWriter(hierarchy);
            // A record is 1 + 1 + 4 + 8 + 8 = 22 bytes, so the four records of the first chunk
            // make the 88 bytes of firstChunkSize.
            void record(byte type, byte childMask, string name, (long offset, long size) at)
            {
                h.Write(type);
                h.Write(childMask);
                h.Write((uint)Nodes.First(n => n.Name == name).Points.Length);
                h.Write(at.offset);
                h.Write(at.size);
            }
            // Child mask bits are octant indices: r has children in octants 0 and 7.
            record(0, 1 << 0 | 1 << 7, "r", placed["r"]);
            // Type 1 marks a leaf and type 0 an inner node.
            record(1, 0, "r0", placed["r0"]);
            // Bit 2 is octant 2, the r72 child: x lower, y upper, z lower.
            record(0, 1 << 2, "r7", placed["r7"]);
            // Type 2 is a proxy. Its offset and size point into hierarchy.bin at byte 88 (4 * 22),
            // for one 22-byte record.
            record(2, 0, "r72", (4 * 22, 22));
            record(1, 0, "r72", placed["r72"]);
            File.WriteAllBytes(Path.Combine(folder, "hierarchy.bin"), hierarchy.ToArray());

            // The offset equals Min, so world = offset + stored integer * scale. Depth 2 below the
            // root gives the three levels.
            File.WriteAllText(Path.Combine(folder, "metadata.json"), @"{
  ""version"": ""2.0"", ""name"": ""tiny"", ""points"": " + PointCount + @",
  ""hierarchy"": { ""firstChunkSize"": 88, ""stepSize"": 4, ""depth"": 2 },
  ""offset"": [10, 20, 30], ""scale"": [0.001, 0.001, 0.001], ""spacing"": 2,
  ""boundingBox"": { ""min"": [10, 20, 30], ""max"": [18, 28, 38] },
  ""encoding"": ""DEFAULT"",
  ""attributes"": [
    { ""name"": ""position"", ""size"": 12, ""numElements"": 3, ""elementSize"": 4, ""type"": ""int32"" },
    { ""name"": ""intensity"", ""size"": 2, ""numElements"": 1, ""elementSize"": 2, ""type"": ""uint16"" },
    { ""name"": ""rgb"", ""size"": 6, ""numElements"": 3, ""elementSize"": 2, ""type"": ""uint16"" }
  ]
}", Encoding.UTF8);
            return folder;
        }

        /// <summary>Writes the cloud into a new temporary folder and returns its path.</summary>
        public static string WriteTemp() => Write(Path.Combine(Path.GetTempPath(), "potree-" + Guid.NewGuid().ToString("N")));

        /// <summary>The first count 16-byte records of a readPoints buffer: position (as written, world times scale) and ARGB colour.</summary>
        public static (Vector3 position, int argb)[] ReadBuffer(IntPtr buffer, int count)
        {
            // Each record is 16 bytes: three floats at 0, 4 and 8, then the ARGB int at 12.
            var points = new (Vector3, int)[count];
            for (int i = 0; i < count; i++)
            {
                IntPtr record = buffer + 16 * i;
                float x = BitConverter.Int32BitsToSingle(Marshal.ReadInt32(record, 0));
                float y = BitConverter.Int32BitsToSingle(Marshal.ReadInt32(record, 4));
                float z = BitConverter.Int32BitsToSingle(Marshal.ReadInt32(record, 8));
                points[i] = (new Vector3(x, y, z), Marshal.ReadInt32(record, 12));
            }
            return points;
        }
    }
}
