// Stand-in for the native point-cloud engine (CLI): where point clouds are stored (folders and HTTPS URLs) and their metadata.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CLI
{
    /// <summary>Where a point cloud is stored.</summary>
    public abstract class Location
    {
        /// <summary>True if the point cloud can be found there.</summary>
        public abstract bool exists();
    }

    /// <summary>A Potree point cloud in a local folder.</summary>
    public class PoTreeFileSystemLocation : Location
    {
        public PoTreeFileSystemLocation(string folderPath)
        {
            throw new NotImplementedException();
        }

        public override bool exists()
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>A Potree 2.0 point cloud in a local folder (metadata.json, hierarchy.bin, octree.bin).</summary>
    public class PoTree2FileSystemLocation : PoTreeFileSystemLocation
    {
        public PoTree2FileSystemLocation(string folderPath) : base(folderPath)
        {
        }
    }

    /// <summary>An Entwine (EPT) point cloud in a local folder.</summary>
    public class EntwineFileSystemLocation : Location
    {
        public EntwineFileSystemLocation(string folderPath)
        {
            throw new NotImplementedException();
        }

        public override bool exists()
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>A Potree point cloud under an HTTPS URL.</summary>
    public class PoTreeHttpsLocation : Location
    {
        public PoTreeHttpsLocation(string url, OIDCAuthentication auth = null)
        {
            throw new NotImplementedException();
        }

        public override bool exists()
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>A Potree 1.x point cloud (cloud.js) under an HTTPS URL.</summary>
    public class PoTree1HttpsLocation : PoTreeHttpsLocation
    {
        public PoTree1HttpsLocation(string url, OIDCAuthentication auth) : base(url, auth)
        {
        }

        public PoTreeMetaData FetchMetaData(CancellationToken cancelled)
        {
            throw new NotImplementedException();
        }

        public Task<PoTreeMetaData> FetchMetaDataAsync(CancellationToken cancelled)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>A Potree 2.0 point cloud (metadata.json, hierarchy.bin, octree.bin) under an HTTPS URL.</summary>
    public class PoTree2HttpsLocation : PoTreeHttpsLocation
    {
        public PoTree2HttpsLocation(string url, OIDCAuthentication auth) : base(url, auth)
        {
        }

        public PoTreeMetaData FetchMetaData(CancellationToken cancelled)
        {
            throw new NotImplementedException();
        }

        public Task<PoTreeMetaData> FetchMetaDataAsync(CancellationToken cancelled)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>An Entwine (EPT) point cloud under an HTTPS URL.</summary>
    public class EntwineHttpsLocation : Location
    {
        public EntwineHttpsLocation(string url, OIDCAuthentication auth = null)
        {
            throw new NotImplementedException();
        }

        public override bool exists()
        {
            throw new NotImplementedException();
        }

        public EntwineMetaData FetchMetaData()
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>Tells from a URL which kind of point cloud it names.</summary>
    public static class LocationHelper
    {
        /// <summary>The kind of point cloud and its location string, or null if the URL names none.</summary>
        public static Tuple<LocationType, string> detectLocationTypeByUrl(string url)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>What a Potree point cloud's metadata says of it.</summary>
    public class PoTreeMetaData
    {
        public string Name { get; set; }
        public ulong Points { get; set; }
        public Vector3 Offset { get; set; }
        public BoundingBox BoundingBox { get; set; }
    }

    /// <summary>What an Entwine point cloud's ept.json says of it.</summary>
    public class EntwineMetaData
    {
        public BoundingBox BoundsConforming { get; set; }
    }
}
