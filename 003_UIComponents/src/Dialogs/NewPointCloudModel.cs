using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UIComponents.Dialogs
{
    /// <summary>A new point cloud to convert from scan files into a local source's folder.</summary>
    public class NewPointCloudModel
    {
        public string PCName { get; set; }
        /// <summary>The folder the converted point cloud goes to (the local source's folder).</summary>
        public string TargetPath { get; set; }
        /// <summary>The converter's working folder for intermediates: the processing path of the settings.</summary>
        public string TempPath { get; set; } = Properties.Settings.Default.ProcessingPath;
        /// <summary>
        /// Starts empty, so ValidFileNames works before any file is chosen.
        /// </summary>
        public List<string> FileNames { get; set; } = new List<string>();

        /// <summary>The chosen scan files that exist.</summary>
        public IEnumerable<string> ValidFileNames()
        {
            // Lazy: File.Exists runs each time the result is enumerated, so a file deleted in
            // between drops out.
            return FileNames.Where(File.Exists);
        }
    }
}
