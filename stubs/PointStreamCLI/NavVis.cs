// Stand-in for the native point-cloud engine (CLI): its client of NavVis IVION servers.
// No instance is asked: a local folder named by the environment variable QUABEVEL_IVION_DIR stands for every instance URL.
//   sites.json                       [{ "Id", "Name", "ImageFilename", "MapTilesUrlScheme", "Location": { "Latitude", "Longitude" } }]
//   <siteId>/datasets.json           [{ "Id", "Name", "Title", "BoundingBox": { "mMin": { "X", "Y", "Z" }, "mMax": {...} },
//                                      "ReferenceSystemId", "PointCloudType" ("POTREE2"), "IsEPanoDataset", "SiteModelEntityIds": [...],
//                                      "LocalToSite", "LocalToGlobal" (optional, 16 numbers row by row; identity if absent) }]
//   <siteId>/sitemodel.json          [{ "Id", "Type" ("building", "floor", "room"), "Name", "Children": [...] }]
//   <siteId>/images.json             [{ "Id", "DatasetId", "FileId", "FilePath" (a panorama .json, relative to the site folder),
//                                      "DatasetLocation": { "X", "Y", "Z" }, "DatasetOrientation": { "X", "Y", "Z", "W" } }]
//   <siteId>/<ImageFilename>         the site's picture (optional)
//   <siteId>/<datasetName>/          the dataset's Potree 2.0 point cloud; its visibility octree, if any, in visibility/ below it
// A missing list file lists nothing. Signing in goes through the sign-in registry: an instance it has no provider for
// (every one) is public. Without the folder no URL is an IVION instance, nobody can sign in and the lists are empty.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CLI.NavVis.Ivion
{
    public enum ValidateInstanceUrlResult
    {
        Success,
        NotAnIvionInstance,
        NotCompatibleVersion,
    }

    /// <summary>A client of one NavVis IVION instance.</summary>
    public class IvionApi
    {
        /// <summary>The environment variable naming the folder that stands for the instance.</summary>
        public const string FolderVariable = "QUABEVEL_IVION_DIR";

        private readonly string _folder;
        private readonly OIDCAuthorizationClient _client;
        private UserCredentials _credentials;

        public IvionApi(string instanceUrl)
        {
            _folder = ServerFolder.fromEnvironment(FolderVariable);
            _client = new OIDCAuthorizationRegistry().findClient(instanceUrl);
        }

        /// <summary>Whether url is a NavVis IVION instance this client can work with.</summary>
        public static ValidateInstanceUrlResult validateInstanceUrl(string url)
        {
            return ServerFolder.fromEnvironment(FolderVariable) != null && Uri.TryCreate(url, UriKind.Absolute, out _)
                ? ValidateInstanceUrlResult.Success : ValidateInstanceUrlResult.NotAnIvionInstance;
        }

        /// <summary>Signs in through the browser; false if that fails or times out.</summary>
        public bool loginBrowser(string appName, int timeoutSec)
        {
            if (!isLoginAuthorized())
                return false;
            requestUserCredentials();
            return true;
        }

        /// <summary>The page a user signs in on: the provider's, or the folder itself where no sign-in is needed.</summary>
        public Uri requestLoginUrl(string productName)
        {
            if (_client != null)
                return new Uri(_client.getLoginUrl());
            return _folder == null ? null : new Uri(_folder);
        }

        /// <summary>True once the sign-in requested by requestLoginUrl has been granted.</summary>
        public bool isLoginAuthorized()
        {
            return _folder != null && (_client == null || _client.checkLoginStatus() == LoginStatus.OKAY);
        }

        /// <summary>Fetches the signed-in user's credentials.</summary>
        public void requestUserCredentials()
        {
            _credentials = new UserCredentials { Principal = new UserPrincipal { UserName = _client == null ? "(Public)" : _client.Name } };
        }

        public UserCredentials userCredentials()
        {
            return _credentials;
        }

        /// <summary>True if the instance can be read without signing in.</summary>
        public bool isPublicAccessible()
        {
            return _folder != null && _client == null;
        }

        public List<Site> listSites()
        {
            return ServerFolder.readList<Site>(path("sites.json"), null);
        }

        /// <summary>The URL of a site's image, or "" if it has none.</summary>
        public string siteImageUrl(ulong siteId, string imageFilename)
        {
            string image = string.IsNullOrEmpty(imageFilename) ? null : path(siteId.ToString(), imageFilename);
            return image != null && File.Exists(image) ? new Uri(image).AbsoluteUri : "";
        }

        public List<Dataset> listDatasets(ulong siteId)
        {
            return ServerFolder.readList<Dataset>(path(siteId.ToString(), "datasets.json"), null);
        }

        /// <summary>The site's buildings, floors and rooms.</summary>
        public List<SiteModelElement> getSiteModel(ulong siteId)
        {
            return ServerFolder.readList<SiteModelElement>(path(siteId.ToString(), "sitemodel.json"), null);
        }

        public Matrix44 localToSiteTrafo(ulong siteId, ulong referenceSystemId)
        {
            return trafo(siteId, referenceSystemId, "LocalToSite");
        }

        public Matrix44 localToGlobalTrafo(ulong siteId, ulong referenceSystemId)
        {
            return trafo(siteId, referenceSystemId, "LocalToGlobal");
        }

        /// <summary>The panorama images of a site, all of them or those the filter takes; FilePath is the full path of each image's panorama .json.</summary>
        public List<ImageInfo> listImages(ulong siteId, ImageFilter filter = null)
        {
            string site = path(siteId.ToString());
            List<ImageInfo> images = ServerFolder.readList<ImageInfo>(path(siteId.ToString(), "images.json"),
                e => filter?.EntityIds == null || filter.EntityIds.Any(id => id.ToString() == ServerFolder.text(e, "DatasetId")));
            var taken = new List<ImageInfo>();
            foreach (ImageInfo image in images)
            {
                if (filter?.Spacing > 0 && taken.Any(t => (t.DatasetLocation - image.DatasetLocation).Length() < filter.Spacing))
                    continue;
                image.FilePath = Path.Combine(site, image.FilePath);
                taken.Add(image);
            }
            return taken;
        }

        /// <summary>The loader of a site's panorama image, or null if the site has no such image.</summary>
        public PanoramaLoader panoramaLoader(ulong siteId, ulong imageId)
        {
            ImageInfo image = listImages(siteId).FirstOrDefault(i => i.Id == imageId);
            return image == null ? null : new PanoramaLoader(image.FilePath);
        }

        /// <summary>Where a dataset's point cloud is.</summary>
        public PoTree2NavVisLocation httpsLocation(ulong siteId, string datasetName)
        {
            return new PoTree2NavVisLocation(this, siteId, datasetName);
        }

        public bool hasVisibilityOctree(ulong siteId, string datasetName)
        {
            return _folder != null && visibilityHttpsLocation(siteId, datasetName).exists();
        }

        /// <summary>Where a dataset's visibility octree is.</summary>
        public PoTree2FileSystemLocation visibilityHttpsLocation(ulong siteId, string datasetName)
        {
            return new PoTree2FileSystemLocation(Path.Combine(datasetFolder(siteId, datasetName), "visibility"));
        }

        /// <summary>The folder of a dataset's point cloud.</summary>
        internal string datasetFolder(ulong siteId, string datasetName)
        {
            return path(siteId.ToString(), datasetName) ?? throw new InvalidOperationException(FolderVariable + " names no folder standing for the IVION instance");
        }

        /// <summary>The file or folder below the instance's folder; null without the folder.</summary>
        private string path(params string[] parts)
        {
            return _folder == null ? null : Path.Combine(new[] { _folder }.Concat(parts).ToArray());
        }

        private Matrix44 trafo(ulong siteId, ulong referenceSystemId, string name)
        {
            foreach (JsonElement dataset in ServerFolder.readList<JsonElement>(path(siteId.ToString(), "datasets.json"), null))
            {
                if (ServerFolder.text(dataset, "ReferenceSystemId") == referenceSystemId.ToString() && dataset.TryGetProperty(name, out JsonElement m))
                {
                    double[] v = m.EnumerateArray().Select(e => e.GetDouble()).ToArray();
                    return new Matrix44(v[0], v[1], v[2], v[3], v[4], v[5], v[6], v[7], v[8], v[9], v[10], v[11], v[12], v[13], v[14], v[15]);
                }
            }
            return Matrix44.Identity;
        }
    }

    public class UserPrincipal
    {
        public string UserName { get; set; }
    }

    public class UserCredentials
    {
        public UserPrincipal Principal { get; set; }
    }

    /// <summary>A geographic position in degrees.</summary>
    public class GeoLocation
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class Site
    {
        public ulong Id { get; set; }
        public string Name { get; set; }
        public string ImageFilename { get; set; } = "";
        /// <summary>Map tile URL with ${x}, ${y} and ${z} placeholders.</summary>
        public string MapTilesUrlScheme { get; set; } = "";
        public GeoLocation Location { get; set; } = new GeoLocation();
    }

    public class Dataset
    {
        public ulong Id { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public BoundingBox BoundingBox { get; set; }
        public ulong ReferenceSystemId { get; set; }
        /// <summary>"POTREE2" for a Potree 2.0 point cloud.</summary>
        public string PointCloudType { get; set; }
        public bool IsEPanoDataset { get; set; }
        public List<ulong> SiteModelEntityIds { get; set; } = new List<ulong>();
    }

    /// <summary>A building, floor or room of a site.</summary>
    public class SiteModelElement
    {
        public ulong Id { get; set; }
        public string Type { get; set; } = "";
        public string Name { get; set; }
        public List<SiteModelElement> Children { get; set; } = new List<SiteModelElement>();
    }

    /// <summary>A panorama image of a site.</summary>
    public class ImageInfo
    {
        public ulong Id { get; set; }
        public string FileId { get; set; }
        public string FilePath { get; set; }
        public Vector3 DatasetLocation { get; set; }
        public Quaternion DatasetOrientation { get; set; }
    }

    /// <summary>Which panorama images listImages returns.</summary>
    public class ImageFilter
    {
        public List<ulong> EntityIds { get; }
        public double? Spacing { get; private set; }
        public bool? Hidden { get; private set; }
        public bool? HideOverlappingData { get; private set; }

        /// <summary>Images of the given datasets.</summary>
        public ImageFilter(List<ulong> entityIds)
        {
            EntityIds = entityIds;
        }

        /// <summary>Images at least spacing metres apart.</summary>
        public void addSpacing(double spacing)
        {
            Spacing = spacing;
        }

        public void addHidden(bool hidden)
        {
            Hidden = hidden;
        }

        public void addHideOverlappingData(bool hide)
        {
            HideOverlappingData = hide;
        }
    }

    /// <summary>A dataset's Potree 2.0 point cloud on an IVION instance: a folder below the instance's folder.</summary>
    public class PoTree2NavVisLocation : PoTree2FileSystemLocation
    {
        public PoTree2NavVisLocation(IvionApi api, ulong siteId, string datasetName) : base(api.datasetFolder(siteId, datasetName))
        {
        }

        /// <summary>What the cloud's metadata.json says of it.</summary>
        public PoTreeMetaData metaData()
        {
            byte[] json = readFile("metadata.json") ?? throw new FileNotFoundException("metadata.json not found at " + this);
            return PoTreeMetaData.fromMetadataJson(json);
        }
    }
}

namespace CLI
{
    /// <summary>A local folder standing for a server (IVION, PointShare Plus): JSON list files and point-cloud folders.</summary>
    internal static class ServerFolder
    {
        private static readonly JsonSerializerOptions _options = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            IncludeFields = true,
            Converters = { new JsonStringEnumConverter() },
        };

        /// <summary>The folder the environment variable names, or null if it names none that exists.</summary>
        internal static string fromEnvironment(string variable)
        {
            string folder = Environment.GetEnvironmentVariable(variable);
            return !string.IsNullOrEmpty(folder) && Directory.Exists(folder) ? Path.GetFullPath(folder) : null;
        }

        /// <summary>The items of the JSON array in the file that take accepts (all if take is null); none if there is no file.</summary>
        internal static List<T> readList<T>(string path, Func<JsonElement, bool> take)
        {
            var items = new List<T>();
            if (path == null || !File.Exists(path))
                return items;
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllBytes(path)))
            {
                foreach (JsonElement e in doc.RootElement.EnumerateArray())
                {
                    if (take == null || take(e))
                        items.Add(e.Deserialize<T>(_options));
                }
            }
            return items;
        }

        /// <summary>The member's value as text (a number as written), "" if the element has no such member.</summary>
        internal static string text(JsonElement e, string name)
        {
            if (!e.TryGetProperty(name, out JsonElement v))
                return "";
            return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
        }
    }
}
