/*
 * Keeps a Google Drive copy of the app's file tree in step with the local store through the shared
 * CloudProvider base. Authenticate must run first, because it builds the DriveService that every
 * other Drive call uses. GetCloudFiles either rebuilds the whole list by walking the app folder,
 * or reads the Drive changes feed from a saved cursor at most every 30 seconds. Entries are kept
 * in UpdatedCloudFiles, keyed by Drive id, through the base AddCloudFile, UpdateCloudFile and
 * RemoveCloudFile calls on the given database connection. Uploads and downloads go in 512000-byte
 * chunks and report whole percentages.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Acr.UserDialogs;

using TalriZa.Portable;

using Google.Apis.Auth.OAuth2;
using Google.Apis.Drive.v3;
using Google.Apis.Drive.v3.Data;
using Google.Apis.Services;
using Google.Apis.Upload;

using SQLitePCL.pretty;

using Xamarin.Forms;
using TalriZa.Helpers;
using Galtadex.Mobile;
using System.Threading;

namespace TalriZa.Services
{
    public class GoogleCloudProvider : CloudProvider
    {
        /// <summary>
        /// Only the last segment, taken by Path.GetFileName, is used: it is the Drive folder name
        /// that is searched for and created.
        /// </summary>
        static string CloudRootPath = Path.DirectorySeparatorChar.ToString() + "TalriZa 2.0";
        /// <summary>
        /// The DriveFile scope limits the service to files this app created or opened.
        /// </summary>
        static string[] Scopes = new[] { DriveService.Scope.DriveFile };
        const string ApplicationName = "TalriZa 2.0";

        /// <summary>
        /// Minimum gap between change-feed polls in GetCloudFiles, unless forceUpdate is passed.
        /// </summary>
        const int ChangePollingSeconds = 30;

        IConnectivity _connectivity;
        UserCredential _credential;
        /// <summary>
        /// Drive id of the app folder, set by CheckIfRootFolderPresent; FullUpdate starts its walk
        /// here and RecursePathUsingIdentifier stops here.
        /// </summary>
        string _rootFolderId;
        DriveService _service;
        /// <summary>
        /// Change-feed cursor, persisted as the "StartPageToken" cloud setting; null or empty means
        /// no full scan has been done yet.
        /// </summary>
        string _startPageToken;

        DateTime _lastChangeRequest = DateTime.Now;

        public GoogleCloudProvider(IIndexingService indexingService, ISettingsService settingsService, IModelService modelService, IConnectivity connectivity, IApplicationInfoService applicationInfoService) : base(indexingService, settingsService, modelService, applicationInfoService)
        {
            _connectivity = connectivity;
        }

        public override string Description => AppResources.GoogleDrive;

        /// <summary>
        /// Authenticated stays false until every step succeeds, so a throw leaves the provider
        /// unauthenticated. With reset, stored tokens are cleared first, which forces a fresh
        /// authorization, and the list is reloaded afterwards. The stored "IsLegacy" flag picks
        /// which client secrets are used, and "user" is the same key that UpdateGoogleCredentials
        /// writes to.
        /// </summary>
        public override async Task Authenticate(bool reset = false)
        {
            Authenticated = false;

            SettingsDataStore dataStore = new SettingsDataStore();
            if (reset)
                await dataStore.ClearAsync();

            var ais = ApplicationInfoService;

            var isLegacy = await dataStore.GetAsync<bool>("IsLegacy");
            using (var stream = ais.GetGoogleSecrets(isLegacy))
            {
                _credential =
                    await GoogleWebAuthorizationBroker.AuthorizeAsync(
                        GoogleClientSecrets.Load(stream).Secrets,
                        Scopes,
                        "user",
                        CancellationToken.None,
                        dataStore);
            }

            // The previous service is disposed before it is replaced, so a repeated Authenticate
            // does not leave the old client open.
            _service?.Dispose();
            _service = new DriveService(new BaseClientService.Initializer()
            {
                HttpClientInitializer = _credential,
                ApplicationName = ApplicationName
            });

            if (reset)
                await Load(true);

            Authenticated = true;

        }

        /// <summary>
        /// Matches by file name, ignoring case under the current culture, and deletes only the
        /// first match with a blocking call. It returns false when nothing matches.
        /// UpdatedCloudFiles is not changed here.
        /// </summary>
        public override bool DeleteCloud(ICloudFileInfo cloudInfo)
        {
            var cloudFile = UpdatedCloudFiles.Cast<GoogleCloudFileInfo>().FirstOrDefault(x => string.Compare(x.FileName, cloudInfo.FileName, StringComparison.CurrentCultureIgnoreCase) == 0);
            if (cloudFile != null)
            {
                _service.Files.Delete(cloudFile.Id).Execute();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Replaces the base clones with new GoogleCloudFileInfo objects, so CloudFiles keeps each
        /// Drive id and sync flag without sharing instances with UpdatedCloudFiles.
        /// </summary>
        protected override void CloneFiles()
        {
            base.CloneFiles();
            var newClones = new List<ICloudFileInfo>();
            foreach (GoogleCloudFileInfo cloudFile in UpdatedCloudFiles)
            {
                newClones.Add(new GoogleCloudFileInfo(cloudFile.FileName, cloudFile.IsFolder, cloudFile.Modified, cloudFile.Id, cloudFile.IsSynced));
            }
            CloudFiles = newClones;
        }

        /// <summary>
        /// The parent must be a GoogleCloudFileInfo, because its Id becomes the Drive parent. The
        /// folder is named after the last path segment, but the returned entry keeps the full
        /// relative path and is marked synced.
        /// </summary>
        protected override ICloudFileInfo CreateCloudFolder(ICloudFileInfo parent, ICloudFileInfo localInfo)
        {
            Google.Apis.Drive.v3.Data.File fileMetadata = new Google.Apis.Drive.v3.Data.File();
            fileMetadata.Name = Path.GetFileName(localInfo.FileName);
            fileMetadata.MimeType = "application/vnd.google-apps.folder";
            fileMetadata.Parents = new List<string>();
            fileMetadata.Parents.Add((parent as GoogleCloudFileInfo).Id);
            FilesResource.CreateRequest request = _service.Files.Create(fileMetadata);
            request.Fields = "id, name, parents, trashed, mimeType, modifiedTime";
            Google.Apis.Drive.v3.Data.File file = request.Execute();
            return new GoogleCloudFileInfo(localInfo.FileName, localInfo.IsFolder, file.ModifiedTime.Value, file.Id, true);
        }

        /// <summary>
        /// The name search covers the whole drive, not just its top level. With no match the folder
        /// is created with an empty parent list; with several matches the first one returned is
        /// used. An entry with an empty name stands for the root in UpdatedCloudFiles and is added
        /// once. It returns true in every case.
        /// </summary>
        private bool CheckIfRootFolderPresent(IDatabaseConnection dbt)
        {
            FilesResource.ListRequest listRequest = _service.Files.List();
            listRequest.Fields = "nextPageToken, files(id, name, parents, trashed, mimeType, modifiedTime)";
            listRequest.Q = "mimeType='application/vnd.google-apps.folder' and trashed=false and name='" + Path.GetFileName(CloudRootPath) + "'";
            FileList fileList = listRequest.Execute();
            if (fileList.Files.Count == 0)
            {
                Google.Apis.Drive.v3.Data.File fileMetadata = new Google.Apis.Drive.v3.Data.File();
                fileMetadata.Name = Path.GetFileName(CloudRootPath);
                fileMetadata.MimeType = "application/vnd.google-apps.folder";
                fileMetadata.Parents = new List<string>();
                Google.Apis.Drive.v3.Data.File file = _service.Files.Create(fileMetadata).Execute();
                _rootFolderId = file.Id;
            }
            else
            {
                _rootFolderId = fileList.Files[0].Id;
            }

            if (!UpdatedCloudFiles.Any(x => string.Compare(x.FileName, "", StringComparison.CurrentCultureIgnoreCase) == 0))
            {
                AddCloudFile(dbt, new GoogleCloudFileInfo("", true, new DateTime(0), _rootFolderId, true));
            }
            return true;
        }

        /// <summary>
        /// Throws when offline. With no cursor it rebuilds everything; after more than 30 seconds,
        /// or when forced, it reads changes; otherwise it returns false without calling Drive. True
        /// means the list may have changed.
        /// </summary>
        protected override bool GetCloudFiles(IDatabaseConnection dbt, bool forceUpdate)
        {

            if (!_connectivity.IsConnected)
                throw new Exception("No network connection available");

            // Initial population
            if (string.IsNullOrEmpty(_startPageToken))
            {
                // The cursor is taken before the scan, so changes made while the scan runs appear
                // in the next poll instead of being lost.
                GetDriveInfo(dbt);

                // The cached entries and pending actions are cleared, and a local sync is forced,
                // so the rebuilt list starts empty.
                UpdatedCloudFiles = new List<ICloudFileInfo>();
                ClearCloudFiles(dbt);
                ClearCloudActions(dbt);
                ForceLocalSync();

                CheckIfRootFolderPresent(dbt);
                FullUpdate(dbt);
                _lastChangeRequest = DateTime.Now;
                return true;
            }
            else if ((DateTime.Now - _lastChangeRequest).TotalSeconds > ChangePollingSeconds || forceUpdate)
            {
                if (CheckIfRootFolderPresent(dbt))
                {
                    var result = GetChanges(dbt) ;
                    _lastChangeRequest = DateTime.Now;
                    return result;
                }
                else
                {
                    UpdatedCloudFiles = new List<ICloudFileInfo>();
                    ClearCloudFiles(dbt);
                    ClearCloudActions(dbt);
                    ForceLocalSync();
                    FullUpdate(dbt);

                    // CloudActions is cleared through Device.BeginInvokeOnMainThread, so this runs
                    // later on the main thread, not before return.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        CloudActions.Clear();
                    });

                    _lastChangeRequest = DateTime.Now;
                    return true;
                }
            }

            return false;
        }

        protected override void LoadFromState(IDatabaseConnection dbt)
        {
            base.LoadFromState(dbt);
            // An empty default leaves the cursor unset, so the next GetCloudFiles does a full
            // scan.
            _startPageToken = this.GetCloudSetting<string>(dbt, "StartPageToken", "");
        }

        /// <summary>
        /// Size is fetched first to turn bytes into a percentage: 256000 of 1024000 bytes reports
        /// 25. The call blocks on DownloadAsync through Result. FileMode.Create truncates any
        /// existing local file. A reported exception or a short byte count is turned into a throw.
        /// </summary>
        protected override void TransferCloudFileToLocalAbsolute(ICloudFileInfo cloudInfo, string fullLocalPath, Action<int> progressCallback)
        {

            FilesResource.GetRequest getRequest = _service.Files.Get((cloudInfo as GoogleCloudFileInfo).Id);
            getRequest.Fields = "id, size";
            var info = getRequest.Execute();

            getRequest.MediaDownloader.ChunkSize = 512000;
            getRequest.MediaDownloader.ProgressChanged +=
                (Google.Apis.Download.IDownloadProgress obj) =>
                {
                    progressCallback?.Invoke((int)((obj.BytesDownloaded / (double)info.Size.Value) * 100.0));

                    // Cancellation is checked on each progress report by throwing from inside the
                    // handler.
                    if (IsCancelled)
                        throw new Exception("Download cancelled");
                };
            using (var stream = new FileStream(fullLocalPath, FileMode.Create))
            {
                var progress = getRequest.DownloadAsync(stream).Result;
                if (progress.Exception != null || progress.BytesDownloaded < info.Size)
                    throw progress.Exception ?? new Exception("Download of " + cloudInfo.FileName + " failed");
            }
        }

        /// <summary>
        /// With no existing entry, the file is created under the parent's Drive id; otherwise the
        /// content of the existing id is replaced. The update sends empty metadata, so the name and
        /// parents stay unchanged. The requested fields make Id and ModifiedTime available in
        /// ResponseBody. The result is marked synced and keeps localInfo's relative path.
        /// </summary>
        protected override ICloudFileInfo TransferFromLocalAbsoluteToCloudFile(ICloudFileInfo parent, ICloudFileInfo existing, ICloudFileInfo localInfo, string fullLocalPath, Action<int> progressCallback)
        {

            Google.Apis.Drive.v3.Data.File result;
            if (existing == null)
            {
                Google.Apis.Drive.v3.Data.File metaData = new Google.Apis.Drive.v3.Data.File();
                metaData.Name = Path.GetFileName(localInfo.FileName);
                metaData.Parents = new List<string>();
                metaData.Parents.Add((parent as GoogleCloudFileInfo).Id);

                FilesResource.CreateMediaUpload request;
                using (var stream = new FileStream(fullLocalPath, FileMode.Open))
                {
                    request = _service.Files.Create(metaData, stream, "application/octet-stream");
                    request.Fields = "id, name, parents, trashed, mimeType, modifiedTime";
                    var fileSize = stream.Length;

                    request.ChunkSize = 512000; // 512KB chunks
                    request.ProgressChanged +=
                        (Google.Apis.Upload.IUploadProgress obj) =>
                        {
                            // The percentage is taken against the local stream length: 512000 of
                            // 2048000 bytes sent gives 25.
                            progressCallback?.Invoke((int)((obj.BytesSent / (double)fileSize) * 100.0));

                            if (IsCancelled)
                                throw new Exception("Upload cancelled");
                        };
                    var progress = request.Upload();
                    // A short byte count counts as failure even when the library reports no
                    // exception.
                    if (progress.Exception != null || progress.BytesSent < fileSize)
                        throw progress.Exception ?? new Exception("Upload of " + localInfo.FileName + " failed");
                }
                result = request.ResponseBody;
            }
            else
            {
                Google.Apis.Drive.v3.Data.File metaData = new Google.Apis.Drive.v3.Data.File();
                FilesResource.UpdateMediaUpload request;
                using (var stream = new FileStream(fullLocalPath, FileMode.Open))
                {
                    request = _service.Files.Update(metaData, (existing as GoogleCloudFileInfo).Id, stream, "application/octet-stream");
                    request.Fields = "id, name, parents, trashed, mimeType, modifiedTime";
                    var fileSize = stream.Length;

                    request.ChunkSize = 512000; // 512KB chunks
                    request.ProgressChanged +=
                        (Google.Apis.Upload.IUploadProgress obj) =>
                        {
                            progressCallback?.Invoke((int)((obj.BytesSent / (double)fileSize) * 100.0));

                            if (IsCancelled)
                                throw new Exception("Upload cancelled");
                        };
                    var progress = request.Upload();
                    if (progress.Exception != null || progress.BytesSent < fileSize)
                        throw progress.Exception ?? new Exception("Upload of " + localInfo.FileName + " failed");
                }
                result = request.ResponseBody;
            }

            return new GoogleCloudFileInfo(localInfo.FileName, localInfo.IsFolder, result.ModifiedTime.Value, result.Id, true);
        }

        /// <summary>
        /// Lists the direct children of one folder, including trashed items, since the query has no
        /// trashed filter. It follows nextPageToken until the token is null or empty.
        /// </summary>
        List<Google.Apis.Drive.v3.Data.File> GetCloudFileList(string folderId)
        {
            FilesResource.ListRequest listRequest = _service.Files.List();
            listRequest.Q = "'" + folderId + "' in parents";
            var files = new List<Google.Apis.Drive.v3.Data.File>();
            listRequest.Fields = "nextPageToken, files(id, name, parents, trashed, mimeType, modifiedTime)";
            do
            {
                var fileList = listRequest.Execute();
                files.AddRange(fileList.Files);
                listRequest.PageToken = fileList.NextPageToken;
            } while (listRequest.PageToken != null && listRequest.PageToken.Length > 0);
            return files;
        }

        /// <summary>
        /// Breadth-first walk from the app folder: allFolders grows while the loop runs, which is
        /// why an index loop is used. The Contains check keeps a folder reached through two parents
        /// from being listed twice. Only non-trashed files that have exactly one path to the root
        /// are recorded; files with none or with several are skipped.
        /// </summary>
        private void FullUpdate(IDatabaseConnection dbt)
        {
            var allFiles = new List<Google.Apis.Drive.v3.Data.File>();
            var allFolders = new List<string>();
            allFolders.Add(_rootFolderId);

            for (int i = 0; i < allFolders.Count; i++)
            {
                var result = GetCloudFileList(allFolders[i]);
                allFiles.AddRange(result);
                foreach (var folder in result.Where(x => x.MimeType == "application/vnd.google-apps.folder").Select(x => x.Id))
                {
                    if (!allFolders.Contains(folder))
                        allFolders.Add(folder);
                }
            }

            foreach (var file in allFiles)
            {
                if (!file.Trashed.Value)
                {
                    var allPaths = new List<string>();
                    RecursePathUsingIdentifier(file.Id, allFiles, "", allPaths);
                    if (allPaths.Count == 1)
                    {
                        var isFolder = file.MimeType == "application/vnd.google-apps.folder";

                        // The absolute path built by RecursePathUsingIdentifier starts with a
                        // separator, and it is made relative to the bare separator to match the
                        // keys stored in UpdatedCloudFiles.
                        var relativePath = PathHelper.RelativePathTo($"{Path.DirectorySeparatorChar}", allPaths[0]);
                        var existingFile = UpdatedCloudFiles.Cast<GoogleCloudFileInfo>().FirstOrDefault(x => string.Compare(relativePath, x.FileName, StringComparison.CurrentCultureIgnoreCase) == 0);
                        if (existingFile == null)
                        {
                            AddCloudFile(dbt, new GoogleCloudFileInfo(relativePath, isFolder, file.ModifiedTime.Value, file.Id, false));
                        }
                        else
                        {
                            // The entry counts as synced only when Drive's modified time equals
                            // the stored one.
                            UpdateCloudFile(dbt, existingFile, new GoogleCloudFileInfo(relativePath, isFolder, file.ModifiedTime.Value, file.Id, file.ModifiedTime.Value == existingFile.Modified));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pages the changes feed from the saved cursor. NewStartPageToken appears only on the last
        /// page and becomes the next cursor, which is saved once all changes have been applied.
        /// </summary>
        private bool GetChanges(IDatabaseConnection dbt)
        {
            string pageToken = _startPageToken;

            var allChanges = new List<Google.Apis.Drive.v3.Data.Change>();
            while (pageToken != null)
            {
                var request = _service.Changes.List(pageToken);
                request.Fields = "newStartPageToken, nextPageToken, changes(removed, fileId, file)";
                var changes = request.Execute();
                allChanges.AddRange(changes.Changes);

                if (changes.NewStartPageToken != null)
                    // Last page, save this token for the next polling interval
                    _startPageToken = changes.NewStartPageToken;
                pageToken = changes.NextPageToken;
            }

            foreach (var change in allChanges)
            {
                // Short-circuiting means File is read only when Removed is false. Every entry with
                // that id is removed, using a ToList copy because RemoveCloudFile changes the
                // collection.
                if (change.Removed.Value || change.File.Trashed.Value)
                {
                    foreach (var c2 in UpdatedCloudFiles.Cast<GoogleCloudFileInfo>().Where(x => x.Id == change.FileId).ToList())
                        RemoveCloudFile(dbt, c2);
                }
                else
                {
                    var isFolder = change.File.MimeType == "application/vnd.google-apps.folder";
                    // Only the first parent is used. A change whose parent is not in the list,
                    // such as a file outside the app folder, is ignored.
                    var parentInfo = UpdatedCloudFiles.Cast<GoogleCloudFileInfo>().FirstOrDefault(x => x.Id == change.File.Parents[0]);
                    if (parentInfo != null)
                    {
                        var currentInfo = UpdatedCloudFiles.Cast<GoogleCloudFileInfo>().FirstOrDefault(x => x.Id == change.File.Id);
                        if (currentInfo == null)
                        {
                            AddCloudFile(dbt, new GoogleCloudFileInfo(Path.Combine(parentInfo.FileName, change.File.Name), isFolder, change.File.ModifiedTime.Value, change.File.Id, false));
                        }
                        else
                        {
                            // For a known entry, only a file whose modified time changed is
                            // updated. Folders are not updated, and neither are renames or moves
                            // that keep the same time.
                            if (!currentInfo.IsFolder && change.File.ModifiedTime.Value != currentInfo.Modified)
                            {
                                UpdateCloudFile(dbt, currentInfo, new GoogleCloudFileInfo(Path.Combine(parentInfo.FileName, change.File.Name), isFolder, change.File.ModifiedTime.Value, change.File.Id, false));
                            }
                        }
                    }
                }
            }
            this.SetCloudSetting(dbt, "StartPageToken", _startPageToken);
            // True whenever the feed returned anything, even if every change was ignored.
            return allChanges.Count > 0;
        }

        private void GetDriveInfo(IDatabaseConnection dbt)
        {
            // Fetches the current cursor and saves it, so only changes made after this point are
            // read later.
            StartPageToken sptg = _service.Changes.GetStartPageToken().Execute();
            _startPageToken = sptg.StartPageTokenValue;
            this.SetCloudSetting(dbt, "StartPageToken", _startPageToken);
        }

        /// <summary>
        /// Stores the tokens under "user", the key Authenticate passes to AuthorizeAsync, so the
        /// next Authenticate can load them from this store instead of starting a new authorization.
        /// IsLegacy later picks the client secrets.
        /// </summary>
        public async Task UpdateGoogleCredentials(GoogleCredentials credentials)
        {
            var datastore = new SettingsDataStore();
            await datastore.StoreAsync("user", new Google.Apis.Auth.OAuth2.Responses.TokenResponse()
                {
                    AccessToken = credentials.AccessCode,
                    RefreshToken = credentials.RefreshCode
                });
            await datastore.StoreAsync("IsLegacy", credentials.IsLegacy);
        }

        /// <summary>
        /// Climbs from a file through its parents, adding names in front, and records one absolute
        /// path each time it reaches the root. With several parents it records several paths;
        /// trashed or unknown ids record none. Example: x.txt in folder F under the root gives
        /// "x.txt", then "F/x.txt", then a separator followed by "F/x.txt".
        /// </summary>
        void RecursePathUsingIdentifier(string id, IList<Google.Apis.Drive.v3.Data.File> files, string currentPath, List<string> allPaths)
        {
            if (id == _rootFolderId)
            {
                allPaths.Add($"{Path.DirectorySeparatorChar}{currentPath}");
                return;
            }

            foreach (var f in files)
            {
                if (f.Id == id)
                {
                    if (f.Trashed.HasValue && f.Trashed.Value)
                        continue;

                    var newPath = Path.Combine(f.Name, currentPath);
                    if (f.Parents != null)
                    {
                        foreach (var p in f.Parents)
                            RecursePathUsingIdentifier(p, files, newPath, allPaths);
                    }
                    return;
                }
            }
        }
    }
}
