// Stand-in for the native point-cloud engine (CLI): its client of PointShare Plus servers.
using System;
using System.Collections.Generic;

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
        public PSPRemoteApi(string serverUrl)
        {
            throw new NotImplementedException();
        }

        /// <summary>Signs in; false with the reason in error if that fails.</summary>
        public bool login(string user, string password, ref RequestError error)
        {
            throw new NotImplementedException();
        }

        public LoginData loginData()
        {
            throw new NotImplementedException();
        }

        /// <summary>Adds the user's organisations to the list.</summary>
        public RequestResult listOrganizations(List<Organization> organizations)
        {
            throw new NotImplementedException();
        }

        public RequestResult listTeams(string organizationId, List<Team> teams)
        {
            throw new NotImplementedException();
        }

        public RequestResult listProjects(string organizationId, string teamId, List<Project> projects)
        {
            throw new NotImplementedException();
        }

        public RequestResult listDatasets(string projectId, List<Dataset> datasets)
        {
            throw new NotImplementedException();
        }

        /// <summary>The dataset's metadata (EPT-shaped JSON with boundsConforming).</summary>
        public RequestResult getMetadataJson(string projectId, string datasetId, ref string json)
        {
            throw new NotImplementedException();
        }

        /// <summary>Where the dataset's point cloud is.</summary>
        public Location httpLocation(string projectId, string datasetId)
        {
            throw new NotImplementedException();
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
