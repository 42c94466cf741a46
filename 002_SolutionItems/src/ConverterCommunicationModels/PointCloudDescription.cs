using System;
using System.Collections.Generic;

using ConverterCommunicationModels;

namespace ConverterCommunicationModels {
    /// <summary>
    /// Contains description of a point cloud.
    /// </summary>
    public class PointCloudDescription {
        /// <summary>
        /// Version of the description file
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// Name of the PointCloudDescription
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Input files from which a cloud is derived
        /// </summary>
        public List<string> InputFiles { get; set; }

        /// <summary>
        /// Date and time of conversion start
        /// </summary>
        public DateTime ConversionStart { get; set; }

        /// <summary>
        /// Date and time of conversion end
        /// </summary>
        public DateTime ConversionEnd { get; set; }
    }
}
