using System.Collections.Generic;

namespace UIComponents.ProjectSources.Local
{
    /// <summary>The fields of a Potree 2 metadata.json that the local source reads.</summary>
    class MetadataDesc
    {
        public string name { get; set; }
        public long points { get; set; }
        /// <summary>
        /// offset and each attribute's min and max are read by index 0 to 2 as X, Y, Z.
        /// </summary>
        public double[] offset { get; set; }
        public List<Attr> attributes { get; set; }

        public class Attr
        {
            public string name { get; set; }
            public double[] min { get; set; }
            public double[] max { get; set; }
        }
    }
}
