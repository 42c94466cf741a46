// Stand-in for the native point-cloud engine (CLI): where point clouds are stored (folders and HTTPS URLs) and their metadata.
// A location reads the files of its point cloud: Potree 2.0 (metadata.json, hierarchy.bin, octree.bin), Potree 1.x
// (cloud.js) or Entwine (ept.json). HTTP(S) locations fetch the same files with HttpClient (byte ranges for parts).
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace CLI
{
    /// <summary>Where a point cloud is stored.</summary>
    public abstract class Location
    {
        /// <summary>True if the point cloud can be found there.</summary>
        public abstract bool exists();

        /// <summary>size bytes of the named file from offset (size -1: to its end); null if the file is not there.</summary>
        internal virtual byte[] readFile(string fileName, long offset = 0, long size = -1)
        {
            throw new NotSupportedException(GetType().Name + " holds no point-cloud files the engine reads.");
        }
    }

    /// <summary>A Potree point cloud in a local folder: Potree 2.0 (metadata.json, hierarchy.bin, octree.bin) or 1.x (cloud.js).</summary>
    public class PoTreeFileSystemLocation : Location
    {
        private readonly string _folderPath;

        public PoTreeFileSystemLocation(string folderPath)
        {
            _folderPath = folderPath;
        }

        public override bool exists()
        {
            return isPotree2() || File.Exists(Path.Combine(_folderPath, "cloud.js"));
        }

        protected bool isPotree2()
        {
            return File.Exists(Path.Combine(_folderPath, "metadata.json")) &&
                   File.Exists(Path.Combine(_folderPath, "hierarchy.bin")) &&
                   File.Exists(Path.Combine(_folderPath, "octree.bin"));
        }

        internal override byte[] readFile(string fileName, long offset = 0, long size = -1)
        {
            return FolderFiles.read(Path.Combine(_folderPath, fileName), offset, size);
        }

        public override string ToString() => _folderPath;
    }

    /// <summary>A Potree 2.0 point cloud in a local folder (metadata.json, hierarchy.bin, octree.bin).</summary>
    public class PoTree2FileSystemLocation : PoTreeFileSystemLocation
    {
        public PoTree2FileSystemLocation(string folderPath) : base(folderPath)
        {
        }

        public override bool exists() => isPotree2();
    }

    /// <summary>An Entwine (EPT) point cloud in a local folder.</summary>
    public class EntwineFileSystemLocation : Location
    {
        private readonly string _folderPath;

        public EntwineFileSystemLocation(string folderPath)
        {
            _folderPath = folderPath;
        }

        public override bool exists() => File.Exists(Path.Combine(_folderPath, "ept.json"));

        internal override byte[] readFile(string fileName, long offset = 0, long size = -1)
        {
            return FolderFiles.read(Path.Combine(_folderPath, fileName), offset, size);
        }

        public override string ToString() => _folderPath;
    }

    /// <summary>A Potree point cloud under an HTTPS URL: Potree 2.0 (metadata.json, hierarchy.bin, octree.bin) or 1.x (cloud.js).</summary>
    public class PoTreeHttpsLocation : Location
    {
        protected readonly string _url;
        protected readonly OIDCAuthentication _auth;

        public PoTreeHttpsLocation(string url, OIDCAuthentication auth = null)
        {
            _url = url.TrimEnd('/');
            _auth = auth;
        }

        public override bool exists()
        {
            return HttpFiles.exists(_url + "/metadata.json", _auth) || HttpFiles.exists(_url + "/cloud.js", _auth);
        }

        internal override byte[] readFile(string fileName, long offset = 0, long size = -1)
        {
            return HttpFiles.readAsync(_url + "/" + fileName, _auth, offset, size, CancellationToken.None).GetAwaiter().GetResult();
        }

        protected async Task<byte[]> readWholeFileAsync(string fileName, CancellationToken cancelled)
        {
            byte[] bytes = await HttpFiles.readAsync(_url + "/" + fileName, _auth, 0, -1, cancelled).ConfigureAwait(false);
            return bytes ?? throw new FileNotFoundException(fileName + " not found under " + _url);
        }

        public override string ToString() => _url;
    }

    /// <summary>A Potree 1.x point cloud (cloud.js) under an HTTPS URL.</summary>
    public class PoTree1HttpsLocation : PoTreeHttpsLocation
    {
        public PoTree1HttpsLocation(string url, OIDCAuthentication auth) : base(url, auth)
        {
        }

        public override bool exists() => HttpFiles.exists(_url + "/cloud.js", _auth);

        public PoTreeMetaData FetchMetaData(CancellationToken cancelled)
        {
            return FetchMetaDataAsync(cancelled).GetAwaiter().GetResult();
        }

        public async Task<PoTreeMetaData> FetchMetaDataAsync(CancellationToken cancelled)
        {
            byte[] json = await readWholeFileAsync("cloud.js", cancelled).ConfigureAwait(false);
            return PoTreeMetaData.fromCloudJs(json, Uri.UnescapeDataString(_url.Substring(_url.LastIndexOf('/') + 1)));
        }
    }

    /// <summary>A Potree 2.0 point cloud (metadata.json, hierarchy.bin, octree.bin) under an HTTPS URL.</summary>
    public class PoTree2HttpsLocation : PoTreeHttpsLocation
    {
        public PoTree2HttpsLocation(string url, OIDCAuthentication auth) : base(url, auth)
        {
        }

        public override bool exists() => HttpFiles.exists(_url + "/metadata.json", _auth);

        public PoTreeMetaData FetchMetaData(CancellationToken cancelled)
        {
            return FetchMetaDataAsync(cancelled).GetAwaiter().GetResult();
        }

        public async Task<PoTreeMetaData> FetchMetaDataAsync(CancellationToken cancelled)
        {
            return PoTreeMetaData.fromMetadataJson(await readWholeFileAsync("metadata.json", cancelled).ConfigureAwait(false));
        }
    }

    /// <summary>An Entwine (EPT) point cloud under an HTTPS URL.</summary>
    public class EntwineHttpsLocation : Location
    {
        private readonly string _url;
        private readonly OIDCAuthentication _auth;

        public EntwineHttpsLocation(string url, OIDCAuthentication auth = null)
        {
            _url = url.TrimEnd('/');
            _auth = auth;
        }

        public override bool exists() => HttpFiles.exists(_url + "/ept.json", _auth);

        internal override byte[] readFile(string fileName, long offset = 0, long size = -1)
        {
            return HttpFiles.readAsync(_url + "/" + fileName, _auth, offset, size, CancellationToken.None).GetAwaiter().GetResult();
        }

        public EntwineMetaData FetchMetaData()
        {
            byte[] json = readFile("ept.json") ?? throw new FileNotFoundException("ept.json not found under " + _url);
            return EntwineMetaData.fromEptJson(json);
        }

        public override string ToString() => _url;
    }

    /// <summary>Tells from a URL which kind of point cloud it names.</summary>
    public static class LocationHelper
    {
        private static readonly (string suffix, LocationType type)[] _files =
        {
            ("/metadata.json", LocationType.PotreeV2),
            ("/hierarchy.bin", LocationType.PotreeV2),
            ("/octree.bin", LocationType.PotreeV2),
            ("/cloud.js", LocationType.PotreeV1),
            ("/ept.json", LocationType.EntwineHttps),
        };

        /// <summary>
        /// The kind of point cloud and its folder URL, or null if the URL names none (not an absolute http(s) URL).
        /// A URL ending in one of the cloud's files tells the kind by name; a folder URL is probed for metadata.json,
        /// cloud.js and ept.json. A folder where none can be read (e.g. one that needs a login first) is taken as Potree 2.0.
        /// </summary>
        public static Tuple<LocationType, string> detectLocationTypeByUrl(string url)
        {
            if (!Uri.TryCreate(url?.Trim(), UriKind.Absolute, out Uri uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                return null;
            string folder = url.Trim().TrimEnd('/');
            foreach (var (suffix, type) in _files)
            {
                if (folder.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                    return Tuple.Create(type, folder.Substring(0, folder.Length - suffix.Length));
            }
            foreach (var (suffix, type) in new[] { _files[0], _files[3], _files[4] })
            {
                if (HttpFiles.exists(folder + suffix, null))
                    return Tuple.Create(type, folder);
            }
            return Tuple.Create(LocationType.PotreeV2, folder);
        }
    }

    /// <summary>What a Potree point cloud's metadata says of it.</summary>
    public class PoTreeMetaData
    {
        public string Name { get; set; }
        public ulong Points { get; set; }
        public Vector3 Offset { get; set; }
        public BoundingBox BoundingBox { get; set; }

        /// <summary>From a Potree 2.0 metadata.json: name, points, offset, boundingBox (the octree's cube, world coordinates).</summary>
        internal static PoTreeMetaData fromMetadataJson(byte[] json)
        {
            using JsonDocument doc = Json.parse(json);
            JsonElement m = doc.RootElement;
            JsonElement box = m.GetProperty("boundingBox");
            return new PoTreeMetaData
            {
                Name = m.TryGetProperty("name", out JsonElement name) ? name.GetString() : "",
                Points = m.GetProperty("points").GetUInt64(),
                Offset = Json.vector(m.GetProperty("offset")),
                BoundingBox = new BoundingBox(Json.vector(box.GetProperty("min")), Json.vector(box.GetProperty("max"))),
            };
        }

        /// <summary>From a Potree 1.x cloud.js, which has no name (the folder's is taken) and stores points relative to its box's minimum.</summary>
        internal static PoTreeMetaData fromCloudJs(byte[] json, string name)
        {
            using JsonDocument doc = Json.parse(json);
            JsonElement m = doc.RootElement;
            JsonElement box = m.GetProperty("boundingBox");
            var min = new Vector3(box.GetProperty("lx").GetDouble(), box.GetProperty("ly").GetDouble(), box.GetProperty("lz").GetDouble());
            var max = new Vector3(box.GetProperty("ux").GetDouble(), box.GetProperty("uy").GetDouble(), box.GetProperty("uz").GetDouble());
            return new PoTreeMetaData
            {
                Name = name,
                Points = m.TryGetProperty("points", out JsonElement points) ? points.GetUInt64() : 0,
                Offset = min,
                BoundingBox = new BoundingBox(min, max),
            };
        }
    }

    /// <summary>What an Entwine point cloud's ept.json says of it.</summary>
    public class EntwineMetaData
    {
        public BoundingBox BoundsConforming { get; set; }

        /// <summary>The octree's cube (ept.json bounds).</summary>
        internal BoundingBox Bounds { get; set; }

        internal static EntwineMetaData fromEptJson(byte[] json)
        {
            using JsonDocument doc = Json.parse(json);
            JsonElement m = doc.RootElement;
            JsonElement conforming = m.GetProperty("boundsConforming"), bounds = m.GetProperty("bounds");
            return new EntwineMetaData
            {
                BoundsConforming = new BoundingBox(Json.vector(conforming), Json.vector(conforming, 3)),
                Bounds = new BoundingBox(Json.vector(bounds), Json.vector(bounds, 3)),
            };
        }
    }

    internal static class Json
    {
        /// <summary>Parses UTF-8 JSON, with or without a byte order mark.</summary>
        internal static JsonDocument parse(byte[] json)
        {
            int bom = json.Length >= 3 && json[0] == 0xEF && json[1] == 0xBB && json[2] == 0xBF ? 3 : 0;
            return JsonDocument.Parse(json.AsMemory(bom));
        }

        /// <summary>Three numbers of a JSON array from index first.</summary>
        internal static Vector3 vector(JsonElement array, int first = 0)
        {
            return new Vector3(array[first].GetDouble(), array[first + 1].GetDouble(), array[first + 2].GetDouble());
        }
    }

    /// <summary>Reads files of a local folder.</summary>
    internal static class FolderFiles
    {
        internal static byte[] read(string path, long offset, long size)
        {
            if (!File.Exists(path))
                return null;
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            long length = size < 0 ? stream.Length - offset : Math.Min(size, stream.Length - offset);
            var bytes = new byte[Math.Max(0, length)];
            stream.Position = offset;
            stream.ReadExactly(bytes);
            return bytes;
        }
    }

    /// <summary>Reads files from an HTTP(S) server, signed in with the client's bearer token if there is one.</summary>
    internal static class HttpFiles
    {
        private static readonly HttpClient _client = new HttpClient();

        private static HttpRequestMessage request(string url, OIDCAuthentication auth)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            if (!string.IsNullOrEmpty(auth?.AccessToken))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", auth.AccessToken);
            return request;
        }

        /// <summary>True if the server gives the file.</summary>
        internal static bool exists(string url, OIDCAuthentication auth)
        {
            try
            {
                using HttpRequestMessage get = request(url, auth);
                using HttpResponseMessage response = _client.Send(get, HttpCompletionOption.ResponseHeadersRead);
                return response.IsSuccessStatusCode;
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                return false;
            }
        }

        /// <summary>size bytes of the file from offset (size -1: to its end); null if the server has no such file.</summary>
        internal static async Task<byte[]> readAsync(string url, OIDCAuthentication auth, long offset, long size, CancellationToken cancelled)
        {
            if (size == 0)
                return Array.Empty<byte>();
            using HttpRequestMessage get = request(url, auth);
            if (offset > 0 || size > 0)
                get.Headers.Range = new RangeHeaderValue(offset, size > 0 ? offset + size - 1 : null);
            using HttpResponseMessage response = await _client.SendAsync(get, cancelled).ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.NotFound)
                return null;
            response.EnsureSuccessStatusCode();
            byte[] bytes = await response.Content.ReadAsByteArrayAsync(cancelled).ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.PartialContent || (offset == 0 && size < 0))
                return bytes;
            // The server sent the whole file: cut the part out.
            long length = size < 0 ? bytes.Length - offset : Math.Min(size, bytes.Length - offset);
            return bytes.AsSpan((int)offset, (int)length).ToArray();
        }
    }
}
