/*
 * Builds the dialog's choices from one fixed table of eight half-ranges in meters. Each entry
 * becomes a deviation preset labelled "± d" and a tolerance preset labelled with a pass band of d
 * and a warn band of d/2, formatted in the chosen unit. The constructor preselects the presets
 * closest to the current model's maximum distance and pass/fail limit. ToColorMapModel turns the
 * selections back into a symmetric ColorMapModel in meters.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;

namespace UIComponents
{
    // ViewModel of the ColorMapSelectionDialog: the colour ramp, a deviation range and a tolerance band to pick from.
    public partial class ColorMapSelectionDialogModel : ObservableObject
    {
        // One entry of the range lists: a distance in meters (half the symmetric range), labelled in the dialog's unit.
        public class DistancePreset
        {
            public string Name { get; set; }
            public float Distance { get; set; }
        }

        /// <summary>
        /// Half-ranges from 5 mm to 1 m; both preset lists and the preselection use this list, so
        /// its order is the dialog's order.
        /// </summary>
        private static readonly float[] Distances = { 0.005f, 0.01f, 0.02f, 0.05f, 0.1f, 0.25f, 0.5f, 1f };

        public ColorMapSelectionDialogModel(ColorMapModel current, ColorMapUnits unit, bool toggleExperimentalFeatures = false)
        {
            // A null model starts from ColorMapModel's defaults (±1 m, pass/fail ±2/3 m), which
            // preselects the 1 m deviation and the 0.5 m tolerance preset.
            current ??= new ColorMapModel();
            ShowExperimentalFeatures = toggleExperimentalFeatures;
            ColorMaps = new List<CLI.ColorMap> { CLI.ColorMap.Heat, CLI.ColorMap.Viridis, CLI.ColorMap.Turbo };
            DeviationPresets = Distances.Select(d => new DistancePreset { Name = "± " + Format(d, unit), Distance = d }).ToList();
            TolerancePresets = Distances.Select(d => new DistancePreset { Name = "± " + Format(d, unit) + " pass, ± " + Format(d / 2, unit) + " warn", Distance = d }).ToList();

            _selectedColorMap = current.ColorMap;
            // Set on the backing fields, so no change notification is raised during construction.
            _selectedDeviationPreset = Closest(DeviationPresets, current.MaxDistance);
            _selectedTolerancePreset = Closest(TolerancePresets, current.MaxDistancePassFail);
        }

        public bool ShowExperimentalFeatures { get; }
        public List<CLI.ColorMap> ColorMaps { get; }
        public List<DistancePreset> DeviationPresets { get; }
        public List<DistancePreset> TolerancePresets { get; }

        [ObservableProperty] private CLI.ColorMap _selectedColorMap;
        [ObservableProperty] private DistancePreset _selectedDeviationPreset;
        [ObservableProperty] private DistancePreset _selectedTolerancePreset;

        public ColorMapModel ToColorMapModel()
        {
            // With no deviation preset the range falls back to 1 m; with no tolerance preset the
            // pass/fail limit is two thirds of the range, so a 0.5 m range gives ±0.333 m
            // pass/fail and ±0.167 m warn.
            float range = SelectedDeviationPreset?.Distance ?? 1f;
            float passFail = SelectedTolerancePreset?.Distance ?? range * 2 / 3;
            return new ColorMapModel
            {
                ColorMap = SelectedColorMap,
                MinDistance = -range,
                MaxDistance = range,
                MinDistancePassFail = -passFail,
                MaxDistancePassFail = passFail,
                MinDistanceWarn = -passFail / 2,
                MaxDistanceWarn = passFail / 2,
                IsSymmetric = true
            };
        }

        private static DistancePreset Closest(List<DistancePreset> presets, float distance)
        {
            // Compares against the absolute value, so a limit of -0.3 picks 0.25; on a tie the
            // earlier, smaller preset wins because OrderBy is stable.
            return presets.OrderBy(p => System.Math.Abs(p.Distance - System.Math.Abs(distance))).First();
        }

        private static string Format(float meters, ColorMapUnits unit)
        {
            // Factors convert meters to the unit; for example, 0.02 m in inches is 0.02 / 0.0254 ≈
            // 0.787. Meters and any other value use factor 1.
            var (factor, suffix) = unit switch
            {
                ColorMapUnits.Centimeters => (100.0, "cm"),
                ColorMapUnits.Millimeters => (1000.0, "mm"),
                ColorMapUnits.Feet => (1 / 0.3048, "ft"),
                ColorMapUnits.Inches => (1 / 0.0254, "in"),
                _ => (1.0, "m")
            };
            // "0.###" drops trailing zeros and keeps at most three decimals, so 0.005 m shows as
            // "0.5 cm" or "5 mm", with the current culture's decimal separator.
            return (meters * factor).ToString("0.###", CultureInfo.CurrentCulture) + " " + suffix;
        }
    }
}
