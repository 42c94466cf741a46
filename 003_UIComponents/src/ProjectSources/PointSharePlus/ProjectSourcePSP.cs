/*
 * Presents a remote point-cloud service as a project source. After login it builds a folder tree
 * of teams for the configured organization, then projects, then datasets, and fetches each level
 * only when that folder is opened. All remote calls go through a PSPRemoteApi that InitInternal
 * creates, so InitInternal must run before Login. Each call stores its outcome in
 * LastRequestResult. Dataset lists are cached per project and models per dataset id, so a model
 * fetched by id before its project folder is built is reused as the same instance when that folder
 * is filled.
 */
using CLI;
using CLI.PointSharePlus;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace UIComponents.ProjectSources.PointSharePlus
{
    //Code is in class ProjectSourcePSP as this source manages entire datasets instead of individual scans / mms / folders.
    //These datasets are parts of projects, projects being part of teams, teams belonging to organizations.
    //['PointSharePlus'] (root)
    //  - Organization 0
    //  │  - Team 0
    //  │  │  - Project 0
    //  │  │  │  - Dataset 0
    //  │  │  │  - Dataset 1
    //  │  │  │  - Dataset 2
    //  │  │  │  - ...
    //  │  │  - Project 1
    //  │  │  │  - Dataset 0
    //  │  │  │  - ...
    //  │  │  - Project 2
    //  │  │  │  - ...
    //  │  │  - ...
    //  │  - Team 1
    //  │  │  - Project 0
    //  │  │  │  - ...
    //  │  │  - Project 1
    //  │  │  │  - ...
    //  │  │  - ...
    //  │  - ...
    //  - Organization 1
    //  │  - Team 0
    //  │  │  - Project 0
    //  │  │  │  - Dataset 0
    //  │  │  │  - ...
    //  │  │  - ...
    //  │  - ...
    //  - ...
    class ProjectSourcePSP : ProjectSource, ICredentialsProjectSource
    {
        public class PSPConfig : ConfigBase {
            public string UserName { get; set; }
            public string OrgName { get; set; }
            public string OrgId { get; set; }
            public string Server { get; set; }

            /// <summary>
            /// CanAdd is always set to false in the copy instead of being copied; the four string
            /// settings are carried over.
            /// </summary>
            public override ConfigBase Copy() {
                return new PSPConfig() {
                    CanAdd = false,
                    UserName = UserName,
                    OrgName = OrgName,
                    OrgId = OrgId,
                    Server = Server
                };
            }
        }

        //Transfer object
        private struct Metadata
        {
            /// <summary>
            /// CompletePointCloud reads indices 0 to 2 as the origin and indices 3 to 5 as the
            /// opposite corner of the bounds.
            /// </summary>
            public List<double> boundsConforming { get; set; }
        }

        public override string TypeId { get { return "PointSharePlus"; } }
        public string UserName { get { return (Config as PSPConfig)?.UserName; } }
        public bool IsLoggedIn { get; private set; }
        /// <summary>
        /// The setter raises the change notification on every assignment, even when the value is
        /// unchanged, so listeners see each request outcome.
        /// </summary>
        public RequestResult LastRequestResult {
            get { return _requestResult; }
            set {
                _requestResult = value;
                NotifyPropertyChanged(nameof(LastRequestResult));
            }
        }
        /// <summary>
        /// FetchOrganizations fills this list, and SetOrganization only accepts organizations that
        /// Contains finds in it.
        /// </summary>
        public List<Organization> Organizations { get; set; }
        public LoginData LoginData { get; set; }

        private RequestResult _requestResult;
        /// <summary>
        /// Maps a project id to its dataset list. It stays null until the first successful listing,
        /// and failed listings are never stored.
        /// </summary>
        private Dictionary<string, List<Dataset>> _projectsCache;
        /// <summary>
        /// Maps a dataset id to the model FetchSingleModel created for it. BuildDatasetList moves
        /// each entry into a folder and removes it from this map.
        /// </summary>
        private Dictionary<string, PointCloudModel> _modelsCache;
        /// <summary>
        /// Created once by InitInternal from the configured server and set back to null on a hard
        /// reset, which also discards the login.
        /// </summary>
        private PSPRemoteApi _api = null;


        /// <summary>
        /// A new source starts logged out in LoginNeeded state, with only the default server set in
        /// its config.
        /// </summary>
        public ProjectSourcePSP() : base()  {
            Title = "PointSharePlus";

            Config = new PSPConfig() {
                //placeholder, only used for auth as of now.
                Server = "https://pointshareplus.com/psp"
            };
            IsLoggedIn = false;
            State = SourceState.LoginNeeded;
        }

        /// <summary>
        /// For example, UserName "user1" with OrgName "orgA" gives "user1@orgA", while a null or
        /// empty OrgName leaves just "user1".
        /// </summary>
        private void UpdateIdentifier() {
            var config = Config as PSPConfig;
            string ident = config.UserName;
            if(!string.IsNullOrEmpty(config.OrgName)) {
                ident += "@" + config.OrgName;
            }
            Identifier = ident;
        }

        /// <summary>
        /// The model argument is not inspected, so every model counts as available while logged in.
        /// </summary>
        public override bool CheckModelAvailable(PointCloudModel model) {
            return IsLoggedIn;
        }

        /// <summary>
        /// Fetches the metadata JSON and fills Origin and Length from its bounds. An exception from
        /// the request yields null with ConnectionError. Any other unsuccessful result returns pc
        /// unchanged with IsComplete still false, so a later call retries the request.
        /// </summary>
        public override async Task<PointCloudModel> CompletePointCloud(PointCloudModel pc, bool sync = false) {
            if (pc.IsComplete) return pc;

            string metadataStr = null;
            try {
                // In sync mode the request blocks the calling thread.
                if(sync) {
                    LastRequestResult = _api.getMetadataJson(pc.SiteId, pc.InternalName, ref metadataStr);
                } else {
                    //need to run async to guarantee it is definitely async with respect to the calling thread (GUI)
                    LastRequestResult = await Task.Run(() => _api.getMetadataJson(pc.SiteId, pc.InternalName, ref metadataStr));
                }
            }
            catch {
                LastRequestResult = RequestResult.ConnectionError;
                return null;
            }
            if (LastRequestResult != RequestResult.Success) return pc;

            var metadata = JsonConvert.DeserializeObject<Metadata>(metadataStr);
            // For example, bounds [1, 2, 0, 11, 7, 3] give Origin (1, 2, 0) and Length (10, 5, 3).
            pc.Length = new Vec3() {
                X = metadata.boundsConforming[3] - metadata.boundsConforming[0],
                Y = metadata.boundsConforming[4] - metadata.boundsConforming[1],
                Z = metadata.boundsConforming[5] - metadata.boundsConforming[2]
            };
            pc.Origin = new Vec3() {
                X = metadata.boundsConforming[0],
                Y = metadata.boundsConforming[1],
                Z = metadata.boundsConforming[2]
            };
            pc.IsComplete = true;

            return pc;
        }

        /// <summary>
        /// DecomposeModelId splits this "projectId,datasetId" form back into its two parts.
        /// </summary>
        public override string ConstructModelId(PointCloudModel pc) {
            return pc.SiteId + "," + pc.InternalName;
        }

        /// <summary>
        /// Splits at the first comma, so "p1,d,x" gives project "p1" and dataset "d,x". Without a
        /// comma, both outputs stay null.
        /// </summary>
        private void DecomposeModelId(string modelId, out string projectId, out string datasetName) {
            projectId = null;
            datasetName = null;
            //Extract datasetName and projectId
            int cpos = modelId.IndexOf(',');
            if (cpos == -1)
                return;
            projectId = modelId.Substring(0, cpos);
            datasetName = modelId.Substring(cpos + 1);
        }

        /// <summary>
        /// After replacing the config, the source takes CanAdd from it and rebuilds Identifier from
        /// its user and organization names.
        /// </summary>
        public override bool DeserializeConfigFromJson(JObject config) {
            Config = config.ToObject<PSPConfig>();
            if(Config != null) {
                CanAdd = Config.CanAdd;
                UpdateIdentifier();
            }
            return Config != null;
        }


        /// <summary>
        /// Lookup order: a model already in the folder tree, then the per-dataset model cache, then
        /// the project's dataset list, which is itself cached. Exceptions inside the try block, and
        /// a missing project or dataset, give null.
        /// </summary>
        public override async Task<PointCloudModel> FetchSingleModel(string modelId, CancellationToken cancelled, bool sync = false) {
            string datasetId;

            if (!IsLoggedIn) return null;

            var existing = await FindByModelId(modelId, sync);
            if (existing != null) return existing;

            string projectId;
            DecomposeModelId(modelId, out projectId, out datasetId);

            //Check if the associated dataset has been fetched already
            if (_modelsCache != null && _modelsCache.ContainsKey(datasetId)) {
                // A cached model is returned as stored, without another completion attempt.
                return _modelsCache[datasetId];
            }

            try
            {
                var datasetList = await FetchDatasets(projectId, sync);

                if (datasetList == null)
                    return null;

                var modelDataset = datasetList.FirstOrDefault(d => d.Id == datasetId);

                if (modelDataset == null) return null;

                var pc = GenerateFromDataset(modelDataset, projectId);
                if (_modelsCache == null) _modelsCache = new Dictionary<string, PointCloudModel>();
                // The model is cached before completion, so BuildDatasetList later puts this same
                // instance into the project folder instead of creating a second one.
                _modelsCache[datasetId] = pc;
                return await CompletePointCloud(pc, sync);
            }
            catch {
                return null;
            }
        }

        /// <summary>
        /// Searches only the models already placed under RootFolder and completes a match before
        /// returning it; no match gives null.
        /// </summary>
        public override async Task<PointCloudModel> FindByModelId(string modelId, bool sync = false) {
            DecomposeModelId(modelId, out string projectId, out string datasetId);
            var pc = FirstOrDefault((p) => (p.SiteId == projectId && p.InternalName == datasetId), RootFolder);
            if (pc != null) return await CompletePointCloud(pc, sync);
            return pc;
        }

        public override Location GetLocationObject(PointCloudModel model)
        {
            return _api.httpLocation(model.SiteId, model.InternalName);
        }

        /// <summary>
        /// The blocking login runs on a worker thread. On failure the error code becomes a readable
        /// message. On success the login data is kept, IsLoggedIn is set and Identifier is
        /// refreshed; State is left unchanged here.
        /// </summary>
        public async Task<(bool success, string errorMessage)> Login(string password, CancellationToken cancelled) {
            RequestError errorCode = RequestError.Unknown;
            bool loginResult = await Task.Run(() => _api.login(UserName, password, ref errorCode));

            if (!loginResult) return (false, ErrorCodeMessage(errorCode));
            var config = Config as PSPConfig;
            LoginData = _api.loginData();
            IsLoggedIn = true;
            //because the server currently doesn't return user info
            UpdateIdentifier();
            return (true, "");
        }

        /// <summary>
        /// Any error code without a case here maps to an empty string.
        /// </summary>
        private string ErrorCodeMessage(RequestError errorCode) {
            switch (errorCode) {
                case RequestError.None: return "Task failed successfully :)";
                case RequestError.Unknown: return "An unknown error occured.";
                case RequestError.InvalidLicense: return "Your license is invalid.";
                case RequestError.DownloadSlow: return "Your bandwidth is not suitable for streaming.";
                case RequestError.InvalidLoginCredentials:
                    return "Invalid login credentials. Please check the combination of user name and password.";
                case RequestError.UserInactive: return "The user associated with these credentials is inactive.";
                case RequestError.AccessDenied: return "Access to this service is disabled for this user.";
                case RequestError.InvalidLoginToken: return "The login token is invalid.";
                case RequestError.InvalidValidationBody: return "The validation body has an error.";
                case RequestError.UserNameMissing: return "Please specify an email adddress.";
                case RequestError.UserNameInvalidFormat: return "The email address has an invalid format.";
                case RequestError.PasswordMissing: return "Please specify a passwort.";
                case RequestError.DatasetStatus: return "The dataset has an invalid status.";
                case RequestError.InvalidDataRange: return "The requested data range is invalid.";
                case RequestError.OrganizationNotFound: return "The requested organization could not be found.";
                case RequestError.ProjectNotFound: return "The project could not be found.";
                case RequestError.NoDatasetPermission: return "Access to this resource is denied.";
                case RequestError.InternalServerError: return "An internal server occured.";
            }
            return "";
        }

        /// <summary>
        /// A new list is assigned before the request, so the previous organizations are discarded
        /// even when the request fails.
        /// </summary>
        public async Task<bool> FetchOrganizations(CancellationToken cancelled)
        {
            var config = Config as PSPConfig;
            Organizations = new List<Organization>();
            LastRequestResult = await Task.Run(() => _api.listOrganizations(Organizations));
            return LastRequestResult == RequestResult.Success;
        }

        /// <summary>
        /// Only successful listings are cached, so a failed project is requested again on the next
        /// call. A cache hit returns without touching LastRequestResult.
        /// </summary>
        private async Task<List<Dataset>> FetchDatasets(string projectId, bool sync) {
            if (_projectsCache != null && _projectsCache.ContainsKey(projectId)) {
                return _projectsCache[projectId];
            }
            var datasets = new List<Dataset>();
            RequestResult result;
            if (sync) {
                // The API fills the passed list in place; the list is cached only after a Success
                // result.
                result = _api.listDatasets(projectId, datasets);
            } else {
                //need to run async to guarantee it is definitely async with respect to the calling thread (GUI)
                result = await Task.Run(() => _api.listDatasets(projectId, datasets));
            }
            LastRequestResult = result;
            if (LastRequestResult != RequestResult.Success) return null;
            if (_projectsCache == null) _projectsCache = new Dictionary<string, List<Dataset>>();
            _projectsCache[projectId] = datasets;
            return datasets;
        }

        /// <summary>
        /// Passing null clears the organization to empty strings. A non-null organization that
        /// Contains does not find in Organizations throws. Either way, Identifier is refreshed from
        /// the result.
        /// </summary>
        public void SetOrganization(Organization org) {
            var config = (Config as PSPConfig);
            if (org == null) {
                config.OrgId = "";
                config.OrgName = "";
            } else {
                if(Organizations.Contains(org)) {
                    config.OrgId = org.Id;
                    config.OrgName = org.Name;
                } else {
                    throw new Exception("ProjectSourcePSP: Attempt to set invalid organization");
                }
            }
            UpdateIdentifier();
        }

        public override JObject SerializeConfigToJson() {
            return JObject.FromObject(Config);
        }

        /// <summary>
        /// Lists projects for the configured organization and the folder's team, using empty
        /// strings when either is unset, and adds one "project" child folder per kept project. The
        /// folder is marked complete only after a successful request.
        /// </summary>
        private async Task<bool> BuildProjectList(ProjectFolderModel folder, bool sync) {
            string orgId = (Config as PSPConfig).OrgId ?? "";
            string teamId = folder.StructureId ?? "";
            List<Project> projects = new List<Project>();
            if(sync) {
                LastRequestResult = _api.listProjects(orgId, teamId, projects);
            } else {
                //need to run async to guarantee it is definitely async with respect to the calling thread (GUI)
                LastRequestResult = await Task.Run(() => _api.listProjects(orgId, teamId, projects));
            }
            if (LastRequestResult != RequestResult.Success) return false;
            foreach(var project in projects) {
                // Projects from other organizations are skipped. With no organization set, orgId
                // is "", so only projects whose OrgId is "" are kept.
                if (project.OrgId != orgId) continue;
                var item = new ProjectFolderModel {
                    Name = project.Name,
                    StructureId = project.Id,
                    InternalId = "project",
                    Pic = "pack://application:,,,/UIComponents;component/graphics/projectthumb.png"
                };
                folder.Children.Add(item);
            }
            folder.IsComplete = true;
            return true;
        }

        /// <summary>
        /// Only a dataset that is both Final and PROCESSED maps to the 3D tiles state; every other
        /// combination maps to ProcessingError. IsComplete starts false so that CompletePointCloud
        /// fetches the bounds later.
        /// </summary>
        private PointCloudModel GenerateFromDataset(Dataset d, string projectId) {
            return new PointCloudModel() {
                Name = d.Name,
                InternalName = d.Id,
                SiteId = projectId,
                Date = d.CreatedDate,
                PointCount = d.NumberOfPoints,
                State = (d.Status == Status.Final && d.State == CLI.PointSharePlus.State.PROCESSED) ? PointCloudModel.ModelState._3DTiles : PointCloudModel.ModelState.ProcessingError,
                Pic = "pack://application:,,,/UIComponents;component/graphics/defaultthumb.png",
                IsComplete = false
            };
        }

        /// <summary>
        /// Builds one model per dataset under a "project" folder and marks the folder complete. The
        /// folder's StructureId serves as the project id for both the request and the models.
        /// </summary>
        private async Task<bool> BuildDatasetList(ProjectFolderModel folder, bool sync) {
            List<Dataset> datasets = await FetchDatasets(folder.StructureId, sync);

            if (LastRequestResult != RequestResult.Success)
                return false;

            foreach (var d in datasets) {
                if (_modelsCache != null && _modelsCache.ContainsKey(d.Id)) {
                    // Taking the cached instance keeps the model that FetchSingleModel already
                    // returned identical to the one shown in the folder.
                    folder.Items.Add(_modelsCache[d.Id]);
                    _modelsCache.Remove(d.Id);
                    continue;
                }
                var pc = GenerateFromDataset(d, folder.StructureId);
                folder.Items.Add(pc);
            }
            folder.IsComplete = true;
            return true;
        }

        /// <summary>
        /// Dispatches on the folder tag: "team" folders receive project folders, "project" folders
        /// receive dataset models, and other tags need no work. A false result or an exception sets
        /// the source to Error and leaves the folder incomplete.
        /// </summary>
        protected override async Task FetchFolderItemsInternal(ProjectFolderModel folder, CancellationToken cancelled, bool sync) {
            if (folder.IsComplete) return;

            bool result = false;

            try {
                if (folder.InternalId == "team") result = await BuildProjectList(folder, sync);
                else if (folder.InternalId == "project") result = await BuildDatasetList(folder, sync);
                else result = true;

                if (!result) State = SourceState.Error;
            }
            catch {
                State = SourceState.Error;
            }
        }

        /// <summary>
        /// Builds the root only when the API exists, the user is logged in and no root exists yet.
        /// Without an organization, the root itself is tagged "team", so opening it lists projects
        /// with an empty team id. With an organization, each team becomes a "team" child folder.
        /// </summary>
        protected override async Task FetchProjectFoldersInternal(CancellationToken cancelled, bool sync) {
            var config = Config as PSPConfig;
            if (_api != null && IsLoggedIn && RootFolder == null) {
                RootFolder = new ProjectFolderModel() { Name = "PointSharePlus" };
                State = SourceState.Okay;
                string orgId = config.OrgId;
                if (string.IsNullOrEmpty(orgId)) {
                    RootFolder.InternalId = "team";
                } else {
                    List<Team> teams = new List<Team>();
                    if (sync) {
                        LastRequestResult = _api.listTeams(orgId, teams);
                    } else {
                        //need to run async to guarantee it is definitely async with respect to the calling thread (GUI)
                        LastRequestResult = await Task.Run(() => _api.listTeams(orgId, teams));
                    }
                    // After a failed team request the method still continues; the root gets
                    // children only from what the API put into teams.
                    if (LastRequestResult != RequestResult.Success) {
                        State = SourceState.Error;
                    }
                    // With no teams, the root is tagged "team" so that opening it lists the
                    // organization's projects directly.
                    if (!teams.Any())
                    {
                        RootFolder.InternalId = "team";
                    }
                    foreach (var team in teams) {
                        var item = new ProjectFolderModel {
                            Name = team.Name,
                            StructureId = team.Id,
                            InternalId = "team",
                            Pic = "pack://application:,,,/UIComponents;component/graphics/teamthumb.png"
                        };
                        RootFolder.Children.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Repeated calls keep the existing API instance and only realign State with the login
        /// status.
        /// </summary>
        protected override bool InitInternal() {
            if (_api == null)
                _api = new PSPRemoteApi((Config as PSPConfig).Server);
            State = IsLoggedIn ? SourceState.Okay : SourceState.LoginNeeded;
            return true;
        }

        /// <summary>
        /// Does nothing before the API exists. Otherwise the caches and folder tree are dropped so
        /// the next fetch rebuilds them. Only a hard reset also drops the API and the login.
        /// </summary>
        protected override void ShutdownInternal(bool isHardReset)
        {
            if (_api == null) return;

            _modelsCache = null;
            _projectsCache = null;
            RootFolder = null;

            if (!isHardReset) return;

            //clears all API authentication (i.e. user will need to sign back in)
            _api = null;
            IsLoggedIn = false;
        }
        /// <summary>
        /// Change tracking is not used by this source; both hooks are empty.
        /// </summary>
        protected override void StartTrackChangesInternal() {
        }
        protected override void StopTrackChangesInternal() {
        }

        /// <summary>
        /// Matching by hint is not supported; every call reports NotFound with a null model.
        /// </summary>
        public override Task<(PointCloudModel Model, ProjectSource.ModelMatchQuality Quality)> TryMatchModel(string hint, string nameHint, CancellationToken cancelled) {
            return Task.FromResult((foundResult: (PointCloudModel)null, quality: ModelMatchQuality.NotFound));
        }
    }
}
