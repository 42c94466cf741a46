/*
 * Point cloud source reached through HTTP(S) URLs. Models are not listed from folders but fetched
 * one at a time by URL; their metadata is read and the result is cached in a single root folder,
 * so FetchSingleModel and FindByModelId reuse it. An optional OIDC client is looked up lazily from
 * a shared registry by model id. When a client is present but not logged in, fetches and location
 * lookups set State to LoginNeeded and return null, and GetLoginUrl together with WaitForLogin
 * drive the login. GetSourceIdentifier derives the identifier that IsMatchingSource later
 * compares.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace UIComponents.ProjectSources.Http {
    internal class ProjectSourceHttp : ProjectSource, IRemoteProjectSource {
        /// <summary>
        /// Also used as the root folder name and as the fallback identifier.
        /// </summary>
        public const string TypeIdValue = "Http";
        /// <summary>
        /// Prefixed to identifiers derived from a registered OIDC client's name.
        /// </summary>
        private const string OidcIdentifierPrefix = "oidc:";

        /// <summary>
        /// Key for the OIDC client lookup; changing it drops the cached client so the next
        /// OidcClient read looks it up again.
        /// </summary>
        private string _authorizationModelId;
        private CLI.OIDCAuthorizationClient _oidcClient;

        public override string TypeId => TypeIdValue;

        /// <summary>
        /// True when no OIDC client applies, so sources without authorization count as logged in;
        /// otherwise the client's status decides.
        /// </summary>
        public bool IsLoggedIn {
            get {
                CLI.OIDCAuthorizationClient client = OidcClient;
                return client == null || client.checkLoginStatus() == CLI.LoginStatus.OKAY;
            }
        }

        private CLI.OIDCAuthorizationClient OidcClient {
            get {
                // The lookup result is cached, but a null result is not, so every read retries the
                // lookup while the id stays set.
                if (_oidcClient == null && !string.IsNullOrWhiteSpace(_authorizationModelId))
                    _oidcClient = ProjectSourcesManager.Instance.OidcAuthorizationRegistry.Value.findClient(_authorizationModelId);

                return _oidcClient;
            }
        }

        /// <summary>
        /// The model id hint seeds the authorization lookup, and a blank identifier falls back to
        /// "Http".
        /// </summary>
        public ProjectSourceHttp(string identifier = null, string modelIdHint = null) {
            RootFolder = new ProjectFolderModel { Name = TypeIdValue };
            _authorizationModelId = modelIdHint;
            Identifier = string.IsNullOrWhiteSpace(identifier) ? TypeId : identifier;
            State = SourceState.Okay;
        }

        public static string GetSourceIdentifier(string sourceId, string modelId) {
            if (!string.IsNullOrWhiteSpace(sourceId) && !string.Equals(sourceId, TypeIdValue, StringComparison.OrdinalIgnoreCase))
                return sourceId.TrimEnd('/');

            if (!string.IsNullOrWhiteSpace(modelId)) {
                CLI.OIDCAuthorizationClient client = ProjectSourcesManager.Instance.OidcAuthorizationRegistry.Value.findClient(modelId);
                if (client != null)
                    return OidcIdentifierPrefix + client.Name;
            }

            return GetOriginIdentifier(modelId) ?? TypeIdValue;
        }

        private static string GetOriginIdentifier(string modelId) {
            if (string.IsNullOrWhiteSpace(modelId))
                return null;

            // A non-absolute string or any scheme other than http or https gives null, so the
            // caller falls back to "Http".
            if (!Uri.TryCreate(modelId, UriKind.Absolute, out Uri modelUri))
                return null;

            if (modelUri.Scheme != Uri.UriSchemeHttp && modelUri.Scheme != Uri.UriSchemeHttps)
                return null;

            return modelUri.GetComponents(UriComponents.SchemeAndServer, UriFormat.Unescaped).TrimEnd('/');
        }

        /// <summary>
        /// Keeps the cached client in step with the model in use: a blank id clears both the id and
        /// the client, a different id (ignoring case) resets the cache, and the same id reuses the
        /// cached client.
        /// </summary>
        private CLI.OIDCAuthorizationClient GetAuthorizationClient(string modelId) {
            if (string.IsNullOrWhiteSpace(modelId)) {
                _authorizationModelId = null;
                _oidcClient = null;
                return null;
            }

            if (!string.Equals(_authorizationModelId, modelId, StringComparison.OrdinalIgnoreCase)) {
                _authorizationModelId = modelId;
                _oidcClient = null;
            }

            return OidcClient;
        }

        /// <summary>
        /// Reports every model as available without contacting the server.
        /// </summary>
        public override bool CheckModelAvailable(PointCloudModel model) {
            return true;
        }

        public override Task<PointCloudModel> CompletePointCloud(PointCloudModel pc, bool sync = false) {
            return Task.FromResult(pc);
        }

        /// <summary>
        /// The internal name, which FetchSingleModel sets to the requested URL.
        /// </summary>
        public override string ConstructModelId(PointCloudModel pc) {
            return pc.InternalName;
        }

        public override bool DeserializeConfigFromJson(JObject config) {
            return true;
        }

        /// <summary>
        /// Returns a cached model with the same internal name first. Otherwise it detects the
        /// location type from the URL, checks login, reads the metadata and caches a new model in
        /// the root folder. An undetectable URL throws, and an unhandled type gives null.
        /// </summary>
        public async override Task<PointCloudModel> FetchSingleModel(string modelId, CancellationToken cancelled, bool sync = false) {
            PointCloudModel result = await FindByModelId(modelId, sync);
            if (result != null)
                return result;

            var locationInfo = CLI.LocationHelper.detectLocationTypeByUrl(modelId);
            if (locationInfo == null)
                throw new Exception("Error detecting point cloud type and location from: " + modelId);

            (CLI.LocationType type, string loc) = locationInfo;
            // Login is checked before any network read; a client that is not logged in sets
            // LoginNeeded and yields null instead of throwing.
            CLI.OIDCAuthorizationClient oidcClient = GetAuthorizationClient(modelId);
            if (oidcClient != null && !(oidcClient.checkLoginStatus() == CLI.LoginStatus.OKAY)) {
                State = SourceState.LoginNeeded;
                return null;
            }

            // Reset here so a source left in LoginNeeded returns to Okay once its client is logged
            // in.
            State = SourceState.Okay;

            if (type == CLI.LocationType.PotreeV2) {
                var loader = new CLI.PoTree2HttpsLocation(loc, oidcClient?.authentication());

                CLI.PoTreeMetaData potreeInfo;
                try {
                    // The sync flag chooses a blocking read over an awaited one; any exception
                    // from the read gives null rather than propagating.
                    potreeInfo = sync ? loader.FetchMetaData(cancelled) : await loader.FetchMetaDataAsync(cancelled);
                } catch {
                    return null;
                }

                // Checked again after the read so a cancelled fetch caches no model.
                if (cancelled.IsCancellationRequested)
                    return null;

                // Origin is the metadata offset and Length is the bounding box size. Both the
                // internal name and the location hold the requested URL, so FindByModelId and
                // GetLocationObject can find the model again.
                var newModel = new PointCloudModel {
                    Name = potreeInfo.Name,
                    PointCount = (long)potreeInfo.Points,
                    State = PointCloudModel.ModelState.Available,
                    Origin = new Vec3 { X = potreeInfo.Offset.X, Y = potreeInfo.Offset.Y, Z = potreeInfo.Offset.Z },
                    Length = new Vec3 {
                        X = potreeInfo.BoundingBox.sizes().X,
                        Y = potreeInfo.BoundingBox.sizes().Y,
                        Z = potreeInfo.BoundingBox.sizes().Z
                    },
                    InternalName = modelId,
                    Location = modelId
                };

                // Caching here makes the next FetchSingleModel for the same URL return this
                // instance.
                RootFolder.Items.Add(newModel);
                return newModel;
            }

            if (type == CLI.LocationType.PotreeV1) {
                // Same steps as the PotreeV2 branch, using the version 1 loader.
                var loader = new CLI.PoTree1HttpsLocation(loc, oidcClient?.authentication());

                CLI.PoTreeMetaData potreeInfo;
                try {
                    potreeInfo = sync ? loader.FetchMetaData(cancelled) : await loader.FetchMetaDataAsync(cancelled);
                } catch {
                    return null;
                }

                if (cancelled.IsCancellationRequested)
                    return null;

                var newModel = new PointCloudModel {
                    Name = potreeInfo.Name,
                    PointCount = (long)potreeInfo.Points,
                    State = PointCloudModel.ModelState.Available,
                    Origin = new Vec3 { X = potreeInfo.Offset.X, Y = potreeInfo.Offset.Y, Z = potreeInfo.Offset.Z },
                    Length = new Vec3 {
                        X = potreeInfo.BoundingBox.sizes().X,
                        Y = potreeInfo.BoundingBox.sizes().Y,
                        Z = potreeInfo.BoundingBox.sizes().Z
                    },
                    InternalName = modelId,
                    Location = modelId
                };

                RootFolder.Items.Add(newModel);
                return newModel;
            }

            if (type == CLI.LocationType.EntwineHttps) {
                var loader = new CLI.EntwineHttpsLocation(loc, oidcClient?.authentication());
                // Cancellation is checked only before the read in this branch. The metadata read
                // is blocking even when sync is false, and its exceptions are not caught.
                if (cancelled.IsCancellationRequested)
                    return null;

                CLI.EntwineMetaData entwineInfo = loader.FetchMetaData();
                // The name is the URL and the point count stays 0. Origin is the minimum corner
                // and Length is max minus min; for example, min (1,2,3) and max (11,7,3) give
                // (10,5,0).
                var newModel = new PointCloudModel {
                    Name = modelId,
                    PointCount = 0,
                    State = PointCloudModel.ModelState.Available,
                    Origin = new Vec3 {
                        X = entwineInfo.BoundsConforming.mMin.X,
                        Y = entwineInfo.BoundsConforming.mMin.Y,
                        Z = entwineInfo.BoundsConforming.mMin.Z
                    },
                    Length = new Vec3 {
                        X = entwineInfo.BoundsConforming.mMax.X - entwineInfo.BoundsConforming.mMin.X,
                        Y = entwineInfo.BoundsConforming.mMax.Y - entwineInfo.BoundsConforming.mMin.Y,
                        Z = entwineInfo.BoundsConforming.mMax.Z - entwineInfo.BoundsConforming.mMin.Z
                    },
                    InternalName = modelId,
                    Location = modelId
                };

                RootFolder.Items.Add(newModel);
                return newModel;
            }

            // Any other detected location type produces no model.
            return null;
        }

        /// <summary>
        /// Exact, case-sensitive match on the internal name; a null root folder or item list yields
        /// null.
        /// </summary>
        public override Task<PointCloudModel> FindByModelId(string modelId, bool sync = false) {
            return Task.FromResult(RootFolder?.Items?.FirstOrDefault(el => el.InternalName == modelId));
        }

        /// <summary>
        /// Builds a loader for an existing model's location, with the same login gate as
        /// FetchSingleModel. Any type other than PotreeV1 and EntwineHttps gets the PotreeV2
        /// loader.
        /// </summary>
        public override CLI.Location GetLocationObject(PointCloudModel model) {
            var locationInfo = CLI.LocationHelper.detectLocationTypeByUrl(model.Location);
            if (locationInfo == null)
                throw new Exception("Error detecting point cloud type and location from: " + model.Location);

            (CLI.LocationType type, string loc) = locationInfo;
            // Switches the cached client to this model's location, which can change the client
            // that IsLoggedIn and GetLoginUrl use.
            CLI.OIDCAuthorizationClient oidcClient = GetAuthorizationClient(model.Location);
            if (oidcClient != null && !(oidcClient.checkLoginStatus() == CLI.LoginStatus.OKAY)) {
                State = SourceState.LoginNeeded;
                return null;
            }

            State = SourceState.Okay;
            switch (type) {
                case CLI.LocationType.PotreeV1:
                    return new CLI.PoTree1HttpsLocation(loc, oidcClient?.authentication());
                case CLI.LocationType.EntwineHttps:
                    return new CLI.EntwineHttpsLocation(loc, oidcClient?.authentication());
                default:
                    return new CLI.PoTree2HttpsLocation(loc, oidcClient?.authentication());
            }
        }

        public override JObject SerializeConfigToJson() {
            return JObject.FromObject(Config);
        }

        /// <summary>
        /// Folder listing does nothing; only FetchSingleModel fills the root folder.
        /// </summary>
        protected override Task FetchFolderItemsInternal(ProjectFolderModel folder, CancellationToken cancelled, bool sync) {
            return Task.FromResult(true);
        }

        protected override Task FetchProjectFoldersInternal(CancellationToken cancelled, bool sync) {
            return Task.FromResult(true);
        }

        protected override bool InitInternal() {
            return true;
        }

        protected override void ShutdownInternal(bool isHardReset) {
        }

        protected override void StartTrackChangesInternal() {
        }

        protected override void StopTrackChangesInternal() {
        }

        /// <summary>
        /// Never matches by hint; models are found only through an exact model id.
        /// </summary>
        public override Task<(PointCloudModel, ModelMatchQuality)> TryMatchModel(string hint, string nameHint, CancellationToken cancelled) {
            return Task.FromResult<(PointCloudModel, ModelMatchQuality)>((null, ModelMatchQuality.NotFound));
        }

        /// <summary>
        /// Null when no client applies or when its login URL is not an absolute URI.
        /// </summary>
        public Uri GetLoginUrl() {
            CLI.OIDCAuthorizationClient client = OidcClient;
            if (client == null)
                return null;

            return Uri.TryCreate(client.getLoginUrl(), UriKind.Absolute, out Uri loginUri) ? loginUri : null;
        }

        /// <summary>
        /// Polls the client at its check interval until it is logged in (true, Okay), reports no
        /// login (false, LoginNeeded) or is cancelled (false, state unchanged). Without a client it
        /// returns true at once, and any other exception sets Error.
        /// </summary>
        public async Task<bool> WaitForLogin(CancellationToken cancelled) {
            CLI.OIDCAuthorizationClient client = OidcClient;
            if (client == null)
                return true;

            try {
                while (!cancelled.IsCancellationRequested) {
                    CLI.LoginStatus status = client.checkLoginStatus();
                    if (status == CLI.LoginStatus.OKAY) {
                        State = SourceState.Okay;
                        return true;
                    }

                    if (status == CLI.LoginStatus.NO_LOGIN) {
                        State = SourceState.LoginNeeded;
                        return false;
                    }

                    // Passing the token lets cancellation end the wait early; the resulting
                    // OperationCanceledException is swallowed below.
                    await Task.Delay(client.CheckIntervalMs, cancelled);
                }
            } catch (OperationCanceledException) {
            } catch {
                State = SourceState.Error;
                return false;
            }

            return false;
        }

        public override bool IsMatchingSource(string sourceId) {
            return !string.IsNullOrWhiteSpace(sourceId)
                && !string.IsNullOrWhiteSpace(Identifier)
                && string.Equals(Identifier.TrimEnd('/'), sourceId.TrimEnd('/'), StringComparison.OrdinalIgnoreCase);
        }
    }
}
