/*
 * Keeps a local folder tree and a remote store in step by comparing two snapshots of each side and
 * turning the differences into queued, persisted actions. The local side comes from the indexing
 * service, and the remote side comes from GetCloudFiles, which derived providers override along
 * with the transfer and delete hooks. Load must run first: it reads or creates the SQLite index in
 * the non-synced data root and fills the Updated* lists from it. ScanForChanges and Sync then each
 * open that index inside one transaction under lock(this), so only one of them runs at a time.
 * Both refresh the lists and call GenerateActions, and Sync also runs ProcessActions. UI-facing
 * collections and the SyncStatusChanged event are only touched through the main-thread dispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.Extensions;
using TalriZa.Helpers;
using TalriZa.MVVM;
using TalriZa.Model;
using SQLitePCL.pretty;

namespace TalriZa.Services
{
	public class CloudProvider : ICloudProvider
	{
		/// <summary>
		/// Name of the SQLite index file stored under the non-synced data root; the same name is
		/// spelled out wherever the database is opened.
		/// </summary>
		private const string CloudFileName = "cloudsystem.idx";

		private const int MaxActionRetry = 5;

		private const int MaxSecondsBeforeSave = 10;

		private IApplicationInfoService _applicationInfoService;

		/// <summary>
		/// Id given to the next action created; LoadFromState sets it to one past the highest
		/// persisted id.
		/// </summary>
		private int _actionIdCount = 1;

		private IIndexingService _indexingService;

		/// <summary>
		/// Indexed count seen at the last local refresh; GetLocalFiles rebuilds the local list only
		/// when the indexing service reports a different count.
		/// </summary>
		private int _lastIndexedCount;

		private IModelService _modelService;

		private ISettingsService _settingsService;

		private bool _syncing;

		protected IApplicationInfoService ApplicationInfoService
		{
			get
			{
				return _applicationInfoService;
			}
		}

		/// <summary>
		/// UI-bound mirror of InternalActions, changed only on the main thread.
		/// </summary>
		public ObservableCollectionFast<ICloudAction> CloudActions { get; set; } = new ObservableCollectionFast<ICloudAction>();


		/// <summary>
		/// Cloud snapshot from the previous pass, compared against UpdatedCloudFiles in
		/// GenerateActions to spot cloud deletions and known entries.
		/// </summary>
		public List<ICloudFileInfo> CloudFiles { get; set; } = new List<ICloudFileInfo>();


		public bool Checking { get; set; }

		public virtual string Description
		{
			get
			{
				return "";
			}
		}

		public bool EnabledForCheckAndSync { get; set; } = true;


		public IIndexingService IndexingService
		{
			get
			{
				return _indexingService;
			}
		}

		public string LocalPath
		{
			get
			{
				return _indexingService.IndexedRoot;
			}
		}

		/// <summary>
		/// Local snapshot from the previous pass, set by CloneFiles and compared against
		/// UpdatedLocalFiles to spot local deletions.
		/// </summary>
		public List<ICloudFileInfo> LocalFiles { get; set; } = new List<ICloudFileInfo>();


		public IModelService ModelService
		{
			get
			{
				return _modelService;
			}
		}

		public ISettingsService SettingsService
		{
			get
			{
				return _settingsService;
			}
		}

		/// <summary>
		/// Current cloud listing, persisted row by row in the FILESYSTEM table keyed by path.
		/// </summary>
		public List<ICloudFileInfo> UpdatedCloudFiles { get; set; } = new List<ICloudFileInfo>();


		public List<ICloudFileInfo> UpdatedLocalFiles { get; set; } = new List<ICloudFileInfo>();


		/// <summary>
		/// The setter raises SyncStatusChanged on the main thread, so handlers may touch UI even
		/// though Sync sets this from whatever thread awaits it.
		/// </summary>
		public bool Syncing
		{
			get
			{
				return _syncing;
			}
			set
			{
				_syncing = value;
				Xamarin.Forms.Device.BeginInvokeOnMainThread(delegate
				{
					OnSyncStatusChanged();
				});
			}
		}

		/// <summary>
		/// The base class never sets this to true; derived providers set it in Authenticate, and a
		/// failed scan or sync clears it so the next call signs in again.
		/// </summary>
		protected bool Authenticated { get; set; }

		protected ChildItemCollection<ICloudProvider, CloudActionBase> InternalActions { get; set; }

		/// <summary>
		/// Polled by ProcessActions between actions; CancelSync sets it and clears it again once
		/// Syncing is false.
		/// </summary>
		protected bool IsCancelled { get; set; }

		public event EventHandler<EventArgs> SyncStatusChanged;

		public CloudProvider(IIndexingService indexingService, ISettingsService settingsService, IModelService modelService, IApplicationInfoService applicationInfoService)
		{
			InternalActions = new ChildItemCollection<ICloudProvider, CloudActionBase>(this);
			_indexingService = indexingService;
			_settingsService = settingsService;
			_modelService = modelService;
			_applicationInfoService = applicationInfoService;
		}

		/// <summary>
		/// A plain INSERT is used, so adding a path already present in FILESYSTEM fails on the
		/// primary key; UpdateCloudFile is the upsert path.
		/// </summary>
		public void AddCloudFile(IDatabaseConnection dbt, ICloudFileInfo info)
		{
			UpdatedCloudFiles.Add(info);
			dbt.Execute("INSERT INTO FILESYSTEM (FILEPATH, VALUE) VALUES (?, ?)", new object[2] { info.FileName, info.SerializeObject() });
		}

		public virtual Task Authenticate(bool reset = false)
		{
			return Task.FromResult(result: true);
		}

		/// <summary>
		/// Blocks a pool thread polling Syncing every millisecond until Sync finishes the action it
		/// is running, then clears the flag so later syncs are not cancelled. If no sync is running
		/// it returns almost at once.
		/// </summary>
		public async Task CancelSync()
		{
			IsCancelled = true;
			await Task.Run(delegate
			{
				while (Syncing)
				{
					System.Threading.Thread.Sleep(1);
				}
			});
			IsCancelled = false;
		}

		public virtual bool DeleteCloud(ICloudFileInfo cloudInfo)
		{
			return false;
		}

		public virtual bool DeleteLocal(ICloudFileInfo localInfo)
		{
			// Resolving through GetLocalAbsolutePath throws for names that resolve outside the
			// local root, so nothing outside it is deleted.
			string path = GetLocalAbsolutePath(localInfo.FileName);
			if (localInfo.IsFolder)
			{
				System.IO.Directory.Delete(path, recursive: true);
				// The index is refreshed after the delete so the next GetLocalFiles sees the
				// removal.
				_indexingService.UpdateFolder(localInfo.FileName);
				return !System.IO.Directory.Exists(path);
			}
			System.IO.File.Delete(path);
			_indexingService.UpdateFile(localInfo.FileName);
			return !System.IO.File.Exists(path);
		}

		/// <summary>
		/// forceCreate discards the stored state and rebuilds the database from scratch.
		/// </summary>
		public async Task Load(bool forceCreate = false)
		{
			string cloudFile = System.IO.Path.Combine(_applicationInfoService.NonSyncedDataRoot, "cloudsystem.idx");
			await Task.Run(delegate
			{
				lock (this)
				{
					// Any failure while reading an existing index is logged and turns into a
					// rebuild below.
					if (!forceCreate && System.IO.File.Exists(cloudFile))
					{
						try
						{
							using SQLiteDatabaseConnection currentDataConnection = SQLite3.Open(System.IO.Path.Combine(_applicationInfoService.NonSyncedDataRoot, "cloudsystem.idx"));
							DatabaseConnection.RunInTransaction(currentDataConnection, delegate(IDatabaseConnection dbt)
							{
								LoadFromState(dbt);
								// Zeroing the count makes the next GetLocalFiles rescan, unless
								// the indexing service reports zero entries, even though
								// LoadFromState has just read the index.
								_lastIndexedCount = 0;
								// Makes the loaded local list the baseline, so the first scan
								// reports only changes made after it.
								CloneFiles();
							});
						}
						catch (Exception ex)
						{
							LogHelper.Log(ex.ToString());
							forceCreate = true;
						}
					}
					if (forceCreate || !System.IO.File.Exists(cloudFile))
					{
						// File.Delete does nothing when the file is absent, so this also covers
						// the case where no index existed yet.
						System.IO.File.Delete(cloudFile);
						// Marking every indexed entry unsynced makes the first GenerateActions
						// queue uploads for all local content.
						_indexingService.ResetAllSynced();
						using SQLiteDatabaseConnection currentDataConnection2 = SQLite3.Open(System.IO.Path.Combine(_applicationInfoService.NonSyncedDataRoot, "cloudsystem.idx"));
						DatabaseConnection.RunInTransaction(currentDataConnection2, delegate(IDatabaseConnection dbt)
						{
							dbt.Execute("CREATE TABLE SETTING (ID TEXT PRIMARY KEY, VALUE TEXT)");
							// COLLATE NOCASE on the path key makes INSERT OR REPLACE and DELETE
							// match paths regardless of letter case, matching the
							// OrdinalIgnoreCase comparisons used on the in-memory lists.
							dbt.Execute("CREATE TABLE FILESYSTEM (FILEPATH TEXT PRIMARY KEY COLLATE NOCASE, VALUE BLOB)");
							dbt.Execute("CREATE TABLE ACTION (ID INTEGER PRIMARY KEY, VALUE BLOB)");
							LoadFromState(dbt);
							// Empty baselines mean nothing counts as previously known, so
							// GenerateActions can only add updates and never deletes on this first
							// pass.
							LocalFiles.Clear();
							CloudFiles.Clear();
						});
					}
				}
			});
		}

		public void ClearCloudFiles(IDatabaseConnection dbt)
		{
			CloudFiles.Clear();
			dbt.Execute("DELETE FROM FILESYSTEM");
		}

		public void ClearCloudActions(IDatabaseConnection dbt)
		{
			InternalActions.Clear();
			dbt.Execute("DELETE FROM ACTION");
		}

		/// <summary>
		/// Clears IsSynced on every named local entry so a later GenerateActions pass queues an
		/// upload for each.
		/// </summary>
		public void ForceLocalSync()
		{
			foreach (ICloudFileInfo updatedLocalItem in UpdatedLocalFiles)
			{
				if (!string.IsNullOrEmpty(updatedLocalItem.FileName))
				{
					updatedLocalItem.IsSynced = false;
				}
			}
		}


		public void RemoveCloudAction(IDatabaseConnection dbt, CloudActionBase action)
		{
			// Removes by Id rather than by reference, so an equal-id action deserialized
			// separately is also dropped.
			InternalActions.RemoveAll((CloudActionBase x) => action.Id == x.Id);
			dbt.Execute("DELETE FROM ACTION WHERE ID = ?", new object[1] { action.Id });
		}

		public void RemoveCloudFile(IDatabaseConnection dbt, ICloudFileInfo info)
		{
			// Path matches ignore case, matching the NOCASE column.
			UpdatedCloudFiles.RemoveAll((ICloudFileInfo x) => string.Compare(info.FileName, x.FileName, StringComparison.OrdinalIgnoreCase) == 0);
			dbt.Execute("DELETE FROM FILESYSTEM WHERE FILEPATH = ?", new object[1] { info.FileName });
			if (info.IsFolder)
			{
				// Children are matched on the folder name plus a separator, so removing Docs drops
				// Docs/a.txt but leaves Docs2/b.txt.
				foreach (ICloudFileInfo item in (from x in UpdatedCloudFiles
					where x.FileName.StartsWith(info.FileName + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)
					select x)
					.ToList())
				{
					dbt.Execute("DELETE FROM FILESYSTEM WHERE FILEPATH = ?", new object[1] { item.FileName });
				}
				UpdatedCloudFiles.RemoveAll((ICloudFileInfo x) => x.FileName.StartsWith(info.FileName + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase));
			}
		}

		/// <summary>
		/// Returns true when checking is disabled or the scan completed; false when sign-in fails
		/// or the scan throws.
		/// </summary>
		public virtual async Task<bool> ScanForChanges()
		{
			bool scanOk = true;
			Checking = true;
			if (EnabledForCheckAndSync)
			{
				scanOk = false;
				if (!Authenticated)
				{
					try
					{
						await Authenticate();
					}
					catch (Exception ex)
					{
						LogHelper.Log(ex.ToString());
					}
				}
				if (Authenticated)
				{
					await Task.Run(delegate
					{
						lock (this)
						{
							try
							{
								using SQLiteDatabaseConnection currentDataConnection = SQLite3.Open(System.IO.Path.Combine(_applicationInfoService.NonSyncedDataRoot, "cloudsystem.idx"));
								DatabaseConnection.RunInTransaction(currentDataConnection, delegate(IDatabaseConnection dbt)
								{
									bool updated = false;
									// The local side is refreshed first, then the cloud side
									// without forcing a full reload; actions are regenerated only
									// when either reported a change.
									bool localUpdate = GetLocalFiles();
									bool updated2 = GetCloudFiles(currentDataConnection, forceUpdate: false);
									if (localUpdate || updated2)
									{
										updated = GenerateActions(dbt);
									}
									if (localUpdate || updated2 || updated)
									{
										CloneFiles();
									}
								});
							}
							catch (Exception ex3)
							{
								LogHelper.Log(ex3.ToString());
								Authenticated = false;
								// Returning from the pool lambda here skips the scanOk assignment,
								// so the method reports false.
								return;
							}
						}
						scanOk = true;
					});
				}
			}
			Checking = false;
			return scanOk;
		}

		/// <summary>
		/// Same pass as ScanForChanges but forces a full cloud reload and then executes the queued
		/// actions within the same transaction, so action results and list changes are committed
		/// together.
		/// </summary>
		public virtual async Task Sync()
		{
			Syncing = true;
			if (EnabledForCheckAndSync)
			{
				if (!Authenticated)
				{
					try
					{
						await Authenticate();
					}
					catch (Exception ex)
					{
						LogHelper.Log(ex.ToString());
					}
				}
				if (Authenticated)
				{
					await Task.Run(delegate
					{
						lock (this)
						{
							try
							{
								using SQLiteDatabaseConnection currentDataConnection = SQLite3.Open(System.IO.Path.Combine(_applicationInfoService.NonSyncedDataRoot, "cloudsystem.idx"));
								DatabaseConnection.RunInTransaction(currentDataConnection, delegate(IDatabaseConnection dbt)
								{
									bool updated = false;
									bool localUpdate = GetLocalFiles();
									bool updated2 = GetCloudFiles(dbt, forceUpdate: true);
									if (localUpdate || updated2)
									{
										updated = GenerateActions(dbt);
									}
									// Runs even when nothing changed, so actions persisted by an
									// earlier pass or scan are still retried.
									bool actionUpdate = ProcessActions(dbt);
									if (localUpdate || updated2 || updated || actionUpdate)
									{
										CloneFiles();
									}
								});
							}
							catch (Exception ex3)
							{
								LogHelper.Log(ex3.ToString());
								Authenticated = false;
							}
						}
					});
				}
			}
			Syncing = false;
		}

		/// <summary>
		/// Downloads to a temporary file first, so a failed transfer leaves the existing local file
		/// untouched.
		/// </summary>
		public virtual ICloudFileInfo TransferFromCloudToLocal(ICloudFileInfo cloudInfo, Action<int> progressCallback)
		{
			string absolutePath = GetLocalAbsolutePath(cloudInfo.FileName);
			if (cloudInfo.IsFolder)
			{
				System.IO.Directory.CreateDirectory(absolutePath);
				DateTime lastWriteTime3 = System.IO.Directory.GetLastWriteTime(absolutePath);
				_indexingService.UpdateFolder(cloudInfo.FileName);
				_indexingService.UpdateIsSynced(cloudInfo.FileName);
				// Folders need no transfer; the result takes the directory's own write time and is
				// flagged as syncable and synced.
				return new LocalCloudFileInfo(cloudInfo.FileName, cloudInfo.IsFolder, lastWriteTime3, true, true);
			}
			string tempPath = System.IO.Path.GetTempFileName();
			try
			{
				TransferCloudFileToLocalAbsolute(cloudInfo, tempPath, progressCallback);
				// The model service is paused only around the delete-and-move that swaps in the
				// new content.
				ModelService.Pause();
				try
				{
					System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(absolutePath));
					System.IO.File.Delete(absolutePath);
					System.IO.File.Move(tempPath, absolutePath);
				}
				finally
				{
					ModelService.Resume();
				}
				_indexingService.UpdateFile(cloudInfo.FileName);
				_indexingService.UpdateIsSynced(cloudInfo.FileName);
			}
			finally
			{
				// After a successful Move the temp file is gone and this delete does nothing; it
				// only cleans up when the download or swap threw.
				System.IO.File.Delete(tempPath);
			}
			DateTime lastWriteTime = System.IO.File.GetLastWriteTime(absolutePath);
			return new LocalCloudFileInfo(cloudInfo.FileName, cloudInfo.IsFolder, lastWriteTime, true, true);
		}

		/// <summary>
		/// Returns null when the parent folder has no cloud entry yet. For a top-level item the
		/// parent name is the empty string, so the root must be listed with an empty FileName.
		/// </summary>
		public virtual ICloudFileInfo TransferFromLocalToCloud(ICloudFileInfo localInfo, Action<int> progressCallback)
		{
			string localPath = System.IO.Path.Combine(LocalPath, localInfo.FileName);
			ICloudFileInfo parent = UpdatedCloudFiles.FirstOrDefault((ICloudFileInfo x) => string.Compare(x.FileName, System.IO.Path.GetDirectoryName(localInfo.FileName), StringComparison.OrdinalIgnoreCase) == 0);
			ICloudFileInfo existing = UpdatedCloudFiles.FirstOrDefault((ICloudFileInfo x) => string.Compare(x.FileName, localInfo.FileName, StringComparison.OrdinalIgnoreCase) == 0);
			if (parent == null)
			{
				return null;
			}
			if (localInfo.IsFolder)
			{
				// An existing cloud folder is returned as is rather than created again.
				return existing ?? CreateCloudFolder(parent, localInfo);
			}
			string tempName = System.IO.Path.GetTempFileName();
			try
			{
				// The file is copied under Pause so the upload reads a stable snapshot rather than
				// a file the model service may be writing.
				ModelService.Pause();
				try
				{
					System.IO.File.Copy(localPath, tempName, overwrite: true);
				}
				finally
				{
					ModelService.Resume();
				}
				return TransferFromLocalAbsoluteToCloudFile(parent, existing, localInfo, tempName, progressCallback);
			}
			finally
			{
				System.IO.File.Delete(tempName);
			}
		}

		/// <summary>
		/// Replaces oldInfo with newInfo in both the list and the table. When a folder is renamed,
		/// every descendant is moved under the new name.
		/// </summary>
		public void UpdateCloudFile(IDatabaseConnection dbt, ICloudFileInfo oldInfo, ICloudFileInfo newInfo)
		{
			UpdatedCloudFiles.RemoveAll((ICloudFileInfo x) => string.Compare(oldInfo.FileName, x.FileName, StringComparison.OrdinalIgnoreCase) == 0);
			dbt.Execute("DELETE FROM FILESYSTEM WHERE FILEPATH = ?", new object[1] { oldInfo.FileName });
			UpdatedCloudFiles.Add(newInfo);
			dbt.Execute("INSERT OR REPLACE INTO FILESYSTEM (FILEPATH, VALUE) VALUES (?, ?)", new object[2] { newInfo.FileName, newInfo.SerializeObject() });
			// Stops here for files and for same-name updates, where descendants keep their paths.
			if (!oldInfo.IsFolder || string.Compare(oldInfo.FileName, newInfo.FileName, StringComparison.OrdinalIgnoreCase) == 0)
			{
				return;
			}
			List<ICloudFileInfo> children = new List<ICloudFileInfo>();
			foreach (ICloudFileInfo child in (from x in UpdatedCloudFiles
				where x.FileName.StartsWith(oldInfo.FileName + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)
				select x).ToList())
			{
				dbt.Execute("DELETE FROM FILESYSTEM WHERE FILEPATH = ?", new object[1] { child.FileName });
				children.Add(child);
			}
			UpdatedCloudFiles.RemoveAll((ICloudFileInfo x) => x.FileName.StartsWith(oldInfo.FileName + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase));
			foreach (ICloudFileInfo child2 in children)
			{
				// Each child keeps its path relative to the old folder and is re-rooted under the
				// new folder name before being stored again.
				string relativePath = oldInfo.FileName.RelativePathTo(child2.FileName);
				child2.FileName = System.IO.Path.Combine(newInfo.FileName, relativePath);
				UpdatedCloudFiles.Add(child2);
				dbt.Execute("INSERT OR REPLACE INTO FILESYSTEM (FILEPATH, VALUE) VALUES (?, ?)", new object[2] { child2.FileName, child2.SerializeObject() });
			}
		}

		protected virtual void CloneFiles()
		{
			// Assigns the reference, not a copy, so both properties share one list until
			// GetLocalFiles next builds a fresh one; UpdateLocalFile changes made in between show
			// up in both.
			LocalFiles = UpdatedLocalFiles;
		}


		protected virtual ICloudFileInfo CreateCloudFolder(ICloudFileInfo parent, ICloudFileInfo localInfo)
		{
			return null;
		}

		protected virtual bool GetCloudFiles(IDatabaseConnection dbt, bool forceUpdate)
		{
			return false;
		}

		/// <summary>
		/// Returns the first matching row converted from its stored text; for example "42" read
		/// with T of int gives 42. When no row exists, defaultValue is returned.
		/// </summary>
		protected T GetCloudSetting<T>(IDatabaseConnection dbt, string id, T defaultValue = default(T))
		{
			foreach (IReadOnlyList<IResultSetValue> item in dbt.Query("SELECT VALUE FROM SETTING WHERE ID = ?", id))
			{
				return (T)Convert.ChangeType(item[0].ToString(), typeof(T));
			}
			return defaultValue;
		}

		protected virtual bool GetLocalFiles(bool forceUpdate = false)
		{
			if (_lastIndexedCount != _indexingService.IndexedCount || forceUpdate)
			{
				_lastIndexedCount = _indexingService.IndexedCount;
				// Rebuilds the whole local list from the index, including folders, as new
				// LocalCloudFileInfo objects, so the previous list held in LocalFiles is left
				// unchanged.
				UpdatedLocalFiles = (from x in _indexingService.GetIndexed("", true, true)
					select new LocalCloudFileInfo(x.FilePath, x.IsFolder, x.FileModified, x.AllowSync, x.IsSynced)).Cast<ICloudFileInfo>().ToList();
				return true;
			}
			return false;
		}

		protected virtual void LoadFromState(IDatabaseConnection dbt)
		{
			// Forced so the local list is filled even when the indexed count has not moved.
			GetLocalFiles(forceUpdate: true);
			IEnumerable<IReadOnlyList<IResultSetValue>> cloudfileinfos = dbt.Query("SELECT FILEPATH, VALUE FROM FILESYSTEM");
			UpdatedCloudFiles.Clear();
			foreach (IReadOnlyList<IResultSetValue> row in cloudfileinfos)
			{
				UpdatedCloudFiles.Add(row[1].ToString().DeserializeObject<ICloudFileInfo>());
			}
			IEnumerable<IReadOnlyList<IResultSetValue>> actions = dbt.Query("SELECT ID, VALUE FROM ACTION");
			List<ICloudAction> uiactions = new List<ICloudAction>();
			InternalActions.Clear();
			// Reset before scanning the stored ids: with stored ids 3 and 7 the counter ends at 8,
			// and with no stored actions it ends at 1.
			_actionIdCount = 0;
			foreach (IReadOnlyList<IResultSetValue> row2 in actions)
			{
				CloudActionBase action = row2[1].ToString().DeserializeObject<CloudActionBase>();
				_actionIdCount = Math.Max(_actionIdCount, action.Id);
				InternalActions.Add(action);
				uiactions.Add(action);
			}
			_actionIdCount++;
			Xamarin.Forms.Device.BeginInvokeOnMainThread(delegate
			{
				// The UI collection is replaced in one step on the main thread with the same
				// action objects held in InternalActions.
				CloudActions.Reset(uiactions);
			});
		}

		protected void SetCloudSetting<T>(IDatabaseConnection dbt, string id, T value)
		{
			dbt.Execute("INSERT OR REPLACE INTO SETTING (ID, VALUE) VALUES (?, ?)", new object[2] { id, Convert.ToString(value) });
		}

		/// <summary>
		/// Opens its own connection and transaction, so it can be called outside a scan or sync;
		/// failures are logged, not thrown.
		/// </summary>
		protected Task SetCloudSetting<T>(string id, T value)
		{
			return Task.Run(delegate
			{
				using SQLiteDatabaseConnection currentDataConnection = SQLite3.Open(System.IO.Path.Combine(_applicationInfoService.NonSyncedDataRoot, "cloudsystem.idx"));
				DatabaseConnection.RunInTransaction(currentDataConnection, delegate(IDatabaseConnection dbt)
				{
					try
					{
						dbt.Execute("INSERT OR REPLACE INTO SETTING (ID, VALUE) VALUES (?, ?)", new object[2] { id, Convert.ToString(value) });
					}
					catch (Exception ex)
					{
						LogHelper.Log(ex.ToString());
					}
				});
			});
		}

		protected virtual void TransferCloudFileToLocalAbsolute(ICloudFileInfo cloudInfo, string fullLocalPath, Action<int> progressCallback)
		{
		}

		protected virtual ICloudFileInfo TransferFromLocalAbsoluteToCloudFile(ICloudFileInfo parent, ICloudFileInfo existing, ICloudFileInfo localInfo, string fullLocalPath, Action<int> progressCallback)
		{
			return null;
		}

		/// <summary>
		/// At most one action of each type is kept per path, compared without case. A repeat only
		/// refreshes the queued action's FileInfo and keeps its Id.
		/// </summary>
		private void AddCloudAction(IDatabaseConnection dbt, ICloudFileInfo item, CloudActionBase action)
		{
			CloudActionBase existing = InternalActions.FirstOrDefault((CloudActionBase x) => string.Compare(x.FileInfo.FileName, item.FileName, StringComparison.OrdinalIgnoreCase) == 0 && x.GetType() == action.GetType());
			if (existing == null)
			{
				InternalActions.Add(action);
				dbt.Execute("INSERT OR REPLACE INTO ACTION (ID, VALUE) VALUES (?, ?)", new object[2] { action.Id, action.SerializeObject() });
			}
			else
			{
				existing.FileInfo = item;
				dbt.Execute("INSERT OR REPLACE INTO ACTION (ID, VALUE) VALUES (?, ?)", new object[2] { existing.Id, existing.SerializeObject() });
			}
			// The counter advances even when an existing action was reused, so that action's older
			// Id stays below the pass's starting value and GenerateActions does not add it to the
			// UI again.
			_actionIdCount++;
		}

		private void AddDeleteCloudAction(IDatabaseConnection dbt, ICloudFileInfo item)
		{
			AddCloudAction(dbt, item, new CloudActionDeleteCloud(_actionIdCount, this, item));
		}

		private void AddDeleteLocalAction(IDatabaseConnection dbt, ICloudFileInfo item)
		{
			AddCloudAction(dbt, item, new CloudActionDeleteLocal(_actionIdCount, this, item));
		}

		private void AddUpdateCloudAction(IDatabaseConnection dbt, ICloudFileInfo item)
		{
			AddCloudAction(dbt, item, new CloudActionUpdateCloud(_actionIdCount, this, item));
		}

		private void AddUpdateLocalAction(IDatabaseConnection dbt, ICloudFileInfo item)
		{
			AddCloudAction(dbt, item, new CloudActionUpdateLocal(_actionIdCount, this, item));
		}

		/// <summary>
		/// Resolves a relative name against the local root and throws for anything that lands
		/// outside it. With root /data/root, a/b.txt gives /data/root/a/b.txt and an empty name
		/// gives the root itself, while ../x resolves to /data/x and is rejected.
		/// </summary>
		private string GetLocalAbsolutePath(string fileName)
		{
			string root = System.IO.Path.GetFullPath(string.IsNullOrEmpty(LocalPath) ? "." : LocalPath);
			string path = System.IO.Path.GetFullPath(System.IO.Path.Combine(root, fileName ?? ""));
			string rootWithSeparator = root.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal) ? root : root + System.IO.Path.DirectorySeparatorChar;
			if (!path.StartsWith(rootWithSeparator, StringComparison.Ordinal) && !string.Equals(path.TrimEnd(System.IO.Path.DirectorySeparatorChar), root.TrimEnd(System.IO.Path.DirectorySeparatorChar), StringComparison.Ordinal))
			{
				throw new UnauthorizedAccessException("Path is outside the local root: " + fileName);
			}
			return path;
		}

		/// <summary>
		/// Walks from the item up through its ancestors and returns AllowSync from the nearest
		/// entry found in the local list; for a/b/c.txt it tries a/b/c.txt, then a/b, then a. When
		/// no level is found it returns true.
		/// </summary>
		private bool DoesLocalAllowSync(ICloudFileInfo item)
		{
			string currPath = item.FileName;
			while (!string.IsNullOrEmpty(currPath))
			{
				ICloudFileInfo parent = UpdatedLocalFiles.FirstOrDefault((ICloudFileInfo x) => string.Compare(x.FileName, currPath, StringComparison.OrdinalIgnoreCase) == 0);
				if (parent != null)
				{
					return parent.AllowSync;
				}
				currPath = System.IO.Path.GetDirectoryName(currPath);
			}
			return true;
		}

		/// <summary>
		/// Diffs the current lists against the previous snapshots, queues actions and persists
		/// them. Returns true only when actions with ids at or above the starting counter were
		/// added, which are also appended to the UI collection.
		/// </summary>
		private bool GenerateActions(IDatabaseConnection dbt)
		{
			int lastActionIdCount = _actionIdCount;
			List<ICloudFileInfo> updatedItems = new List<ICloudFileInfo>(UpdatedCloudFiles);
			foreach (ICloudFileInfo updatedCloudItem in UpdatedCloudFiles)
			{
				if (!updatedCloudItem.IsSynced && DoesLocalAllowSync(updatedCloudItem))
				{
					// An unsynced cloud entry already known from the last pass is a cloud change
					// and is downloaded. A new cloud entry is downloaded only when no local file
					// has the same path; otherwise it is just marked synced.
					if (CloudFiles.FirstOrDefault((ICloudFileInfo x) => string.Compare(x.FileName, updatedCloudItem.FileName, StringComparison.OrdinalIgnoreCase) == 0) != null)
					{
						AddUpdateLocalAction(dbt, updatedCloudItem);
					}
					else if (UpdatedLocalFiles.FirstOrDefault((ICloudFileInfo x) => string.Compare(x.FileName, updatedCloudItem.FileName, StringComparison.OrdinalIgnoreCase) == 0) == null)
					{
						AddUpdateLocalAction(dbt, updatedCloudItem);
					}
					updatedCloudItem.IsSynced = true;
					updatedItems.Add(updatedCloudItem);
				}
			}
			foreach (ICloudFileInfo updatedItem in updatedItems)
			{
				// Rewrites each cloud entry through UpdateCloudFile so the IsSynced flags set
				// above are saved to FILESYSTEM.
				UpdateCloudFile(dbt, updatedItem, updatedItem);
			}
			foreach (ICloudFileInfo cloudItem in CloudFiles)
			{
				// An entry present in the previous cloud snapshot but missing now was deleted
				// remotely, so the local copy is queued for deletion.
				if (UpdatedCloudFiles.FirstOrDefault((ICloudFileInfo x) => string.Compare(x.FileName, cloudItem.FileName, StringComparison.OrdinalIgnoreCase) == 0) == null && DoesLocalAllowSync(cloudItem))
				{
					AddDeleteLocalAction(dbt, cloudItem);
				}
			}
			foreach (ICloudFileInfo updatedLocalItem in UpdatedLocalFiles)
			{
				if (!updatedLocalItem.IsSynced && DoesLocalAllowSync(updatedLocalItem))
				{
					// Mirrors the cloud rules: a changed known local entry is uploaded, and a new
					// one is uploaded only when the cloud has no entry with that path.
					if (LocalFiles.FirstOrDefault((ICloudFileInfo x) => string.Compare(x.FileName, updatedLocalItem.FileName, StringComparison.OrdinalIgnoreCase) == 0) != null)
					{
						AddUpdateCloudAction(dbt, updatedLocalItem);
					}
					else if (UpdatedCloudFiles.FirstOrDefault((ICloudFileInfo x) => string.Compare(x.FileName, updatedLocalItem.FileName, StringComparison.OrdinalIgnoreCase) == 0) == null)
					{
						AddUpdateCloudAction(dbt, updatedLocalItem);
					}
					updatedLocalItem.IsSynced = true;
					// The index is told the item is synced so it is not reported as unsynced on
					// the next rebuild of the local list.
					_indexingService.UpdateIsSynced(updatedLocalItem.FileName);
				}
			}
			foreach (ICloudFileInfo localItem in LocalFiles)
			{
				// An entry in the previous local snapshot that has left the index was deleted
				// locally, so the cloud copy is queued for deletion.
				if (UpdatedLocalFiles.FirstOrDefault((ICloudFileInfo x) => string.Compare(x.FileName, localItem.FileName, StringComparison.OrdinalIgnoreCase) == 0) == null && DoesLocalAllowSync(localItem))
				{
					AddDeleteCloudAction(dbt, localItem);
				}
			}
			List<CloudActionBase> actions = (from x in InternalActions
				where x.Id >= lastActionIdCount
				select x).ToList();
			if (actions.Count > 0)
			{
				Xamarin.Forms.Device.BeginInvokeOnMainThread(delegate
				{
					foreach (CloudActionBase action in actions)
					{
						CloudActions.Add(action);
					}
				});
				return true;
			}
			return false;
		}

		/// <summary>
		/// Merges a transfer result into the current local list by path, or adds it when absent,
		/// and records the item as synced in the index.
		/// </summary>
		public void UpdateLocalFile(ICloudFileInfo info)
		{
			ICloudFileInfo existing = UpdatedLocalFiles.FirstOrDefault((ICloudFileInfo x) => string.Compare(info.FileName, x.FileName, StringComparison.OrdinalIgnoreCase) == 0);
			if (existing != null)
			{
				existing.Modified = info.Modified;
				existing.IsSynced = info.IsSynced;
			}
			else
			{
				UpdatedLocalFiles.Add(info);
			}
			_indexingService.UpdateIsSynced(info.FileName);
		}

		private void OnSyncStatusChanged()
		{
			this.SyncStatusChanged?.Invoke(this, new EventArgs());
		}

		private bool ProcessActions(IDatabaseConnection dbt)
		{
			bool actionUpdate = false;
			// Attempts are cleared at the start of every run, so actions that reached the limit in
			// an earlier sync get another five tries.
			foreach (CloudActionBase internalAction in InternalActions)
			{
				internalAction.Attempts = 0;
			}
			while (InternalActions.Any((CloudActionBase x) => x.Attempts < 5) && !IsCancelled)
			{
				// Iterates over a copy because successful actions are removed from InternalActions
				// during the pass.
				foreach (CloudActionBase action in new List<CloudActionBase>(InternalActions))
				{
					if (action.Attempts >= 5 || IsCancelled)
					{
						continue;
					}
					// Any attempted action counts as an update, whether or not it succeeds, so
					// Sync re-clones the lists afterwards.
					actionUpdate = true;
					bool failed;
					try
					{
						failed = !action.Execute(dbt);
					}
					catch (Exception ex)
					{
						LogHelper.Log(ex.ToString());
						failed = true;
					}
					if (failed)
					{
						// A failed action stays queued with its progress cleared and is tried
						// again on the next pass of the outer loop.
						action.Progress = 0;
					}
					else
					{
						// A successful action is deleted from the ACTION table at once and removed
						// from the UI collection on the main thread.
						RemoveCloudAction(dbt, action);
						Xamarin.Forms.Device.BeginInvokeOnMainThread(delegate
						{
							CloudActions.RemoveAll((ICloudAction x) => x.Id == action.Id);
						});
					}
				}
			}
			return actionUpdate;
		}
	}
}
