using System;
using System.Threading;
using System.Threading.Tasks;

namespace UIComponents.ProjectSources
{
    /// <summary>A source the user signs in to in a browser (NavVis, OIDC-protected web servers).</summary>
    public interface IRemoteProjectSource
    {
        Uri GetLoginUrl();
        Task<bool> WaitForLogin(CancellationToken cancelled);
    }

    /// <summary>A source the user signs in to with user name and password (PointShare Plus).</summary>
    public interface ICredentialsProjectSource
    {
        string UserName { get; }
        bool IsLoggedIn { get; }
        Task<(bool success, string errorMessage)> Login(string password, CancellationToken cancelled);
    }

    /// <summary>A source that converts new scans into point clouds and can delete them (a local folder).</summary>
    public interface IExtensibleProjectSource
    {
        Task<bool> AddPointCloud(Dialogs.NewPointCloudModel newPC);
        void CancelTask(PointCloudModel pc);
        void ForceDeleteTask(PointCloudModel pc);
        void RemovePointCloud(PointCloudModel pc);
    }

    /// <summary>A source that holds panorama images along with its point clouds.</summary>
    public interface IPanoramaProvider
    {
        Task FetchPanoramas(PointCloudModel pc, CancellationToken cancelled, bool sync);
        Task<PanoramaModel> FetchSinglePanorama(PointCloudModel pc, string panoId, CancellationToken cancelled, bool sync = false);
        CLI.PanoramaLoader GetPanoLoaderObject(PanoramaModel model);
    }
}
