namespace UIComponents
{
    // The length unit the ColorMapSelectionDialog shows distances in (the model keeps meters).
    public enum ColorMapUnits
    {
        Meters,
        Centimeters,
        Millimeters,
        Feet,
        Inches
    }

    // A distance colour map as the ColorMapControl draws it: the colour ramp, the shown distance range and the
    // pass/fail and warn bands of the tolerance analysis, in meters.
    public class ColorMapModel
    {
        public CLI.ColorMap ColorMap { get; set; } = CLI.ColorMap.Heat;
        /// <summary>
        /// The defaults form a ±1 m range, with pass/fail at two thirds and warn at one third. Warn
        /// is half of pass/fail, as ToColorMapModel builds it.
        /// </summary>
        public float MinDistance { get; set; } = -1f;
        public float MaxDistance { get; set; } = 1f;
        public float MinDistancePassFail { get; set; } = -0.6666667f;
        public float MaxDistancePassFail { get; set; } = 0.6666667f;
        public float MinDistanceWarn { get; set; } = -0.33333334f;
        public float MaxDistanceWarn { get; set; } = 0.33333334f;
        public bool IsSymmetric { get; set; } = true;
    }
}
