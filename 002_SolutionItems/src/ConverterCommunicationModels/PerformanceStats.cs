/*
 * Reads and writes one JSON text file in the shared settings folder, and both methods swallow
 * every exception. The content is raw text that nothing here parses or checks, so a failure shows
 * only as null from the read or false from the write.
 */
using System;
using System.IO;
using Quabevel;

namespace ConverterCommunicationModels
{
    public class PerformanceStats
    {
        /// <summary>
        /// The path is built on each access. The folder is not created here, so if it is missing
        /// the write throws inside the try and returns false.
        /// </summary>
        private static string _progressFilePath => Path.Combine(EnvConfig.SettingsBase, "progressparams.json");
        public static string ReadStatsJson()
        {
            if(!File.Exists(_progressFilePath))
                return null;
            try
            {
                using (StreamReader rdr = new StreamReader(_progressFilePath))
                    return rdr.ReadToEnd();
            }
            catch (Exception)
            {
            }
            return null;
        }
        public static bool WriteStatsJson(string content)
        {
            try
            {
                // Passing false overwrites any existing file instead of appending to it.
                using (StreamWriter wtr = new StreamWriter(_progressFilePath, false))
                    wtr.Write(content);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
