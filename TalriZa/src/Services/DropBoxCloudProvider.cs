/*
 * Keeps the app's tracked cloud file list in step with a Dropbox account, and moves files between
 * that account and local paths, through the Dropbox .NET SDK. Authenticate must run first. It gets
 * a token either from a PKCE browser sign-in, whose redirect arrives as an OpenUrlMessage, or by
 * exchanging stored OAuth1 credentials, and then builds the DropboxClient that the other members
 * use. GetCloudFiles polls at most every five minutes unless forced, following a persisted listing
 * cursor to add, update or remove entries in UpdatedCloudFiles. CloneFiles copies those entries
 * into CloudFiles, and the transfer and folder methods block on the SDK's async calls.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TalriZa.Helpers;
using Galtadex.Mobile;
using TalriZa.Portable;
using Dropbox.Api;
using Dropbox.Api.Files;
using Dropbox.Api.Auth;
using System.Net.Http;
using Xamarin.Forms;

namespace TalriZa.Services
{
    public class DropBoxCloudProvider : CloudProvider
    {
        private const string ApiKey = "YOUR_DROPBOX_APP_KEY";
        private const string ApiSecret = "YOUR_DROPBOX_APP_SECRET";
        /// <summary>
        /// Minimum gap between polls when not forced: a call 200 seconds after the last completed
        /// poll returns false without contacting the server.
        /// </summary>
        private const int ChangePollingSeconds = 300;
        private const string DropBoxRoot = "/";
        /// <summary>
        /// Stays null until Authenticate runs online with a stored token, and is dropped again when
        /// offline or after a new token arrives; Authenticated simply mirrors whether it is set.
        /// </summary>
        private DropboxClient _client;
        private IConnectivity _connectivity;
        /// <summary>
        /// Position in the recursive root listing. When empty, the next poll starts a full listing;
        /// otherwise only changes since this point are fetched. It is saved and restored under the
        /// Cursor setting.
        /// </summary>
        private string _cursor;
        /// <summary>
        /// Starts as the default DateTime, so the first GetCloudFiles call always polls.
        /// </summary>
        private DateTime _lastChangeRequest;
        private const string redirectUri = "com.galtadex.talriza:/oauth";
        /// <summary>
        /// Created for each sign-in attempt and holds the code verifier that ProcessCodeFlowAsync
        /// needs to redeem the returned code; both handlers act only while it is non-null.
        /// </summary>
        private PKCEOAuthFlow _pkce;
        /// <summary>
        /// Completed with true once _refreshToken holds a token, or with false on failure or
        /// browser close; it is replaced before each sign-in so an earlier completed task is not
        /// reused.
        /// </summary>
        private TaskCompletionSource<bool> _tcs = new TaskCompletionSource<bool>();
        private string _refreshToken;
        /// <summary>
        /// Random value sent with the authorize request; a redirect that carries any other state is
        /// ignored.
        /// </summary>
        private string _statePKCE;
        private DropBoxCredentials _credentials = new DropBoxCredentials();


        public DropBoxCloudProvider(IIndexingService indexingService, ISettingsService settingsService, IModelService modelService, IApplicationInfoService applicationInfoService, IConnectivity connectivity) : base(indexingService, settingsService, modelService, applicationInfoService)
        {
            _connectivity = connectivity;
        }

        public override string Description => AppResources.DropBox;

        /// <summary>
        /// Authenticated is cleared first so it stays false if any later step throws. With reset,
        /// GetRefreshToken discards the stored token and runs the browser flow. A non-empty result
        /// is saved and the old client dropped, so a fresh client is built below with the new
        /// token; _client is dropped only when a new token arrives.
        /// </summary>
        public override async Task Authenticate(bool reset = false)
        {
            Authenticated = false;

            // When offline the client is discarded, and the construction step below also requires
            // connectivity, so Authenticated ends false.
            if (!_connectivity.IsConnected && _client != null)
            {
                _client.Dispose();
                _client = null;
            }

            if (reset)
            {
                await Load(true);

                var refreshToken = await GetRefreshToken(reset);

                if (!string.IsNullOrEmpty(refreshToken))
                {
                    await UpdateDropBoxCredentials(new DropBoxCredentials { AccessToken = refreshToken });
                    _client?.Dispose();
                    _client = null;
                }
            }

            // Handle legacy
            if (_credentials.IsLegacy && !string.IsNullOrEmpty(_credentials.LegacySecret) && !string.IsNullOrEmpty(_credentials.LegacyToken))
            {
                // Stored OAuth1 token and secret are exchanged for an OAuth2 token, which then
                // replaces the saved credentials in the same way a browser sign-in does.
                var legacyClient = new DropboxAppClient(ApiKey, ApiSecret);
                var tokenResult = await legacyClient.Auth.TokenFromOauth1Async(_credentials.LegacyToken, _credentials.LegacySecret);

                await UpdateDropBoxCredentials(new DropBoxCredentials { AccessToken = tokenResult.Oauth2Token });
            }

            // A client is built only when a token exists, none is open and the device is online;
            // an existing client is kept as it is.
            if (!string.IsNullOrEmpty(_credentials.AccessToken) && _client == null && _connectivity.IsConnected)
            {
                _client = new DropboxClient(_credentials.AccessToken, ApiKey, ApiSecret);
            }

            Authenticated = _client != null;
        }

        /// <summary>
        /// Only names already in UpdatedCloudFiles, matched ordinally, are deleted on the server;
        /// an unknown name returns false without a request. The call blocks until the delete
        /// finishes, and a server error surfaces as an AggregateException from Wait.
        /// </summary>
        public override bool DeleteCloud(ICloudFileInfo cloudInfo)
        {
            var existing = UpdatedCloudFiles.Cast<DropBoxCloudFileInfo>().FirstOrDefault(x => string.Compare(x.FileName, cloudInfo.FileName, StringComparison.Ordinal) == 0);

            if (existing != null)
            {
                _client.Files.DeleteAsync(Path.Combine(DropBoxRoot, existing.FileName)).Wait();
                return true;
            }

            return false;
        }
        

        #region Public Methods

        /// <summary>
        /// Only AccessToken is persisted. The whole object then replaces _credentials, so the
        /// previous instance's fields, including the legacy token and secret, are no longer
        /// consulted.
        /// </summary>
        public async Task UpdateDropBoxCredentials(DropBoxCredentials credentials)
        {
            await SetCloudSetting("AccessToken", credentials.AccessToken);

            _credentials = credentials;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Fills CloudFiles with new DropBoxCloudFileInfo objects copied from UpdatedCloudFiles, so
        /// later edits to the updated entries do not show through the cloned list. Every entry must
        /// be a DropBoxCloudFileInfo, or the foreach cast throws.
        /// </summary>
        protected override void CloneFiles()
        {
            base.CloneFiles();

            var cloneFiles = new List<ICloudFileInfo>();

            foreach (DropBoxCloudFileInfo dropBoxCloudFile in UpdatedCloudFiles)
            {
                cloneFiles.Add(new DropBoxCloudFileInfo(dropBoxCloudFile.FileName, dropBoxCloudFile.IsFolder, dropBoxCloudFile.Modified, dropBoxCloudFile.IsSynced));
            }

            CloudFiles = cloneFiles;
        }

        /// <summary>
        /// No metadata is read back, so the returned record carries a default DateTime and is
        /// marked synced.
        /// </summary>
        protected override ICloudFileInfo CreateCloudFolder(ICloudFileInfo parent, ICloudFileInfo localInfo)
        {
            try
            {
                _client.Files.CreateFolderAsync(Path.Combine(DropBoxRoot, localInfo.FileName)).GetAwaiter().GetResult();
            }
            catch (ApiException<CreateFolderError> e)
            {
                // A path conflict means something already exists at that path, so it counts as
                // success; any other create error propagates.
                if (!e.ErrorResponse.IsPath || !e.ErrorResponse.AsPath.Value.IsConflict)
                {
                    throw;
                }
            }

            return new DropBoxCloudFileInfo(localInfo.FileName, localInfo.IsFolder, new DateTime(), true);
        }

        /// <summary>
        /// Returns true when a poll ran and false when it was skipped because the last poll was
        /// under ChangePollingSeconds ago and forceUpdate is false. Being offline throws before
        /// that check.
        /// </summary>
        protected override bool GetCloudFiles(SQLitePCL.pretty.IDatabaseConnection dbt, bool forceUpdate)
        {
            if (!_connectivity.IsConnected)
            {
                throw new Exception("No network connection available");
            }

            if ((DateTime.Now - _lastChangeRequest).TotalSeconds > ChangePollingSeconds || forceUpdate)
            {
                // With no cursor this is a fresh start, so the root itself is recorded once, as a
                // synced folder named "".
                if (string.IsNullOrEmpty(_cursor))
                {
                    if (!UpdatedCloudFiles.Any(x => string.Compare(x.FileName, "", StringComparison.Ordinal) == 0))
                    {
                        // Add root
                        AddCloudFile(dbt, new DropBoxCloudFileInfo("", true, new DateTime(), true));
                    }
                }
                ListFolderResult folderResult;
                do
                {
                    if (string.IsNullOrEmpty(_cursor))
                    {
                        // First page of a recursive listing from the root; later pages and later
                        // polls go through the cursor instead.
                        folderResult = _client.Files.ListFolderAsync("", true, false, false, false, true).Result;
                    }
                    else
                    {
                        folderResult = _client.Files.ListFolderContinueAsync(_cursor).Result;
                    }

                    foreach (var entry in folderResult.Entries)
                    {
                        // Each entry path is turned by PathHelper into a name relative to
                        // DropBoxRoot, the form stored in UpdatedCloudFiles and joined back onto
                        // the root by the transfer methods.
                        var relativeFileName = PathHelper.RelativePathTo(DropBoxRoot, entry.PathDisplay);
                        // A deleted entry removes every tracked record with that name, file or
                        // folder. ToList copies the matches so that removing them does not disturb
                        // the query being enumerated.
                        if (entry.IsDeleted)
                        {
                            foreach (DropBoxCloudFileInfo toRemove in UpdatedCloudFiles.Cast<DropBoxCloudFileInfo>().Where(x => string.Compare(x.FileName, relativeFileName, StringComparison.Ordinal) == 0).ToList())
                            {
                                RemoveCloudFile(dbt, toRemove);
                            }
                        }
                        else if (entry.IsFile)
                        {
                            var fileMetaData = entry.AsFile;
                            var existing = UpdatedCloudFiles.Cast<DropBoxCloudFileInfo>().FirstOrDefault(x => string.Compare(x.FileName, relativeFileName, StringComparison.Ordinal) == 0);
                            if (existing == null)
                            {
                                // Add file
                                AddCloudFile(dbt, new DropBoxCloudFileInfo(relativeFileName, false, fileMetaData.ServerModified, false));
                            }
                            else
                            {
                                // A known file is updated only when the server time differs, for
                                // example stored 10:00 against server 10:05. Uploads store
                                // ServerModified, so a file this app just uploaded is not reported
                                // again. A name already tracked as a folder is left alone.
                                if (!existing.IsFolder && fileMetaData.ServerModified != existing.Modified)
                                {
                                    UpdateCloudFile(dbt, existing, new DropBoxCloudFileInfo(relativeFileName, false, fileMetaData.ServerModified, false));
                                }
                            }
                        }
                        else if (entry.IsFolder)
                        {
                            var folderMetaData = entry.AsFolder;
                            var existing = UpdatedCloudFiles.Cast<DropBoxCloudFileInfo>().FirstOrDefault(x => string.Compare(x.FileName, relativeFileName, StringComparison.Ordinal) == 0);
                            // New folders are added unsynced with a default time; folders already
                            // tracked need no update because no time is compared.
                            if (existing == null)
                            {
                                // Add folder
                                AddCloudFile(dbt, new DropBoxCloudFileInfo(relativeFileName, true, new DateTime(), false));
                            }
                        }
                    }

                    // The cursor advances after each page, and the loop repeats while the server
                    // reports more, so one poll drains all pending changes.
                    _cursor = folderResult.Cursor;
                } while (folderResult.HasMore);

                // Poll time and cursor are saved only after every page succeeds. An exception
                // mid-loop leaves the saved cursor unchanged, even though _cursor in memory may
                // already have moved.
                _lastChangeRequest = DateTime.Now;
                SetCloudSetting(dbt, "Cursor", _cursor);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Restores the token and cursor written by UpdateDropBoxCredentials and GetCloudFiles,
        /// defaulting to empty strings, so a restart resumes incremental listing.
        /// </summary>
        protected override void LoadFromState(SQLitePCL.pretty.IDatabaseConnection dbt)
        {
            base.LoadFromState(dbt);

            _credentials.AccessToken = GetCloudSetting(dbt, "AccessToken", "");
            _cursor = GetCloudSetting(dbt, "Cursor", "");
        }

        /// <summary>
        /// Downloads the whole file into a newly created or truncated local file, then reports
        /// progress once after the copy; for example, 2048 bytes copied of a 2048-byte file gives
        /// 100.
        /// </summary>
        protected override void TransferCloudFileToLocalAbsolute(ICloudFileInfo cloudInfo, string fullLocalPath, Action<int> progressCallback)
        {
            using (var response = _client.Files.DownloadAsync(Path.Combine(DropBoxRoot, cloudInfo.FileName)).Result)
            {
                using (var stream = File.Create(fullLocalPath))
                {
                    response.GetContentAsStreamAsync().Result.CopyTo(stream);
                    progressCallback((int)(stream.Length / (double)response.Response.Size * 100.0));
                }
            }
        }

        /// <summary>
        /// Uploads in overwrite mode and records the server's modification time, which
        /// GetCloudFiles compares against, so the next poll sees no change for this upload.
        /// </summary>
        protected override ICloudFileInfo TransferFromLocalAbsoluteToCloudFile(ICloudFileInfo parent, ICloudFileInfo existing, ICloudFileInfo localInfo, string fullLocalPath, Action<int> progressCallback)
        {
            using (var memory = File.OpenRead(fullLocalPath))
            {
                var metaData = _client.Files.UploadAsync(Path.Combine(DropBoxRoot, localInfo.FileName), WriteMode.Overwrite.Instance, body: memory).Result;
                return new DropBoxCloudFileInfo(localInfo.FileName, localInfo.IsFolder, metaData.ServerModified, true);
            }
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// With resetAccessToken the stored token is cleared, which forces the browser flow;
        /// otherwise a stored token is returned at once. The flow waits until HandleOpenUrlMessage
        /// or Browser_BrowserClosed completes _tcs; on false the cleared value is returned. An
        /// exception is logged and yields null.
        /// </summary>
        private async Task<string> GetRefreshToken(bool resetAccessToken = false)
        {
            if (resetAccessToken)
            {
                _credentials.AccessToken = null;
            }

            string refreshToken = _credentials.AccessToken;

            if (string.IsNullOrEmpty(refreshToken))
            {
                try
                {
                    _pkce = new PKCEOAuthFlow();
                    _tcs = new TaskCompletionSource<bool>();
                    // Format "N" gives 32 hex digits with no hyphens.
                    _statePKCE = Guid.NewGuid().ToString("N");
                    // Asks for a code response with offline access, which is what makes the token
                    // response include a refresh token.
                    var authorizeUri = _pkce.GetAuthorizeUri(OAuthResponseType.Code, ApiKey, redirectUri, _statePKCE, false, false, null, false, TokenAccessType.Offline);

                    // The subscription is in place before the browser opens, so the redirect
                    // message cannot arrive before anyone listens for it.
                    MessagingCenterHelper.Subscribe<string>(this, "OpenUrlMessage", HandleOpenUrlMessage);
                    var browser = FreshIOC.Container.Resolve<IBrowser>();
                    browser.BrowserClosed += Browser_BrowserClosed;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        browser.OpenBrowser(authorizeUri.AbsoluteUri);
                    });

                    if (await _tcs.Task)
                    {
                        refreshToken = _refreshToken;
                    }
                    browser.BrowserClosed -= Browser_BrowserClosed;

                    MessagingCenterHelper.Unsubscribe<string>(this, "OpenUrlMessage");

                }
                catch (Exception e)
                {
                    LogHelper.Log(e.ToString());
                    return null;
                }
            }
            return refreshToken;
        }

        /// <summary>
        /// Splits the query on &amp; or ;, and each pair at =. A value that itself contains = is
        /// rejoined, a bare key maps to "", repeated keys are joined with commas, and values stay
        /// percent-encoded as Uri.Query gives them. For example, ?code=a=b&amp;state=x&amp;state=y
        /// gives code "a=b" and state "x,y". A null uri throws, and an empty query returns an empty
        /// dictionary.
        /// </summary>
        public static Dictionary<string, string> DecodeQueryParameters(Uri uri)
        {
            if (uri == null)
                throw new ArgumentNullException("uri");

            if (uri.Query.Length == 0)
                return new Dictionary<string, string>();

            return uri.Query.TrimStart('?')
                            .Split(new[] { '&', ';' }, StringSplitOptions.RemoveEmptyEntries)
                            .Select(parameter => parameter.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries))
                            .GroupBy(parts => parts[0],
                                     parts => parts.Length > 2 ? string.Join("=", parts, 1, parts.Length - 1) : (parts.Length > 1 ? parts[1] : ""))
                            .ToDictionary(grouping => grouping.Key,
                                          grouping => string.Join(",", grouping));
        }


        /// <summary>
        /// Ignored unless a sign-in is in progress and the URL's state matches this attempt's. The
        /// code is redeemed through the same _pkce, so its verifier matches. The outcome completes
        /// _tcs, then the browser is closed on the UI thread. TrySetResult keeps whichever of this
        /// handler and Browser_BrowserClosed finishes first.
        /// </summary>
        private async void HandleOpenUrlMessage(object obj, string url)
        {
            if (_pkce != null && !string.IsNullOrEmpty(url))
            {
                var decoded = DecodeQueryParameters(new Uri(url));

                string state;
                if (string.IsNullOrEmpty(_statePKCE) || !decoded.TryGetValue("state", out state) || !string.Equals(state, _statePKCE, StringComparison.Ordinal))
                {
                    return;
                }

                var got = await _pkce.ProcessCodeFlowAsync(decoded["code"], ApiKey, redirectUri);

                if (got == null)
                {
                    _tcs.TrySetResult(false);
                }
                else
                {
                    _refreshToken = got.RefreshToken;
                    _tcs.TrySetResult(true);
                }

                var browser = FreshIOC.Container.Resolve<IBrowser>();
                Device.BeginInvokeOnMainThread(() =>
                {
                    browser.CloseBrowser();
                });
            }
        }

        /// <summary>
        /// Closing the browser before a redirect arrives ends the wait with false; if the redirect
        /// already completed _tcs, TrySetResult leaves that result in place.
        /// </summary>
        private void Browser_BrowserClosed(object sender, EventArgs e)
        {
            if (_pkce != null)
            {
                _tcs.TrySetResult(false);
            }
        }

        #endregion
    }
}
