/*
 * Plain data holders: a point cloud input with an id, a name and a list of paths, plus counts of
 * assignments available and assignments needing attention.
 */
using System.Collections.Generic;

namespace UIComponents.AssignPointClouds {
    public class PointCloudInput {
        public string Id { get; set; }
        public string Name { get; set; }
        public List<string> Paths { get; set; }
    }

    public class AssignmentStatistics {
        public int Available { get; set; }
        public int NeedAttention { get; set; }
    }
}
