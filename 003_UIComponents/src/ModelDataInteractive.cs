/*
 * Looks up point clouds from project sources by one or more path strings, and when a source needs
 * a login, takes the user through dialogs and tries again. The Get and GetAsync overloads pass
 * straight through to the shared ProjectSourcesManager instance. GetInteractive tries each path in
 * order and returns the first model found, collecting sources in the LoginNeeded state for a
 * second pass. For each candidate it asks for confirmation, runs RunLoginWindow, then looks the
 * model up by id and completes it. The panorama helpers forward to sources that implement
 * IPanoramaProvider and return null for any other source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace UIComponents
{
    public class ModelDataInteractive
    {
        /// <summary>
        /// The single path is wrapped in a one-element array; sync and the cancellation token are
        /// passed on unchanged.
        /// </summary>
        public static async Task<(PointCloudModel pc, ProjectSources.ProjectSource source, string path)> GetAsync(string path, bool sync = true, CancellationToken cancelled = default)
        {
            return await ProjectSources.ProjectSourcesManager.Instance.GetPointCloudFromSourcesAsync(new[] { path }, sync, cancelled);
        }

        public static async Task<(PointCloudModel pc, ProjectSources.ProjectSource source, string path)> GetAsync(IEnumerable<string> paths, bool sync = true, CancellationToken cancelled = default)
        {
            return await ProjectSources.ProjectSourcesManager.Instance.GetPointCloudFromSourcesAsync(paths, sync, cancelled);
        }

        public static (PointCloudModel pc, ProjectSources.ProjectSource source, string path) Get(string path)
        {
            return ProjectSources.ProjectSourcesManager.Instance.GetPointCloudFromSources(new[] { path });
        }

        public static (PointCloudModel pc, ProjectSources.ProjectSource source, string path) Get(IEnumerable<string> paths)
        {
            return ProjectSources.ProjectSourcesManager.Instance.GetPointCloudFromSources(paths);
        }

        public static (PointCloudModel pc, ProjectSources.ProjectSource source, string path) GetInteractive(string name, string path)
        {
            return GetInteractive(name, new[] { path });
        }

        /// <summary>
        /// Returns (null, null, null) for a null list, when no path gives a model, or when every
        /// candidate logs in but no model is found. If the user cancels or a login fails, it
        /// returns that source and path with a null model, so the caller can tell which source
        /// stopped the load.
        /// </summary>
        public static (PointCloudModel pc, ProjectSources.ProjectSource source, string path) GetInteractive(string name, IEnumerable<string> paths)
        {
            if (paths == null) return (null, null, null);
            var candidates = new List<LoginCandidate>();
            foreach (string path in paths)
            {
                // ignore empty paths
                if (string.IsNullOrWhiteSpace(path)) continue;

                // Only the type id and model id are kept from the path; they feed the confirmation
                // text and the lookup after login.
                ProjectSources.ProjectSourcesManager.DecomposePath(path, out string typeId, out _, out string modelId);
                (PointCloudModel pc, ProjectSources.ProjectSource source, string output) = ModelDataInteractive.Get(path);
                // The first path that yields a model ends the search; the source's output path is
                // preferred, falling back to the path as given.
                if (pc != null) return (pc, source, output ?? path);
                if (source == null)
                    continue;
                // Sources in any other state are skipped without a prompt.
                if (source.State == ProjectSources.ProjectSource.SourceState.LoginNeeded)
                    candidates.Add(new LoginCandidate(source, typeId, modelId, path));
            }

            // Candidates are tried in path order, and only after every path has failed to resolve
            // directly, so no dialog appears if any path gives a model.
            foreach (LoginCandidate loginCandidate in candidates)
            {
                bool ok = false;
                PointCloudModel pc = null;
                (ok, pc) = TryLoginExistingSource(loginCandidate.Source, name, loginCandidate.TypeId, loginCandidate.ModelId);
                if (!ok) return (null, loginCandidate.Source, loginCandidate.Path);
                // CompletePointCloud is waited on synchronously, blocking the calling thread until
                // it finishes.
                if (pc != null) return (loginCandidate.Source.CompletePointCloud(pc, true).GetAwaiter().GetResult(), loginCandidate.Source, loginCandidate.Path);
            }
            return (null, null, null);
        }

        /// <summary>
        /// Credential sources get a password dialog and other remote sources a web-view dialog; the
        /// credential check comes first, so a source implementing both interfaces gets the password
        /// dialog. For any other source no dialog is shown and the result is false. The result is
        /// true only when the dialog was accepted and the source then reports itself logged in.
        /// </summary>
        public static bool RunLoginWindow(ProjectSources.ProjectSource source, string modelId = null)
        {
            bool dialogAccepted = false, httpError = false, isLoggedIn = false;
            if (source is ProjectSources.ICredentialsProjectSource)
            {
                var login = new PasswordLoginWindow(source, modelId);
                dialogAccepted = login.ShowDialog().GetValueOrDefault();
                httpError = login.HasError;
                isLoggedIn = ((ProjectSources.ICredentialsProjectSource)source).IsLoggedIn;
            }
            else if (source is ProjectSources.IRemoteProjectSource)
            {
                var login = new WebViewLoginWindow(source, modelId);
                dialogAccepted = login.ShowDialog().GetValueOrDefault();
                httpError = login.HasError;
                isLoggedIn = login.IsLoggedIn;
            }

            // An accepted dialog that still leaves the source logged out is reported as a refused
            // login, and the final expression then returns false.
            if (dialogAccepted && !isLoggedIn)
            {
                MessageBox.Show("The login was refused. Please make sure to log in with the same user name that was used to generate this data source.", "Login refused", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // A dialog closed without acceptance is only reported when HasError is set; a plain
            // cancel shows nothing.
            if (!dialogAccepted && httpError)
            {
                MessageBox.Show("The connection to the data provider could not be established. Please check your internet connection and try again.", "Error connecting", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return dialogAccepted && isLoggedIn;
        }

        private class LoginCandidate
        {
            public ProjectSources.ProjectSource Source { get; }
            public string TypeId { get; }
            public string ModelId { get; }
            public string Path { get; }

            public LoginCandidate(ProjectSources.ProjectSource source, string typeId, string modelId, string path)
            {
                Source = source;
                TypeId = typeId;
                ModelId = modelId;
                Path = path;
            }
        }

        /// <summary>
        /// Returns (false, null) if the user cancels the prompt or the login fails. After a
        /// successful login it returns (true, model), where the model is null if the lookup by id
        /// finds nothing. Init runs before the prompt, and the lookup is waited on synchronously.
        /// </summary>
        private static (bool, PointCloudModel) TryLoginExistingSource(ProjectSources.ProjectSource source, string name, string typeId, string modelId)
        {
            source.Init();

            MessageBoxResult result = MessageBox.Show($"Your project contains the point cloud {name} from {typeId}. To load its content, you need to login. Click Ok to proceed with the login process or Cancel to not load this point cloud.", $"Login to {typeId} required", MessageBoxButton.OKCancel, MessageBoxImage.Information);
            if (result != MessageBoxResult.OK) return (false, null);

            bool ok = RunLoginWindow(source, modelId);
            if (!ok) return (false, null);

            var pc = source.FindByModelId(modelId, true).GetAwaiter().GetResult();
            if (pc == null) MessageBox.Show("Login to the data source was successful, but the model could not be found.", "Model not found");
            return (true, pc);
        }

        public static PanoramaModel FetchPanoramaModel(ProjectSources.ProjectSource source, PointCloudModel pc, string panoId)
        {
            if (!(source is ProjectSources.IPanoramaProvider panoProvider)) return null;
            // The fetch runs with no cancellation and blocks until the panorama is returned.
            return panoProvider.FetchSinglePanorama(pc, panoId, CancellationToken.None, true).GetAwaiter().GetResult();
        }

        public static CLI.PanoramaLoader GetPanoramaLoader(ProjectSources.ProjectSource source, PanoramaModel panoModel)
        {
            if (!(source is ProjectSources.IPanoramaProvider panoProvider)) return null;
            return panoProvider.GetPanoLoaderObject(panoModel);
        }
    }
}
