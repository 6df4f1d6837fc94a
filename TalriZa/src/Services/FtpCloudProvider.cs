/*
 * Keeps the tracked cloud file list in step with an FTP server through FluentFTP, storing
 * everything under a TalriZa 2.0 folder inside the login's working directory. Authenticate must
 * succeed first. On reset it pushes a settings page, hands that page a TaskCompletionSource and
 * waits for the credentials; it then saves them, connects on a worker thread and creates the root
 * folder if it is absent. GetCloudFiles walks the whole tree recursively, at most every 30 seconds
 * unless forced, adding, updating or removing entries in UpdatedCloudFiles. Transfers turn a
 * failed FluentFTP status into an exception.
 */
using System;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.PageModels;
using TalriZa.Portable;
using FluentFTP;
using TalriZa.Helpers;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Net;

namespace TalriZa.Services
{
    public class FtpCloudProvider : CloudProvider
    {
        /// <summary>
        /// Tolerance for differences in modification time: a stored 10:00:00 against a listed
        /// 10:00:01.5 is not an update, while 10:00:03 is.
        /// </summary>
        private const int SecondsChangeHisto = 2;
        /// <summary>
        /// Minimum gap between full tree walks when not forced.
        /// </summary>
        private const int ChangePollingSeconds = 30;
        private const string RootFolder = "TalriZa 2.0";

        private FtpClient _client;
        private IConnectivity _connectivity;
        private DateTime _lastChangeRequest;
        /// <summary>
        /// Handed to the settings page, which completes it with the entered credentials or null.
        /// </summary>
        private TaskCompletionSource<FtpCredentials> _tcs;
        private FtpCredentials _credentials = new FtpCredentials();
        /// <summary>
        /// Absolute remote path of the sync folder, empty until a connection is made; every remote
        /// path is this joined with a tracked relative name.
        /// </summary>
        private string _root = "";

        public FtpCloudProvider(IIndexingService indexingService, ISettingsService settingsService, IModelService modelService, IApplicationInfoService applicationInfoService, IConnectivity connectivity) : base(indexingService, settingsService, modelService, applicationInfoService)
        {
            _connectivity = connectivity;
        }

        public override string Description => Portable.AppResources.FTP;

        /// <summary>
        /// An existing connection is reused unless reset is requested. When offline the client is
        /// closed and dropped, and no new one is made, so Authenticated ends false.
        /// </summary>
        public override async Task Authenticate(bool reset = false)
        {
            Authenticated = false;

            if (!_connectivity.IsConnected && _client != null)
            {
                _client.Disconnect();
                _client.Dispose();
                _client = null;
            }

            if (_client == null || reset)
            {
                if (reset)
                {
                    _tcs = new TaskCompletionSource<FtpCredentials>();

                    var navigationContainer = new FreshNavigationContainer<CloudFtpSettingsPageModel, CloudFtpSettingsPageModelParameter>(FreshIOC.Container.Resolve<CloudFtpSettingsPageModel>(), ColorHelper.GaltadexOrange, new CloudFtpSettingsPageModelParameter(_tcs), "FtpSetting");
                    await FreshIOC.Container.Resolve<IFreshNavigationService>("DefaultNavigationServiceName").PushPage(navigationContainer.NavigationPage, true, true);

                    // A null result counts as cancellation and aborts with an exception; state is
                    // reloaded and credentials saved only after the user confirms input.
                    var result = await _tcs.Task;

                    if (result != null)
                    {
                        await Load(true);
                        await UpdateFtpCredentials(result);
                    }
                    else
                    {
                        throw new Exception("User cancelled authentication");
                    }
                }

                if (!string.IsNullOrEmpty(_credentials.HostName) && _connectivity.IsConnected)
                {
                    var client = new FtpClient();
                    // Connect blocks, so it runs on a worker thread, with the properties set just
                    // before connecting.
                    await Task.Run(() => 
                    {
                        client.Host = _credentials.HostName;
                        client.Port = _credentials.Port;
                        client.Credentials = new NetworkCredential(_credentials.UserName, _credentials.Password);
                        client.Connect();
                    });

                    // On a failed connect the new client is disposed, _client cleared and an
                    // exception thrown, so Authenticated stays false.
                    if (!client.IsConnected)
                    {
                        client.Dispose();
                        _client = null;
                        throw new Exception("Unable to connect to ftp host");
                    }

                    _client = client;

                    // For example, "/home/u" gives "/home/u/TalriZa 2.0".
                    _root = Path.Combine(_client.GetWorkingDirectory(), RootFolder);
                }
            }

            // Runs on every successful call, so a root folder removed on the server is recreated
            // even when the connection is reused.
            if (_client != null && !_client.DirectoryExists(_root))
            {
                _client.CreateDirectory(_root);
            }

            Authenticated = _client != null;
        }

