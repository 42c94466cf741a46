// Stand-in for the native point-cloud engine (CLI): the colour ramp images of the distance colour maps.
// Each map is a piecewise-linear ramp through a few key colours of the named map. Along the row, distances run from
// minDistance to maxDistance; the pass/fail and warn bounds split them into bands: distances inside the warn bounds
// have the map's colour, those between the warn and pass/fail bounds three quarters of it, those outside the pass/fail
// bounds half of it (darker). Tick marks are black pixels at the ticks' distances.
using System;

namespace CLI
{
    public static class ColorMapImageGenerator
    {
        // Key colours (R, G, B) spread evenly from 0 to 1.
        private static readonly byte[][] _viridis = { new byte[] { 68, 1, 84 }, new byte[] { 59, 82, 139 }, new byte[] { 33, 145, 140 }, new byte[] { 94, 201, 98 }, new byte[] { 253, 231, 37 } };
        private static readonly byte[][] _turbo = { new byte[] { 48, 18, 59 }, new byte[] { 70, 134, 251 }, new byte[] { 27, 229, 181 }, new byte[] { 164, 252, 60 }, new byte[] { 251, 185, 56 }, new byte[] { 228, 70, 10 }, new byte[] { 122, 4, 3 } };
        private static readonly byte[][] _heat = { new byte[] { 0, 0, 0 }, new byte[] { 255, 0, 0 }, new byte[] { 255, 255, 0 }, new byte[] { 255, 255, 255 } };

        /// <summary>One row of pixelWidth BGRA32 pixels: the colour map from minDistance to maxDistance, with the pass/fail and warn bands and tick marks at ticks; flip reverses it.</summary>
        public static byte[] Generate(ColorMap map, int pixelWidth, float minDistance, float maxDistance,
                                      float minDistancePassFail, float maxDistancePassFail,
                                      float minDistanceWarn, float maxDistanceWarn, bool flip, float[] ticks)
        {
            byte[][] keys = map == ColorMap.Turbo ? _turbo : map == ColorMap.Heat ? _heat : _viridis;
            double range = maxDistance - minDistance;
            var row = new byte[pixelWidth * 4];
            for (int i = 0; i < pixelWidth; i++)
            {
                double t = (i + 0.5) / pixelWidth;
                double d = minDistance + t * range;
                double shade = d < minDistancePassFail || d > maxDistancePassFail ? 0.5 : d < minDistanceWarn || d > maxDistanceWarn ? 0.75 : 1.0;
                double k = t * (keys.Length - 1);
                int lo = Math.Min((int)k, keys.Length - 2);
                double f = k - lo;
                int at = (flip ? pixelWidth - 1 - i : i) * 4;
                for (int c = 0; c < 3; c++)
                    row[at + 2 - c] = (byte)Math.Round(shade * (keys[lo][c] + f * (keys[lo + 1][c] - keys[lo][c])));
                row[at + 3] = 255;
            }
            foreach (float tick in ticks ?? Array.Empty<float>())
            {
                if (pixelWidth == 0 || range <= 0 || tick < minDistance || tick > maxDistance)
                    continue;
                int i = Math.Min((int)((tick - minDistance) / range * pixelWidth), pixelWidth - 1);
                int at = (flip ? pixelWidth - 1 - i : i) * 4;
                row[at] = row[at + 1] = row[at + 2] = 0;
            }
            return row;
        }
    }
}
