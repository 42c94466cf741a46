using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UIComponents.ProjectSources;

namespace UIComponents
{
    /// <summary>
    /// Source and Model keep the values of the latest attempt, even a failed one.
    /// </summary>
    public class InsertUrlService
    {
        public ProjectSource Source { get; private set; }
        public PointCloudModel Model { get; private set; }
        public bool HasError { get; private set; }
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Handles the async insertion of an online-URL into the ui. Looks for model starting at rawUrl.
        /// </summary>
        /// <param name="rawUrl">The url pasted by the user in the InsertUrlDialog</param>
        /// <param name="ct">Cancellation token from the dialog</param>
        public async Task<bool> PrepareInsertAsync(string rawUrl, CancellationToken ct, bool sync = false)
        {
            // A whitespace-only URL passes this check and is rejected by the URI parse instead.
            if (string.IsNullOrEmpty(rawUrl))
            {
                HasError = true;
                ErrorMessage = "Please enter a URL";
                return false;
            }

            // Uri can be e.g. .../metadata.json => /metadata.json will be trimmed and the rest used as URL
            string[] suffixesToTrim = {
                "/metadata.json",
                "/octree.bin",
                "/hierarchy.bin",
                "/cloud.js",
                "/index.html",
                "/ept.json",
            };

            // Only absolute http or https URLs are accepted; local paths and other schemes fail
            // here.
            if (Uri.TryCreate(rawUrl, UriKind.Absolute, out var uriResult)
                && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps))
            {
                string match = suffixesToTrim.FirstOrDefault(suffix => rawUrl.EndsWith(suffix, StringComparison.OrdinalIgnoreCase));
                if (match != null) rawUrl = rawUrl.Substring(0, rawUrl.Length - match.Length);
            }
            else
            {
                HasError = true;
                ErrorMessage = "Please enter a valid URL";
                return false;
            }

            // Cancellation returns false without touching HasError or ErrorMessage.
            if (ct.IsCancellationRequested) return false;

            // In Normal mode: fetch model from url (before even adding it to the project)
            try
            {
                string modelId = rawUrl.TrimEnd('/');

                Source = await ProjectSourcesManager.Instance.GetTransientSource("Http", "", modelId, false);
                Model = await Source.FetchSingleModel(modelId, ct, false);

                // Auth Flow: maybe this needs login (e.g. via sciebo)
                if (Model == null && Source is IRemoteProjectSource && Source.State == ProjectSource.SourceState.LoginNeeded)
                {
                    if (!Source.IsInitialized)
                        Source.Init();

                    // Directly opens a minimal version of the SourceProperties dialog to let the user authenticate
                    bool isLoggedIn = ModelDataInteractive.RunLoginWindow(Source, modelId);

                    // After a successful login the model is fetched once more; if it is still
                    // null, the not-found message below applies.
                    if (isLoggedIn && !ct.IsCancellationRequested)
                        // Create the pc model (also triggered in InsertFolderDialogModel.LoadFolderContent())
                        Model = await Source.FetchSingleModel(modelId, ct, false);
                    else
                    {
                        HasError = true;
                        ErrorMessage = "Login was cancelled or did not complete. Please log in to access this point cloud.";
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures from source lookup, fetching or the login window surface only as the
                // exception message.
                HasError = true;
                ErrorMessage = ex.Message;
                return false;
            }

            if (ct.IsCancellationRequested) return false;

            // Check if Model Creation was unsuccesfull (i.e. the url does not point at the right urls)
            if (Model == null)
            {
                HasError = true;
                ErrorMessage = "Could not locate the point cloud. Please make sure, the files metadata.json, hierarchy.bin and octree.bin exist under the given URL.";
                return false;
            }

            // Clears any error left by an earlier call on the same instance.
            HasError = false;
            ErrorMessage = string.Empty;
            return true;
        }
    }
}