        /// <summary>
        /// Only tracked names are deleted, and the tracked IsFolder flag chooses between directory
        /// and file deletion. An untracked name returns false without contacting the server.
        /// </summary>
        public override bool DeleteCloud(ICloudFileInfo cloudInfo)
        {
            var existing = UpdatedCloudFiles.Cast<FtpCloudFileInfo>().FirstOrDefault(x => string.Compare(x.FileName, cloudInfo.FileName, StringComparison.Ordinal) == 0);

            if (existing != null)
            {
                if (existing.IsFolder)
                {
                    _client.DeleteDirectory(Path.Combine(_root, existing.FileName));
                }else
                {
                    _client.DeleteFile(Path.Combine(_root, existing.FileName));
                }
                return true;
            }

            return false;
        }

        #region Public Methods

        /// <summary>
        /// All four values, password included, are saved as cloud settings before _credentials is
        /// replaced; LoadFromState reads them back under the same keys.
        /// </summary>
        public async Task UpdateFtpCredentials(FtpCredentials credentials)
        {
            await SetCloudSetting("HostName", credentials.HostName);
            await SetCloudSetting("Port", credentials.Port);
            await SetCloudSetting("UserName", credentials.UserName);
            await SetCloudSetting("Password", credentials.Password);

            _credentials = credentials;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Fills CloudFiles with fresh copies of each entry, so later edits to UpdatedCloudFiles do
        /// not show through. Every entry must be an FtpCloudFileInfo, or the cast throws.
        /// </summary>
        protected override void CloneFiles()
        {
            base.CloneFiles();

            var cloneFiles = new List<ICloudFileInfo>();

            foreach (FtpCloudFileInfo ftpCloudFile in UpdatedCloudFiles)
            {
                cloneFiles.Add(new FtpCloudFileInfo(ftpCloudFile.FileName, ftpCloudFile.IsFolder, ftpCloudFile.Modified, ftpCloudFile.IsSynced));
            }

            CloudFiles = cloneFiles;
        }

        /// <summary>
        /// Reads the new folder's server time back so the returned synced record carries it.
        /// </summary>
        protected override ICloudFileInfo CreateCloudFolder(ICloudFileInfo parent, ICloudFileInfo localInfo)
        {
            _client.CreateDirectory(Path.Combine(_root, localInfo.FileName));
            var dateTime = _client.GetModifiedTime(Path.Combine(_root, localInfo.FileName));

            return new FtpCloudFileInfo(localInfo.FileName, localInfo.IsFolder, dateTime, true);
        }

        /// <summary>
        /// There is no change cursor, so each poll lists the entire tree from the root. The time is
        /// stamped only after the walk, so a failed walk leaves the next call free to retry at
        /// once.
        /// </summary>
        protected override bool GetCloudFiles(SQLitePCL.pretty.IDatabaseConnection dbt, bool forceUpdate)
        {
            if (!_connectivity.IsConnected)
            {
                throw new Exception("No network connection available");
            }

            if ((DateTime.Now - _lastChangeRequest).TotalSeconds > ChangePollingSeconds || forceUpdate)
            {
                InternalGetCloudFiles(dbt, "");
                _lastChangeRequest = DateTime.Now;
                return true;
            }
            return false;
        }

        protected override void LoadFromState(SQLitePCL.pretty.IDatabaseConnection dbt)
        {
            base.LoadFromState(dbt);

            _credentials.HostName = GetCloudSetting(dbt, "HostName", "");
            // Port falls back to 21, the standard FTP control port.
            _credentials.Port = GetCloudSetting(dbt, "Port", 21);
            _credentials.UserName = GetCloudSetting(dbt, "UserName", "");
            _credentials.Password = GetCloudSetting(dbt, "Password", "");
        }

        protected override void TransferCloudFileToLocalAbsolute(ICloudFileInfo cloudInfo, string fullLocalPath, Action<int> progressCallback)
        {
            // A failed status from FluentFTP becomes an exception, so callers never mistake a
            // failed transfer for success.
            var result = _client.DownloadFile(fullLocalPath, Path.Combine(_root, cloudInfo.FileName));
            if (result == FtpStatus.Failed)
            {
                throw new Exception("Failed to download file to ftp");
            }
        }

        /// <summary>
        /// Reading the modification time after the upload stores the server's own clock, which the
        /// next walk compares within SecondsChangeHisto.
        /// </summary>
        protected override ICloudFileInfo TransferFromLocalAbsoluteToCloudFile(ICloudFileInfo parent, ICloudFileInfo existing, ICloudFileInfo localInfo, string fullLocalPath, Action<int> progressCallback)
        {
            var result = _client.UploadFile(fullLocalPath, Path.Combine(_root, localInfo.FileName));
            if (result == FtpStatus.Failed)
            {
                throw new Exception("Failed to upload file to ftp");
            }

            var dateTime = _client.GetModifiedTime(Path.Combine(_root, localInfo.FileName));
            return new FtpCloudFileInfo(localInfo.FileName, localInfo.IsFolder, dateTime, true);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Walks one directory, given by its path relative to _root ("" for the root), and recurses
        /// into subdirectories. A path that no longer exists on the server is skipped without
        /// touching its tracked entries.
        /// </summary>
        private void InternalGetCloudFiles(SQLitePCL.pretty.IDatabaseConnection dbt, string path)
        {
            var fullPath = Path.Combine(_root, path);
            if (_client.DirectoryExists(fullPath))
            {
                var dirDateTime = _client.GetModifiedTime(fullPath);

                // An untracked folder is added; only the root is marked synced.
                if ((UpdatedCloudFiles.FirstOrDefault(x => string.Compare(x.FileName, path, StringComparison.Ordinal) == 0)) == null)
                {
                    // Add folder
                    AddCloudFile(dbt, new FtpCloudFileInfo(path, true, dirDateTime, string.IsNullOrEmpty(path)));
                }

                var items = _client.GetListing(fullPath);
                // Tracked direct children of this folder, captured before the listing is applied.
                // For path "docs", "docs/a.txt" is included but "docs/sub/b.txt" is not, and the
                // root entry "" is excluded. At the root, Path.GetDirectoryName of a top-level
                // name gives "".
                var originalCloudFiles = UpdatedCloudFiles.Where(x => !string.IsNullOrEmpty(x.FileName) && string.Compare(Path.GetDirectoryName(x.FileName), path, StringComparison.Ordinal) == 0).ToList();

                foreach (var item in items)
                {
                    if (item.Type == FtpFileSystemObjectType.Directory)
                    {
                        // Subfolders recurse and add themselves if untracked.
                        InternalGetCloudFiles(dbt, Path.Combine(path, item.Name));
                    }
                    else if (item.Type == FtpFileSystemObjectType.File)
                    {
                        var existingFile = UpdatedCloudFiles.FirstOrDefault(x => string.Compare(x.FileName, Path.Combine(path, item.Name), StringComparison.Ordinal) == 0);
                        if ((existingFile) == null)
                        {
                            // Add file
                            AddCloudFile(dbt, new FtpCloudFileInfo(Path.Combine(path, item.Name), false, item.Modified, false));
                        }
                        else if (Math.Abs((existingFile.Modified - item.Modified).TotalSeconds) > SecondsChangeHisto)
                        {
                            // Update file
                            UpdateCloudFile(dbt, existingFile, new FtpCloudFileInfo(Path.Combine(path, item.Name), false, item.Modified, false));
                        }
                    }
                }

                foreach (var existingCloudItem in originalCloudFiles)
                {
                    // Any captured child missing from this listing is removed, files and folders
                    // alike. Listed names are joined onto path first so they match the stored
                    // form.
                    if (items.FirstOrDefault(x => string.Compare(Path.Combine(path, x.Name), existingCloudItem.FileName, StringComparison.Ordinal) == 0) == null)
                    {
                        RemoveCloudFile(dbt, existingCloudItem);
                    }
                }
            }
        }
        #endregion
    }
}
