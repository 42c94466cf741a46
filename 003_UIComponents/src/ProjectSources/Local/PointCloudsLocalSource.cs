/*
 * Finds finished point-cloud conversions on disk and adds them to a shared collection of
 * PointCloudModel entries. Each top-level folder under the base path is one candidate. A folder
 * counts only if it has metadata.json, and it is then checked for hierarchy.bin and octree.bin; an
 * optional info.json adds name, input files and conversion time. Folders with unreadable data are
 * still listed, with an error state. IsPathValid checks a base path before use, Init performs the
 * first scan, CheckNewPointCloud re-reads a single folder, and ReadPanoJsons loads the panorama
 * list of one model when asked.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CLI;
using ConverterCommunicationModels;

namespace UIComponents.ProjectSources.Local
{
    partial class PointCloudsLocalSource
    {
        public delegate void LoadedHandler();

        public event LoadedHandler OnLoaded;

        public bool IsLoaded;
        readonly string mBasePath;
        readonly ObservableCollection<PointCloudModel> mPointClouds;


        public PointCloudsLocalSource(string basePath, ObservableCollection<PointCloudModel> pointClouds)
        {
            mBasePath = basePath;
            mPointClouds = pointClouds;
            IsLoaded = false;
        }

        /// <summary>
        /// Checks in a fixed order and returns the first problem found: empty string, missing
        /// folder, unreadable folder, unwritable folder, then less than 10 GiB free on its drive.
        /// </summary>
        public static PathSourceResult IsPathValid(string basePath)
        {
            DirectoryInfo bp;
            if (basePath.Length == 0)
            {
                return PathSourceResult.Empty;
            }

            bp = new DirectoryInfo(basePath);
            if (!bp.Exists)
            {
                return PathSourceResult.NotPresent;
            }

            try
            {
                bp.EnumerateFiles();
            }
            catch (Exception)
            {
                return PathSourceResult.NotReadable;
            }

            try
            {
                // Writes a throwaway file with a random name to prove write access; DeleteOnClose
                // removes it as soon as the using block ends.
                using (File.Create(Path.Combine(basePath, Path.GetRandomFileName()), 
                    1, FileOptions.DeleteOnClose))
                {
                }
            }
            catch (Exception)
            {
                return PathSourceResult.NotWritable;
            }

            try
            {
                // Drives are matched by comparing their name to the path root, for example "C:\".
                // When no drive matches, the sequence is empty and the path counts as Valid.
                var freeSpace = DriveInfo.GetDrives()
                    .Where(drive => drive.IsReady && drive.Name == Path.GetPathRoot(basePath)).Select(drive => drive.TotalFreeSpace);
                if (freeSpace.Any() && freeSpace.First() < (long)10 * 1024 * 1024 * 1024)
                {
                    return PathSourceResult.LowMemory;
                }
            }
            catch (Exception)
            {
                // A failed free-space query does not block use of the path.
                return PathSourceResult.Valid;
            }
            
            return PathSourceResult.Valid;
        }

        public async Task Init(CancellationToken cancelled, bool sync)
        {
            // With sync false, listing the folders and reading each one run on the thread pool,
            // while the collection is only changed after each await.
            var childDirs = sync
                ? Directory.GetDirectories(mBasePath, "*", SearchOption.TopDirectoryOnly)
                : await Task.Run(() => Directory.GetDirectories(mBasePath, "*", SearchOption.TopDirectoryOnly));

            await EnumeratePointClouds(childDirs, cancelled, sync);
        }

        private async Task<bool> EnumeratePointClouds(string[] childDirs, CancellationToken cancelled, bool sync)
        {
            // Folders already present in the collection, whether from this source or from the task
            // provider, are skipped by their Location.
            var existingPaths = mPointClouds.Select(pc => pc.Location).ToHashSet();

            foreach (var d in childDirs)
            {
                if (cancelled.IsCancellationRequested)
                {
                    // A cancelled scan returns before IsLoaded is set and OnLoaded is raised.
                    return false;
                }

                if (existingPaths.Contains(d))
                {
                    continue;
                }

                var pc = new PointCloudModel();
                var success = sync
                    ? ReadFromFolder(d, pc)
                    : await Task.Run(() => ReadFromFolder(d, pc));

                if (success)
                {
                    mPointClouds.Add(pc);
                }
            }

            IsLoaded = true;
            OnLoaded?.Invoke();
            return true;
        }

        /// <summary>
        /// Returns true when the data was read or when the read failed but recorded an error, so
        /// broken folders still appear with their error. A folder without metadata.json leaves
        /// Error as it was and, for a new model, is not added. The result of reading info.json does
        /// not change the outcome.
        /// </summary>
        private bool ReadFromFolder(string d, PointCloudModel pc)
        {
            var success = ReadFromPotreeData(d, pc);
            if (success)
            {
                ReadFromInfoJson(d, pc);
            }

            return success || pc.Error != default(ConverterResult);
        }

        public void ReadPanoJsons(PointCloudModel pc, CancellationToken cancelled)
        {
            // Loading, Loaded and Empty are all treated as settled states; any other state, such
            // as Unknown after a cancelled load, starts a new load.
            if (pc.PanoState == PointCloudModel.PanoLoadState.Loading || pc.PanoState == PointCloudModel.PanoLoadState.Loaded)
            {
                return;
            }

            if (pc.PanoState == PointCloudModel.PanoLoadState.Empty)
            {
                return;
            }

            pc.PanoState = PointCloudModel.PanoLoadState.Loading;
            pc.PanoramaImages = new List<PanoramaModel>();

            var panoDir = Path.Combine(pc.Location, "panoramas");
            if (!Directory.Exists(panoDir))
            {
                pc.PanoState = PointCloudModel.PanoLoadState.Empty;
                return;
            }
            var jsons = Directory.EnumerateFiles(panoDir, "*.json");
            if (!jsons.Any())
            {
                pc.PanoState = PointCloudModel.PanoLoadState.Empty;
                return;
            }

            foreach (var orgPath in jsons)
            {
                if (cancelled.IsCancellationRequested)
                {
                    // Resetting to Unknown and clearing the list lets a later call start again
                    // from scratch.
                    pc.PanoState = PointCloudModel.PanoLoadState.Unknown;
                    pc.PanoramaImages.Clear();
                    return;
                }
                var pano = ReadPanorama(pc.Location, orgPath);
                // ReadPanorama returns a non-null error model when parsing fails, so such entries
                // are kept and count towards Loaded.
                if (pano != null) pc.PanoramaImages.Add(pano);
            }

            pc.PanoState = pc.PanoramaImages.Any() ? PointCloudModel.PanoLoadState.Loaded : PointCloudModel.PanoLoadState.Empty;
        }

        /// <summary>
        /// Rebuilds the path from the point-cloud folder and the file name alone. For example,
        /// "x/p1.json" becomes "&lt;pointCloudPath&gt;/panoramas/p1.json", and the image is looked
        /// for as p1.png, then p1.jpg. Returns null when neither image exists.
        /// </summary>
        public PanoramaModel ReadPanorama(string pointCloudPath, string orgPath)
        {
            string path;
            try
            {
                path = Path.Combine(pointCloudPath, "panoramas");
                path = Path.Combine(path, Path.GetFileName(orgPath));
            }
            catch
            {
                // If combining the paths throws, the path given by the caller is used unchanged.
                path = orgPath;
            }

            try
            {
                var imagePath = Path.ChangeExtension(path, ".png");
                if (!File.Exists(imagePath)) imagePath = Path.ChangeExtension(path, ".jpg");
                if (!File.Exists(imagePath))
                {
                    return null;
                }

                var pano = new PanoramaImage(path, true);
                return new PanoramaModel
                {
                    Name = pano.Name,
                    Id = path,
                    PointCloudLocation = pointCloudPath,
                    Location = path,
                    Width = pano.Width,
                    Height = pano.Height,
                    Position = pano.Position,
                    Rotation = pano.Rotation,
                    State = PanoramaModel.ModelState.Available
                };
            }
            catch
            {
                // Unlike the missing-image case, a parse failure still yields an entry, marked
                // Error and named after its path.
                return new PanoramaModel
                {
                    Name = path,
                    State = PanoramaModel.ModelState.Error
                };
            }
        }

        private bool ReadFromInfoJson(string d, PointCloudModel pc)
        {
            var path = Path.Combine(d, "info.json");
            if (!File.Exists(path)) return false;
            PointCloudDescription df = null;
            using (StreamReader sr = new StreamReader(path))
            {
                try
                {
                    var json = sr.ReadToEnd();
                    // A null result from the deserializer is turned into an exception so that it
                    // gets the same MetadataIncompatible handling as malformed JSON.
                    df = JsonConvert.DeserializeObject<PointCloudDescription>(json) ?? throw new JsonException("info.json is empty");
                }
                catch (Exception)
                {
                    pc.SetErrorState(ConverterResult.MetadataIncompatible);
                    return false;
                }
            }

            pc.Name = df.Name;
            pc.InputFiles = df.InputFiles;
            // Conversion time is end minus start as recorded in info.json.
            pc.ConversionTime = df.ConversionEnd - df.ConversionStart;
            return true;
        }

        private bool ReadFromPotreeData(string d, PointCloudModel pc)
        {
            var metadataPath = Path.Combine(d, "metadata.json");
            MetadataDesc mf;
            try
            {
                if (!File.Exists(metadataPath))
                {
                    //If no metadata is found, it is probably because conversion is not complete
                    return false;
                }
                // Location and the folder name are set before any parsing, so a folder that later
                // fails still shows up under its own name and path.
                pc.IsComplete = true;
                pc.Location = d;
                pc.Name = Path.GetFileName(d);
                
                var picPath = Path.Combine(d, "thumbnail.png");
                // Without a thumbnail.png in the folder, a default image packed into the
                // UIComponents assembly is used.
                pc.Pic = File.Exists(picPath) ? picPath : "pack://application:,,,/UIComponents;component/graphics/defaultthumb.png";
                using (StreamReader sr = new StreamReader(metadataPath))
                {
                    var json = sr.ReadToEnd();
                    mf = JsonConvert.DeserializeObject<MetadataDesc>(json);
                    pc.Date = Directory.GetCreationTime(d);
                }

                if (string.IsNullOrEmpty(mf.name))
                {
                    pc.SetErrorState(ConverterResult.MetadataIncompatible);
                    return false;
                }

                // The name from metadata.json replaces the folder name; info.json, read later, can
                // replace it again.
                pc.Name = mf.name;
                pc.PointCount = mf.points;
                if (mf.attributes == null)
                {
                    pc.SetErrorState(ConverterResult.MetadataIncompatible);
                    return false;
                }

                var rgbFilter = mf.attributes.Where(elem => elem.name == "rgb");
                pc.HasRGB = rgbFilter.Any();
                var intensityFilter = mf.attributes.Where(elem => elem.name == "intensity");
                pc.HasIntensity = intensityFilter.Any();

                if (!File.Exists(Path.Combine(d, "hierarchy.bin")) || !File.Exists(Path.Combine(d, "octree.bin")))
                {
                    pc.SetErrorState(ConverterResult.StorageError);
                    return false;
                }

                // The size covers only the two .bin files, not the metadata or other files in the
                // folder.
                pc.Size = new FileInfo(Path.Combine(d, "hierarchy.bin")).Length + new FileInfo(Path.Combine(d, "octree.bin")).Length;

                var pos = mf.attributes.FirstOrDefault(e => e.name == "position");
                if (pos == null)
                {
                    pc.SetErrorState(ConverterResult.MetadataIncompatible);
                    return false;
                }

                // Extent per axis is max minus min of the position attribute. For example, min
                // [0,0,0] and max [10,5,2] give 10, 5 and 2. Arrays with fewer than three values
                // throw and end in the MetadataIncompatible catch below.
                pc.Length = new Vec3
                {
                    X = pos.max[0] - pos.min[0],
                    Y = pos.max[1] - pos.min[1],
                    Z = pos.max[2] - pos.min[2]
                };
                // With no offset in the metadata, the origin stays at zero.
                pc.Origin = new Vec3();
                if (mf.offset != null)
                {
                    pc.Origin.X = mf.offset[0];
                    pc.Origin.Y = mf.offset[1];
                    pc.Origin.Z = mf.offset[2];
                }
                pc.State = PointCloudModel.ModelState.Available;
            }
            catch (Exception)
            {
                // Any exception while reading, including file access or JSON errors, is reported
                // as incompatible metadata.
                pc.SetErrorState(ConverterResult.MetadataIncompatible);
                return false;
            }
            return true;
        }


        public async Task<bool> CheckNewPointCloud(string path, bool sync)
        {
            var pc = mPointClouds.FirstOrDefault(o => o.Location == path);
            // A folder that is still being written by a running conversion is not read, and only
            // this case returns false.
            if (pc != null && pc.State == PointCloudModel.ModelState.Processing)
                return false;

            var isNewPointCloud = false;
            if (pc == null)
            {
                pc = new PointCloudModel();
                isNewPointCloud = true;
            }

            // An existing model is read again in place, so its properties update without adding a
            // second entry, while a new model is added only if the read succeeded.
            var success = sync
                ? ReadFromFolder(path, pc)
                : await Task.Run(() => ReadFromFolder(path, pc));
            
            if (success && isNewPointCloud)
            {
                mPointClouds.Add(pc);
            }
            
            return true;
        }

        public void RemovePointCloud(PointCloudModel pc)
        {
            if (!mPointClouds.Contains(pc)) return;
            // The folder is deleted from disk first; if that throws, the model stays in the
            // collection.
            Directory.Delete(pc.Location, true);
            mPointClouds.Remove(pc);
        }
    }
}
