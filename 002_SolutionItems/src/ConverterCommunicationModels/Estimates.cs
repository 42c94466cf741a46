/*
 * Plain data holders: Estimates groups a time span, two space figures, a point count and point
 * attributes, and EstimatesResponse pairs them with a converter result.
 */
using System;
using CLI;

namespace ConverterCommunicationModels
{
    public class Estimates
    {
        public TimeSpan ProcessingTime;
        public ulong SpaceOnTemp;
        public ulong SpaceOnTarget;
        public ulong Points;
        public PointAttributes PointAttributes;
    }

    public class EstimatesResponse
    {
        public CLI.ConverterResult Result { get; set; }
        public Estimates Estimates { get; set; }
    }
}
