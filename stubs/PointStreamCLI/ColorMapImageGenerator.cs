// Stand-in for the native point-cloud engine (CLI): the colour ramp images of the distance colour maps.
using System;

namespace CLI
{
    public static class ColorMapImageGenerator
    {
        /// <summary>One row of pixelWidth BGRA32 pixels: the colour map from minDistance to maxDistance, with the pass/fail and warn bands and tick marks at ticks; flip reverses it.</summary>
        public static byte[] Generate(ColorMap map, int pixelWidth, float minDistance, float maxDistance,
                                      float minDistancePassFail, float maxDistancePassFail,
                                      float minDistanceWarn, float maxDistanceWarn, bool flip, float[] ticks)
        {
            throw new NotImplementedException();
        }
    }
}
