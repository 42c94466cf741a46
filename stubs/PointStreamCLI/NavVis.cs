// Stand-in for the native point-cloud engine (CLI): its client of NavVis IVION servers.
using System;
using System.Collections.Generic;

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
        public IvionApi(string instanceUrl)
        {
            throw new NotImplementedException();
        }

        /// <summary>Whether url is a NavVis IVION instance this client can work with.</summary>
        public static ValidateInstanceUrlResult validateInstanceUrl(string url)
        {
            throw new NotImplementedException();
        }

        /// <summary>Signs in through the browser; false if that fails or times out.</summary>
        public bool loginBrowser(string appName, int timeoutSec)
        {
            throw new NotImplementedException();
        }

        /// <summary>The page a user signs in on.</summary>
        public Uri requestLoginUrl(string productName)
        {
            throw new NotImplementedException();
        }

        /// <summary>True once the sign-in requested by requestLoginUrl has been granted.</summary>
        public bool isLoginAuthorized()
        {
            throw new NotImplementedException();
        }

        /// <summary>Fetches the signed-in user's credentials.</summary>
        public void requestUserCredentials()
        {
            throw new NotImplementedException();
        }

        public UserCredentials userCredentials()
        {
            throw new NotImplementedException();
        }

        /// <summary>True if the instance can be read without signing in.</summary>
        public bool isPublicAccessible()
        {
            throw new NotImplementedException();
        }

        public List<Site> listSites()
        {
            throw new NotImplementedException();
        }

        /// <summary>The URL of a site's image, or "" if it has none.</summary>
        public string siteImageUrl(ulong siteId, string imageFilename)
        {
            throw new NotImplementedException();
        }

        public List<Dataset> listDatasets(ulong siteId)
        {
            throw new NotImplementedException();
        }

        /// <summary>The site's buildings, floors and rooms.</summary>
        public List<SiteModelElement> getSiteModel(ulong siteId)
        {
            throw new NotImplementedException();
        }

        public Matrix44 localToSiteTrafo(ulong siteId, ulong referenceSystemId)
        {
            throw new NotImplementedException();
        }

        public Matrix44 localToGlobalTrafo(ulong siteId, ulong referenceSystemId)
        {
            throw new NotImplementedException();
        }

        /// <summary>The panorama images of a site, all of them or those the filter takes.</summary>
        public List<ImageInfo> listImages(ulong siteId, ImageFilter filter = null)
        {
            throw new NotImplementedException();
        }

        public PanoramaLoader panoramaLoader(ulong siteId, ulong imageId)
        {
            throw new NotImplementedException();
        }

        /// <summary>Where a dataset's point cloud is.</summary>
        public PoTreeHttpsLocation httpsLocation(ulong siteId, string datasetName)
        {
            throw new NotImplementedException();
        }

        public bool hasVisibilityOctree(ulong siteId, string datasetName)
        {
            throw new NotImplementedException();
        }

        /// <summary>Where a dataset's visibility octree is.</summary>
        public PoTreeHttpsLocation visibilityHttpsLocation(ulong siteId, string datasetName)
        {
            throw new NotImplementedException();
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
        public string ImageFilename { get; set; }
        /// <summary>Map tile URL with ${x}, ${y} and ${z} placeholders.</summary>
        public string MapTilesUrlScheme { get; set; }
        public GeoLocation Location { get; set; }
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
        public List<ulong> SiteModelEntityIds { get; set; }
    }

    /// <summary>A building, floor or room of a site.</summary>
    public class SiteModelElement
    {
        public ulong Id { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public List<SiteModelElement> Children { get; set; }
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

        /// <summary>Images of the given datasets or site model elements.</summary>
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

    /// <summary>A dataset's Potree 2.0 point cloud on an IVION instance.</summary>
    public class PoTree2NavVisLocation : Location
    {
        public PoTree2NavVisLocation(IvionApi api, ulong siteId, string datasetName)
        {
            throw new NotImplementedException();
        }

        public override bool exists()
        {
            throw new NotImplementedException();
        }

        public PoTreeMetaData metaData()
        {
            throw new NotImplementedException();
        }
    }
}
