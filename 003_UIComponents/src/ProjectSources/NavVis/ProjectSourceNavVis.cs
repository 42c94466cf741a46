/*
 * Connects the project browser to the server behind IvionApi: it keeps a NavVisConfig, handles
 * login or public access, and turns the server's sites, site-model structure and datasets into a
 * tree of ProjectFolderModel and PointCloudModel objects. InitInternal creates the Api and picks
 * LoginNeeded or Loading. GetLoginUrl with WaitForLogin, or TryMakePublic, then marks the source
 * logged in. FetchProjectFoldersInternal lists sites as top-level folders, and
 * FetchFolderItemsInternal expands one site into structure folders holding dataset models, which
 * CompletePointCloud and FetchPanoramas fill in on demand. The Api, IsLoggedIn, RootFolder and the
 * Identifier built from UserName and URL are state that login, reset and config updates all
 * change.
 */
using CLI.NavVis.Ivion;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace UIComponents.ProjectSources.NavVis {
    public class ProjectSourceNavVis : ProjectSource, IRemoteProjectSource, IPanoramaProvider {
        public const string TypeIdValue = "NavVis";
        /// <summary>
        /// Persisted settings of one source; Copy carries over all four values but always sets
        /// CanAdd to false on the copy.
        /// </summary>
        public class NavVisConfig : ConfigBase {
            public string URL { get; set; }
            public string UserName { get; set; }
            public double PanoSpacing { get; set; }
            public bool IsPublic { get; set; }

            public override ConfigBase Copy() {
                return new NavVisConfig() {
                    CanAdd = false,
                    URL = this.URL,
                    UserName = this.UserName,
                    PanoSpacing = this.PanoSpacing,
                    IsPublic = this.IsPublic
                };
            }
        };

        public override string TypeId { get => TypeIdValue; }

        public bool IsLoggedIn { get; private set; }
        public IvionApi Api { get; set; }
        /// <summary>
        /// Null until an Api exists; WaitForLogin reads Principal.UserName from it only after
        /// requestUserCredentials has run.
        /// </summary>
        public UserCredentials Credentials {
            get {
                if (Api == null)
                    return null;
                return Api.userCredentials();
            }
        }

        public ProjectSourceNavVis() {
            Title = TypeIdValue;
            // The URL starts empty, so IsMatchingSource returns false until a URL is set.
            Config = new NavVisConfig() {
                URL = "",
                PanoSpacing = 1.56,
                IsPublic = false
            };
            IsLoggedIn = false;
            HasSpatialReference = true;
            // RootFolder starts incomplete, so the first FetchProjectFoldersInternal call fills
            // it.
            RootFolder = new ProjectFolderModel() {
                Name = TypeId,
                IsComplete = false
            };
        }

        /// <summary>
        /// Only the URL changes; UserName is kept. An Api that already exists is not rebuilt here,
        /// because InitInternal creates one only when Api is null.
        /// </summary>
        public void UpdateConfig(string url) {
            var config = Config as NavVisConfig;
            config.URL = url;
            UpdateIdentifier();
        }

        private void UpdateIdentifier() {
            var config = Config as NavVisConfig;
            Identifier = config.UserName + "@" + config.URL;
        }

        /// <summary>
        /// Reverses UpdateIdentifier. The user part ends at the last '@', so a user name that
        /// itself contains '@' stays whole.
        /// </summary>
        public static NavVisConfig ConfigFromIdentifier(string identifier) {
            if (string.IsNullOrWhiteSpace(identifier))
                // this includes the legacy case where there is nothing stored
                return null;
            identifier = identifier.Trim();
            var at = identifier.LastIndexOf('@');
            // at == -1 (no '@') and at == 0 (empty user part) both return null.
            if (at <= 0) {
                return null;
            }
            string user = identifier.Substring(0, at);
            string url = identifier.Substring(at + 1);
            // Only "(Public)", compared case-insensitively, sets IsPublic; UserName is not filled
            // in from the identifier.
            return new NavVisConfig() {
                CanAdd = false,
                IsPublic = string.Equals(user, "(Public)", StringComparison.OrdinalIgnoreCase),
                URL = url
            };
        }

        public override bool DeserializeConfigFromJson( JObject config ) {
            JsonSerializer serializer = new JsonSerializer();
            using (var reader = config.CreateReader()) {
                // Populate writes into the existing Config object, so properties absent from the
                // JSON keep their current values, such as the constructor defaults.
                serializer.Populate(reader, Config);
            }
            var navVisConfig = Config as NavVisConfig;
            CanAdd = false;
            // A public source counts as logged in without credentials, so InitInternal will go
            // straight to Loading.
            IsLoggedIn = navVisConfig.IsPublic;
            UpdateIdentifier();

            return true;
        }

        public override JObject SerializeConfigToJson() {
            return JObject.FromObject(Config);
        }

        /// <summary>
        /// The Api is created only once from the current URL; only a hard reset clears it so the
        /// next init picks up a changed URL.
        /// </summary>
        protected override bool InitInternal() {
            if (Api == null) {
                Api = new IvionApi((Config as NavVisConfig).URL);
            }

            State = IsLoggedIn ? SourceState.Loading : SourceState.LoginNeeded;
            return true;
        }

        protected override void ShutdownInternal(bool isHardReset) {
            if (Api == null)
                return;

            // A soft reset only throws away the fetched tree so it is reloaded; Api and login
            // survive.
            RootFolder = new ProjectFolderModel() {
                Name = TypeId,
                IsComplete = false
            };

            if (!isHardReset)
                return;
             
            Api = null;
            // A hard reset returns the login state to its configured default: logged in only if
            // the source is public.
            IsLoggedIn = (Config as NavVisConfig).IsPublic;
        }

        public Uri GetLoginUrl() {
            if (Api == null)
                return null;
            // Returns null before InitInternal has created the Api.
            return Api.requestLoginUrl(Quabevel.EnvConfig.ProductName);
        }

        public async Task<bool> WaitForLogin(CancellationToken cancelled) {
            try {
                // Polls every 2 seconds. Cancelling during the delay throws, which the catch turns
                // into false, as it does any other error.
                while (!cancelled.IsCancellationRequested) {
                    await Task.Delay(2000, cancelled);
                    if (Api.isLoginAuthorized()) {
                        var config = Config as NavVisConfig;
                        // Credentials must be requested before the Credentials property is read
                        // two lines below.
                        Api.requestUserCredentials();
                        IsLoggedIn = true;
                        State = SourceState.Loading;
                        ((Config as NavVisConfig)).UserName = Credentials.Principal.UserName;
                        UpdateIdentifier();
                        return true;
                    }
                }
            } catch( Exception ) {
            }

            return false;
        }

        /// <summary>
        /// Returns false if Init leaves no Api or the source is already logged in. With sync true
        /// the check runs on the caller's thread; otherwise it runs on the thread pool.
        /// </summary>
        public async Task<bool> TryMakePublic( bool sync = false ) {
            Init();
            if (Api == null || IsLoggedIn)
                return false;
            bool isPublicAccessible = sync ? Api.isPublicAccessible() : await Task.Run( () => Api.isPublicAccessible() );
            if (!isPublicAccessible)
                return false;
            IsLoggedIn = true;
            ((Config as NavVisConfig)).UserName = "(Public)";
            UpdateIdentifier();

            return true;
        }

        protected override async Task FetchProjectFoldersInternal(CancellationToken cancelled, bool sync) {
            // A completed tree is not refetched; ShutdownInternal replaces RootFolder to force a
            // reload.
            if (RootFolder.IsComplete || Api == null || !IsLoggedIn)
                return;

            RootFolder = new ProjectFolderModel() {
                Name = TypeIdValue,
            };
            State = SourceState.Okay;

            try {
                List<Site> sites = sync ? Api.listSites() : await Task.Run( () => Api.listSites() );
                foreach (var site in sites) {
                    var folder = FolderFromSite(site);
                    RootFolder.Children.Add(folder);
                    // Cancellation is checked after each add, so the current site is always added
                    // before the loop stops.
                    if (cancelled.IsCancellationRequested) {
                        break;
                    }
                }

                // A cancelled fetch leaves an empty, incomplete root in the Error state, so a
                // later call retries.
                if (cancelled.IsCancellationRequested) {
                    RootFolder.Children.Clear();
                    State = SourceState.Error;
                } else {
                    // No sites still completes the tree, so an empty server is not queried again.
                    if (!RootFolder.Children.Any())
                        State = SourceState.Empty;
                    RootFolder.IsComplete = true;
                }
            } catch (Exception) {
                // IsComplete stays false after an exception, so the next call retries the listing.
                State = SourceState.Error;
            }
        }

        /// <summary>
        /// Site folders get an empty StructureId, which is what marks them for
        /// FetchFolderItemsInternal. The site's image is the preferred picture; otherwise a map
        /// tile is used.
        /// </summary>
        private ProjectFolderModel FolderFromSite( Site site ) {
            var folder = new ProjectFolderModel {
                Name = site.Name,
                InternalId = site.Id.ToString(),
                StructureId = ""
            };
            var imageUrl = Api.siteImageUrl(site.Id, site.ImageFilename);
            if (imageUrl != "") {
                folder.Pic = imageUrl;
            } else {
                // A longitude of exactly 0 is treated as no location, and no tile is built.
                if (site.MapTilesUrlScheme != "" && site.Location.Longitude != 0) {
                    if (site.MapTilesUrlScheme.Contains("${x}") && site.MapTilesUrlScheme.Contains("${y}") && site.MapTilesUrlScheme.Contains("${z}")) {
                        // Standard Web Mercator tile indices at zoom 15. Example: longitude 0 and
                        // latitude 0 give n = 32768, x = 32768 * 180 / 360 = 16384 and y = 32768 *
                        // (1 - ln(tan 0 + 1/cos 0) / π) / 2 = 16384.
                        double z = 15;
                        double lon = site.Location.Longitude;
                        double lat = (site.Location.Latitude * Math.PI) / 180;
                        double n = Math.Pow(2, z);
                        double x = (n * (lon + 180)) / 360;
                        double y = (n * (1.0 - (Math.Log(Math.Tan(lat) + 1 / Math.Cos(lat)) / Math.PI))) / 2;
                        folder.Pic = site.MapTilesUrlScheme.Replace("${x}", ((int)x).ToString()).Replace("${y}", ((int)y).ToString()).Replace("${z}", ((int)z).ToString());
                    }
                }
                // Turns an empty picture into null, so a site with neither image nor tile has no
                // picture.
                if (folder.Pic == null || folder.Pic == "")
                    folder.Pic = null;
            }

            return folder;
        }

        /// <summary>
        /// Adds a folder under parent for every site-model element whose Id is in siteIds and
        /// returns all added folders keyed by element id. The children of a skipped element are
        /// never visited, so they do not appear even if they are referenced.
        /// </summary>
        private Dictionary<long, ProjectFolderModel> BuildFolderStructure( ProjectFolderModel parent, List<SiteModelElement> elems,
                                                                           HashSet<ulong> siteIds, string folderId) {
            var result = new Dictionary<long, ProjectFolderModel>();
            foreach (var elem in elems) {
                if (!siteIds.Contains(elem.Id)) {
                    continue;
                }

                var type = elem.Type;
                // Normalizes the case of the type, so "FLOOR" or "floor" becomes "Floor" and
                // matches the switch below; an empty type stays empty.
                if (type.Any()) type = type.First().ToString().ToUpper() + type.Substring(1).ToLower();
                // Subfolders carry the site id in InternalId and the element id in StructureId, so
                // FetchFolderItemsInternal does not treat them as sites.
                var item = new ProjectFolderModel {
                    Name = type + " " + elem.Name,
                    InternalId = folderId,
                    StructureId = elem.Id.ToString()
                };
                switch (type) {
                    case "Floor": item.Pic = "pack://application:,,,/UIComponents;component/graphics/floorthumb.png"; break;
                    case "Building": item.Pic = "pack://application:,,,/UIComponents;component/graphics/buildingthumb.png"; break;
                    case "Room": item.Pic = "pack://application:,,,/UIComponents;component/graphics/roomthumb.png"; break;
                    default: break;
                }
                // Dictionary.Add throws on a repeated element id; the caller's catch turns that
                // into the Error state.
                result.Add((long)elem.Id, item);
                parent.Children.Add(item);

                BuildFolderStructure(item, elem.Children, siteIds, folderId)
                    .ToList().ForEach(x => result.Add(x.Key, x.Value));
            }

            return result;
        }

        /// <summary>
        /// Length is the bounding-box extent and Origin its minimum corner; for POTREE2 datasets
        /// CompletePointCloud later replaces Origin with the metadata offset.
        /// </summary>
        private PointCloudModel PointCloudFromSummary( Dataset d, ProjectFolderModel folder ) {
            var bb = d.BoundingBox;
            Vec3 lengths = new Vec3 {
                X = bb.mMax.X - bb.mMin.X,
                Y = bb.mMax.Y - bb.mMin.Y,
                Z = bb.mMax.Z - bb.mMin.Z
            };

            var pc = new PointCloudModel {
                Name = d.Title,
                SiteId = folder.InternalId,
                InternalName = d.Name,
                InternalId = d.Id.ToString(),
                State = PointCloudModel.ModelState.Available,
                Length = lengths,
                Date = DateTime.Now,
                IsComplete = false,
                Pic = "pack://application:,,,/UIComponents;component/graphics/defaultthumb.png",
                ReferenceSystemId = d.ReferenceSystemId,
                Origin = new Vec3() {
                    X = bb.mMin.X,
                    Y = bb.mMin.Y,
                    Z = bb.mMin.Z
                }
            };

            if (d.PointCloudType == "POTREE2") {
                // Resolving "?site=<id>" against the configured URL keeps its path and sets only
                // the query, for example site 12 gives the base URL followed by "?site=12".
                pc.Location = new Uri(new Uri((Config as NavVisConfig).URL), "?site=" + folder.InternalId).ToString();
            } else if (d.IsEPanoDataset) {
                pc.Pic = "pack://application:,,,/UIComponents;component/graphics/panothumb.png";
                // A panorama dataset has an empty Location, so CompletePointCloud skips the
                // metadata fetch and GetLocationObject returns null.
                pc.Location = "";
            } else {
                // Any other type is marked complete and Unsupported, so CompletePointCloud returns
                // it unchanged.
                pc.IsComplete = true;
                pc.State = PointCloudModel.ModelState.Unsupported;
            }

            return pc;
        }

        private
        void InsertSummaryItems( Dictionary<long, ProjectFolderModel> folders,
                                 ProjectFolderModel rootFolder,
                                 List<Dataset> datasets ) {

            // Maps each structure folder id to the StructureIds of its direct child folders.
            Dictionary<long, HashSet<long>> folderToStructureIndex
             = folders.Select( kvp => new KeyValuePair<long, HashSet<long>>( kvp.Key, kvp.Value.Children
                                                                              .Select( f => long.Parse( f.StructureId ) )
                                                                              .ToHashSet() ) )
                       .ToDictionary( kvp2 => kvp2.Key, kvp2 => kvp2.Value );
            foreach (var d in datasets) {
                PointCloudModel summaryItem = null;
                // Datasets that reference no structure element go directly into the site folder.
                if (!d.SiteModelEntityIds.Any()) {
                    rootFolder.Items.Add( PointCloudFromSummary( d, rootFolder ) );
                    continue;
                }
                var structureIds = new HashSet<long>( d.SiteModelEntityIds.Select( f => ( long ) f ) );
                foreach (var seid in d.SiteModelEntityIds) {
                    // A dataset is placed only at the deepest referenced level. If it references
                    // building 5 and floor 7, and floor 7 is a child of building 5, then building
                    // 5's child set contains 7 and is skipped, so the dataset lands only under
                    // floor 7.
                    if (folderToStructureIndex[ ( long ) seid ].Overlaps( structureIds ))
                        continue;
                    // The indexer throws if a referenced id was not added by BuildFolderStructure;
                    // the caller catches it.
                    var folder = folders[ ( long ) seid ];
                    // One PointCloudModel is shared by every folder the dataset lands in, so
                    // completing it once completes it everywhere.
                    if (summaryItem == null) summaryItem = PointCloudFromSummary( d, folder );
                    folder.Items.Add( summaryItem );
                }
            }
        }

        private async Task BuildHierarchy( ProjectFolderModel folder, bool sync ) {
            // With sync false, each server call runs on the thread pool; the two calls still run
            // one after the other.
            var datasets     = sync ? Api.listDatasets( ulong.Parse( folder.InternalId ) ) : await Task.Run( () => Api.listDatasets( ulong.Parse( folder.InternalId ) ) );
            var siteStructure = sync ? Api.getSiteModel( ulong.Parse( folder.InternalId ) ) : await Task.Run( () => Api.getSiteModel( ulong.Parse( folder.InternalId ) ) );

            // Only structure elements that some dataset references become folders.
            HashSet<ulong> siteIds = new HashSet<ulong>();
            foreach (var dataset in datasets)
                siteIds.UnionWith( dataset.SiteModelEntityIds );

            var flatFolders = BuildFolderStructure( folder, siteStructure, siteIds, folder.InternalId );

            InsertSummaryItems( flatFolders, folder, datasets );
        }

        protected override async Task FetchFolderItemsInternal(ProjectFolderModel folder, CancellationToken cancelled, bool sync) {
            // Only unexpanded site folders are built, and only once the Api exists and the source
            // is logged in.
            if (!folder.IsComplete && folder != RootFolder && folder.StructureId == "" && Api != null && IsLoggedIn) {
                folder.Items.Clear();
                State = SourceState.Okay;
                try {
                    await BuildHierarchy( folder, sync );
                    folder.IsComplete = true;
                } catch {
                    // Items are cleared on error; IsComplete stays false, so a later call tries
                    // again.
                    folder.Items.Clear();
                    State = SourceState.Error;
                }
            }
        }

        public override async Task<PointCloudModel> CompletePointCloud( PointCloudModel pc, bool sync ) {
            if (pc.IsComplete)
                return pc;

            try {
                var siteId = ulong.Parse( pc.SiteId );
                // Only POTREE2 models have a Location, so only they read metadata.
                if (!string.IsNullOrEmpty( pc.Location )) {
                    var loc = new PoTree2NavVisLocation( Api, siteId, pc.InternalName );
                    CLI.PoTreeMetaData metaData = sync ? loc.metaData() : await Task.Run( () => loc.metaData() );
                    pc.Origin = new Vec3() {
                        X = metaData.Offset.X,
                        Y = metaData.Offset.Y,
                        Z = metaData.Offset.Z
                    };
                    pc.PointCount = ( long ) metaData.Points;
                }
                // Both transforms are fetched for every model that is not yet complete, including
                // panorama datasets.
                pc.TrafoLocalToProject = sync ? Api.localToSiteTrafo( siteId, pc.ReferenceSystemId ) : await Task.Run( () => Api.localToSiteTrafo( siteId, pc.ReferenceSystemId ) );
                pc.TrafoLocalToGlobal = sync ? Api.localToGlobalTrafo( siteId, pc.ReferenceSystemId ) : await Task.Run( () => Api.localToGlobalTrafo( siteId, pc.ReferenceSystemId ) );
                pc.IsComplete = true;

                return pc;
            } catch ( Exception ) {
                // Any failure returns null instead of throwing, with IsComplete left false; fields
                // set before the failure keep their new values.
                return null;
            }
        }

        public override CLI.Location GetLocationObject( PointCloudModel model ) {
            if (GetFolder( model, RootFolder ) == null)
                throw new InvalidOperationException( "Project source does not contain model" );
            return String.IsNullOrEmpty( model.Location ) ? null : new PoTree2NavVisLocation( Api, ulong.Parse( model.SiteId ), model.InternalName );
        }

        /// <summary>
        /// Inverse of DecomposeModelId, for example site "12" and name "scan" give "12,scan".
        /// </summary>
        public override String ConstructModelId( PointCloudModel pc ) {
            return pc.SiteId + "," + pc.InternalName;
        }

        private void DecomposeModelId( string modelId, out string siteId, out string datasetName ) {
            siteId = null;
            datasetName = null;
            // Splits at the first comma, so "12,scan,a" gives site "12" and name "scan,a". Without
            // a comma both outputs stay null.
            var commaIdx = modelId.IndexOf( ',' );
            if (commaIdx == -1)
                return;
            siteId = modelId.Substring( 0, commaIdx );
            datasetName = modelId.Substring( commaIdx + 1 );
        }

        public override async Task<PointCloudModel> FindByModelId( string modelId, bool sync ) {

            DecomposeModelId( modelId, out string internalId, out string internalName );

            // Searches the tree already loaded under RootFolder and does not call the server
            // itself; a match is then completed.
            var pc = FirstOrDefault( p => p.SiteId == internalId && p.InternalName == internalName, RootFolder );
            if (pc != null)
                return await CompletePointCloud( pc, sync );
            return pc;
        }

        protected override void StartTrackChangesInternal() {
        }

        protected override void StopTrackChangesInternal() {
        }

        public override async Task<PointCloudModel> FetchSingleModel( string modelId, CancellationToken cancelled, bool sync ) {
            // Loads lazily: first the site list, then a search of what is already loaded, and only
            // if that fails the single site folder named by the id.
            if (!IsLoggedIn)
                return null;
            await FetchProjectFolders( cancelled, sync );
            var pc = await FindByModelId( modelId, sync );
            if (pc != null)
                return pc;

            DecomposeModelId( modelId, out string siteId, out string datasetName );
            // Only top-level site folders are matched, by their InternalId.
            var folder = RootFolder.Children.FirstOrDefault( f => f.InternalId == siteId );
            if (folder == null) {
                return null;
            }
            await FetchFolderItems( folder, cancelled, sync );
            return await FindByModelId( modelId, sync );
        }

        public override bool CheckModelAvailable(PointCloudModel model) {
            // Availability depends only on the login state, not on the model.
            return IsLoggedIn;
        }


        /// <summary>
        /// Lists the images linked to the given entity ids, thinned by the configured PanoSpacing,
        /// with the hidden and hide-overlapping options passed as false.
        /// </summary>
        private async Task<List<ImageInfo>> FetchImageInfos( ulong siteId, List<ulong> entityIds, bool sync ) {
            var filter = new ImageFilter( entityIds );
            filter.addSpacing( (Config as NavVisConfig).PanoSpacing );
            filter.addHidden( false );
            filter.addHideOverlappingData( false );
            return sync ? Api.listImages( siteId, filter ) : await Task.Run( () => Api.listImages( siteId, filter ) );
        }

        public async Task FetchPanoramas(PointCloudModel pc, CancellationToken cancelled, bool sync = false) {
            // Loaded, Empty and Loading return at once; a call made while another is loading
            // therefore returns before the list is final. Error and Unknown retry.
            if (pc.PanoState == PointCloudModel.PanoLoadState.Loaded || 
                pc.PanoState == PointCloudModel.PanoLoadState.Empty || 
                pc.PanoState == PointCloudModel.PanoLoadState.Loading)
                return;

            pc.PanoState = PointCloudModel.PanoLoadState.Loading;
            pc.PanoramaImages = new List<PanoramaModel>();
            try {
                var siteId = ulong.Parse( pc.SiteId );
                var datasetId = ulong.Parse( pc.InternalId );
                // The dataset's own id is passed as the only entity id in the filter.
                var images = await FetchImageInfos( siteId, new List<ulong>() { datasetId }, sync );
                foreach (var image in images) {
                    var panoModel = new PanoramaModel() {
                        Name = image.FileId,
                        Location = image.FilePath,
                        Id = image.Id.ToString(),
                        SiteId = pc.SiteId,
                        Position = image.DatasetLocation,
                        Rotation = image.DatasetOrientation,
                        Width = 0,  // set when the image is actually fetched
                        Height = 0
                    };
                    pc.PanoramaImages.Add(panoModel);
                    if (cancelled.IsCancellationRequested) {
                        break;
                    }
                }
            } catch {
                pc.PanoState = PointCloudModel.PanoLoadState.Error;
                return;
            }

            // A cancelled load is reset to Unknown with an empty list, so the next call starts
            // again.
            if (cancelled.IsCancellationRequested) {
                pc.PanoState = PointCloudModel.PanoLoadState.Unknown;
                pc.PanoramaImages.Clear();
            } else
                pc.PanoState = pc.PanoramaImages.Any() ? PointCloudModel.PanoLoadState.Loaded : PointCloudModel.PanoLoadState.Empty;
        }

        public async Task<PanoramaModel> FetchSinglePanorama(PointCloudModel pc, string panoId, CancellationToken cancelled, bool sync = false) {
            // Looks in the cached list first. If the panoramas are already Loaded or Empty and the
            // id is missing, FetchPanoramas returns at once and the result is null.
            var panoModel = pc.PanoramaImages?.FirstOrDefault(p => p.Id == panoId);
            if (panoModel != null)
                return panoModel;
            await FetchPanoramas( pc, cancelled, sync );
            return pc.PanoramaImages.FirstOrDefault( p => p.Id == panoId );
        }

        public CLI.PanoramaLoader GetPanoLoaderObject( PanoramaModel model ) {
            // Requires an initialized source with an Api; otherwise it throws.
            if (Api == null || !IsInitialized)
                throw new InvalidOperationException( "Attempt to fetch pano data without initializing source" );
            return Api.panoramaLoader( ulong.Parse( model.SiteId ), ulong.Parse( model.Id ) );
        }

        public override async Task<(PointCloudModel, ModelMatchQuality)> TryMatchModel( string hint, string nameHint, CancellationToken cancelled ) {
            // The hint is treated as a model id, and any model found that way counts as a perfect
            // match.
            var model = await FetchSingleModel( hint, cancelled, sync: false );
            return model == null ? (null, ModelMatchQuality.NotFound) : (model, ModelMatchQuality.PerfectMatch);
        }

        public override bool IsMatchingSource( string otherSourceId ) {
            // if we're empty nothing can match us
            if (string.IsNullOrEmpty( otherSourceId ) || !( Config is NavVisConfig navVisConfig ) || string.IsNullOrEmpty( navVisConfig.URL ))
                return false;

            // strip away the optional user name, which is the part LEFT of the *last* (sic!) "@"
            var at = otherSourceId.LastIndexOf( '@' );
            // Unlike ConfigFromIdentifier, a leading '@' here is stripped too, leaving only the
            // URL part to compare.
            if (at >= 0) otherSourceId = otherSourceId.Substring( at + 1 );

            // textual comparison doesn't work due to URL encoding differences or whitespace paddings, so compare uris instead
            if (!Uri.TryCreate( otherSourceId, UriKind.Absolute, out Uri otherUri ) || !Uri.TryCreate( navVisConfig.URL, UriKind.Absolute, out Uri thisUri ))
                return false;

            // Only the instance is compared: URLs, user names and passwords may change over time.
            return Uri.Compare( otherUri, thisUri, UriComponents.HttpRequestUrl, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase ) == 0;
        }
    }
}
