/*
 * Creates the smallest Potree 2.0 folder the tests read: metadata.json, a one-entry hierarchy.bin
 * and a two-point octree.bin. It returns the folder path so that calls can be chained.
 */
using System.IO;

namespace Quabevel.Tests.UIComponentsTests
{
    /// <summary>Writes a tiny Potree 2.0 point cloud: one leaf node with two points (int32 position, uint16 rgb).</summary>
    static class PotreeFolder
    {
        public static string Write(string dir, string name)
        {
            Directory.CreateDirectory(dir);
            // The name goes into the JSON text exactly as given.
            File.WriteAllText(Path.Combine(dir, "metadata.json"), @"{
  ""version"": ""2.0"", ""name"": """ + name + @""", ""description"": """", ""points"": 2, ""projection"": """",
  ""hierarchy"": { ""firstChunkSize"": 22, ""stepSize"": 4, ""depth"": 0 },
  ""offset"": [10, 20, 30], ""scale"": [0.001, 0.001, 0.001], ""spacing"": 1.0,
  ""boundingBox"": { ""min"": [10, 20, 30], ""max"": [12, 23, 34] },
  ""encoding"": ""DEFAULT"",
  ""attributes"": [
    { ""name"": ""position"", ""description"": """", ""size"": 12, ""numElements"": 3, ""elementSize"": 4, ""type"": ""int32"", ""min"": [10, 20, 30], ""max"": [12, 23, 34] },
    { ""name"": ""rgb"", ""description"": """", ""size"": 6, ""numElements"": 3, ""elementSize"": 2, ""type"": ""uint16"", ""min"": [0, 0, 0], ""max"": [65535, 65535, 65535] }
  ]
}");
            // One hierarchy entry is 1 + 1 + 4 + 8 + 8 = 22 bytes, matching firstChunkSize in the
            // metadata.
            using (var hierarchy = new BinaryWriter(File.Create(Path.Combine(dir, "hierarchy.bin"))))
            {
                hierarchy.Write((byte)1);   // leaf
                hierarchy.Write((byte)0);   // no children
                hierarchy.Write(2u);        // points
                hierarchy.Write(0L);        // byte offset in octree.bin
                hierarchy.Write(36L);       // byte size: 2 x 18
            }
            using (var octree = new BinaryWriter(File.Create(Path.Combine(dir, "octree.bin"))))
            {
                // Each point is 12 position bytes plus 6 color bytes. Positions are scaled by
                // 0.001 and offset, so (2000, 3000, 4000) gives (12, 23, 34), the bounding-box
                // max, and (0, 0, 0) gives the min.
                foreach (var (x, y, z, c) in new[] { (0, 0, 0, (ushort)0), (2000, 3000, 4000, (ushort)65535) })
                {
                    octree.Write(x); octree.Write(y); octree.Write(z);
                    octree.Write(c); octree.Write(c); octree.Write(c);
                }
            }
            return dir;
        }
    }
}
