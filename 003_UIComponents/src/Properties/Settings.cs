using System.IO;
using Newtonsoft.Json;
using Quabevel;

namespace UIComponents.Properties
{
    /// <summary>The user settings of the point-cloud browser and the Revit add-in, kept as JSON in EnvConfig.SettingsFilePath.</summary>
    public class Settings
    {
        private static Settings _default;

        /// <summary>
        /// Loaded from the file on first access and kept for the whole process. Save writes this
        /// instance back, and later edits to the file are not read again.
        /// </summary>
        public static Settings Default => _default ??= Load();

        /// <summary>The single folder of older versions, migrated to a local source.</summary>
        public string PointCloudsPath { get; set; } = "";
        public string LastSelectedSource { get; set; } = "";
        public bool ShowPCAsTiles { get; set; } = true;
        public bool SortPCByDate { get; set; }
        public string FileLogPath { get; set; } = "";
        /// <summary>A CLI.LogLevel.</summary>
        public int FileLogLevel { get; set; } = (int)CLI.LogLevel.Warn;
        public bool FileLogEnabled { get; set; } = true;
        public bool DialogRemoveFailedDoNotShow { get; set; }
        /// <summary>The converter's working folder for intermediates.</summary>
        public string ProcessingPath { get; set; } = "";
        public int RevitPointCloudQueryApiSupport { get; set; }
        public int RevitPointCloudQueryMaxLevel { get; set; } = -1;
        public float RevitPointCloudQuerySpacing { get; set; }
        /// <summary>Far clipping distance of panorama views, in metres.</summary>
        public double RevitPanoFarPlane { get; set; } = 100;
        public float RevitFitPlaneInlierThreshold { get; set; } = 0.01f;
        public uint RevitFitPlaneWindowSize { get; set; } = 15;

        private static Settings Load()
        {
            // A missing file, or one holding a JSON null, yields the defaults. Malformed JSON
            // throws.
            if (!File.Exists(EnvConfig.SettingsFilePath))
                return new Settings();
            return JsonConvert.DeserializeObject<Settings>(File.ReadAllText(EnvConfig.SettingsFilePath)) ?? new Settings();
        }

        public void Save()
        {
            // Creates the folder so the first save succeeds. It does nothing when the folder
            // already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(EnvConfig.SettingsFilePath));
            File.WriteAllText(EnvConfig.SettingsFilePath, JsonConvert.SerializeObject(this, Formatting.Indented));
        }
    }
}
