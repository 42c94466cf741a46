// Stand-in for the native point-cloud engine (CLI): its client of PointShare Plus servers.
// No server is asked: a local folder named by the environment variable QUABEVEL_PSP_DIR stands for it.
//   organizations.json              [{ "Id", "Name" }]
//   teams.json                      [{ "Id", "Name", "OrgId" }]
//   projects.json                   [{ "Id", "Name", "OrgId", "TeamId" }]
//   datasets.json                   [{ "Id", "Name", "ProjectId", "CreatedDate", "NumberOfPoints", "Status", "State" }]
//   <projectId>/<datasetId>/        the dataset's Potree 2.0 point cloud (metadata.json, hierarchy.bin, octree.bin)
//   <projectId>/<datasetId>.json    the dataset's metadata as the server gives it ({ "boundsConforming": [6 numbers], ... })
// A missing list file lists nothing. Signing in goes through the sign-in registry: a server it has no provider for
// (every one) takes any user. Without the folder every call fails as a server out of reach does.
using System;
using System.Collections.Generic;
using System.IO;

namespace CLI.PointSharePlus
{
    public enum RequestResult
    {
        Success,
        ConnectionError,
    }

    /// <summary>Why a request was refused.</summary>
    public enum RequestError
    {
        None,
        Unknown,
        InvalidLicense,
        DownloadSlow,
        InvalidLoginCredentials,
        UserInactive,
        AccessDenied,
        InvalidLoginToken,
        InvalidValidationBody,
        UserNameMissing,
        UserNameInvalidFormat,
        PasswordMissing,
        DatasetStatus,
        InvalidDataRange,
        OrganizationNotFound,
        ProjectNotFound,
        NoDatasetPermission,
        InternalServerError,
    }

    /// <summary>Status of a dataset's upload.</summary>
    public enum Status
    {
        Final,
    }

    /// <summary>Processing state of a dataset.</summary>
    public enum State
    {
        PROCESSED,
    }

    /// <summary>A client of one PointShare Plus server.</summary>
    public class PSPRemoteApi
    {
        /// <summary>The environment variable naming the folder that stands for the server.</summary>
        public const string FolderVariable = "QUABEVEL_PSP_DIR";

        private readonly string _serverUrl;
        private readonly string _folder;
        private LoginData _loginData;

        public PSPRemoteApi(string serverUrl)
        {
            _serverUrl = serverUrl;
            _folder = ServerFolder.fromEnvironment(FolderVariable);
        }

        /// <summary>Signs in; false with the reason in error if that fails.</summary>
        public bool login(string user, string password, ref RequestError error)
        {
            if (_folder == null)
            {
                error = RequestError.Unknown;
                return false;
            }
            OIDCAuthorizationClient client = new OIDCAuthorizationRegistry().findClient(_serverUrl);
            if (client != null && client.checkLoginStatus() != LoginStatus.OKAY)
            {
                error = RequestError.InvalidLoginCredentials;
                return false;
            }
            error = RequestError.None;
            _loginData = new LoginData();
            return true;
        }

        public LoginData loginData()
        {
            return _loginData;
        }

        /// <summary>Adds the user's organisations to the list.</summary>
        public RequestResult listOrganizations(List<Organization> organizations)
        {
            return list("organizations.json", organizations, null);
        }

        public RequestResult listTeams(string organizationId, List<Team> teams)
        {
            return list("teams.json", teams, e => ServerFolder.text(e, "OrgId") == (organizationId ?? ""));
        }

        public RequestResult listProjects(string organizationId, string teamId, List<Project> projects)
        {
            return list("projects.json", projects, e => ServerFolder.text(e, "OrgId") == (organizationId ?? "") && ServerFolder.text(e, "TeamId") == (teamId ?? ""));
        }

        public RequestResult listDatasets(string projectId, List<Dataset> datasets)
        {
            return list("datasets.json", datasets, e => ServerFolder.text(e, "ProjectId") == projectId);
        }

        /// <summary>The dataset's metadata (EPT-shaped JSON with boundsConforming).</summary>
        public RequestResult getMetadataJson(string projectId, string datasetId, ref string json)
        {
            string path = _folder == null ? null : Path.Combine(_folder, projectId, datasetId + ".json");
            if (path == null || !File.Exists(path))
                return RequestResult.ConnectionError;
            json = File.ReadAllText(path);
            return RequestResult.Success;
        }

        /// <summary>Where the dataset's point cloud is (a folder); null without the server's folder.</summary>
        public Location httpLocation(string projectId, string datasetId)
        {
            return _folder == null ? null : new PoTree2FileSystemLocation(Path.Combine(_folder, projectId, datasetId));
        }

        private RequestResult list<T>(string fileName, List<T> items, Func<System.Text.Json.JsonElement, bool> take)
        {
            if (_folder == null)
                return RequestResult.ConnectionError;
            items.AddRange(ServerFolder.readList<T>(Path.Combine(_folder, fileName), take));
            return RequestResult.Success;
        }
    }

    /// <summary>The signed-in session.</summary>
    public class LoginData
    {
    }

    public class Organization
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class Team
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class Project
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string OrgId { get; set; }
    }

    public class Dataset
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public DateTime CreatedDate { get; set; }
        public long NumberOfPoints { get; set; }
        public Status Status { get; set; }
        public State State { get; set; }
    }
}
