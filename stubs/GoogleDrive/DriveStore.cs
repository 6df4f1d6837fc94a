// Stand-in for Google Drive itself (not served by any registry): the drive is the folder
// CloudStores/GoogleDrive under the app's data folder. Its file .cloudstore.json keeps each item's
// id and last known state, and a journal of changes numbered in order. Every request first compares
// the folder with that state, so files put into or taken out of the folder from outside are
// journalled as changes too.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Google.Apis.Drive.v3
{
    internal sealed class DriveStore
    {
        internal const string FolderMimeType = "application/vnd.google-apps.folder";

        private const string DefaultMimeType = "application/octet-stream";
        private const string BookkeepingPrefix = ".cloudstore";
        private const int ChangePageSize = 100;

        private static readonly object Padlock = new object();

        private readonly string _root;

        internal DriveStore()
        {
            _root = Path.Combine(Path.GetFullPath(Environment.GetEnvironmentVariable("TALRIZA_DATA") ?? "data"), "CloudStores", "GoogleDrive");
        }

        private string StatePath => Path.Combine(_root, BookkeepingPrefix + ".json");

        internal Data.File CreateFolder(string name, string parentId)
        {
            lock (Padlock)
            {
                var state = Load();
                var path = Combine(FolderPathOf(state, parentId), name);
                // A folder name that is already taken in that parent gives back the existing
                // folder and its id here, because Directory.CreateDirectory does nothing for a
                // folder that exists. Google Drive allows several items of one name in a folder
                // and would make a second folder.
                Directory.CreateDirectory(FullPath(path));
                Scan(state, null);
                Save(state);
                return ToFile(state, state.Items.First(x => x.Path == path));
            }
        }

        /// <summary>
        /// A new file in the store's folder where an upload gathers its content.
        /// </summary>
        internal string NewContentPath()
        {
            Directory.CreateDirectory(_root);
            return Path.Combine(_root, BookkeepingPrefix + "-upload-" + Guid.NewGuid().ToString("N") + ".tmp");
        }

        /// <summary>
        /// Puts the content (empty when contentPath is null) into the file fileId, or when fileId is
        /// null into the file name in the folder parentId (replacing one of the same name).
        /// </summary>
        internal Data.File CommitContent(string contentPath, string fileId, string name, string parentId, string mimeType)
        {
            lock (Padlock)
            {
                var state = Load();
                Scan(state, null);
                string path;
                if (fileId != null)
                {
                    var item = ItemOf(state, fileId);
                    if (item.IsFolder)
                    {
                        throw new IOException("The item " + fileId + " is a folder.");
                    }

                    path = item.Path;
                }
                else
                {
                    // With no fileId, a file whose name is already taken in that folder is
                    // overwritten. It keeps its id and is journalled as a change. In Google Drive
                    // a create always makes a new file with a new id beside any file of the same
                    // name.
                    path = Combine(FolderPathOf(state, parentId), name);
                }

                if (contentPath != null)
                {
                    System.IO.File.Move(contentPath, FullPath(path), true);
                }
                else
                {
                    System.IO.File.WriteAllBytes(FullPath(path), Array.Empty<byte>());
                }

                Scan(state, path);
                var committed = state.Items.First(x => x.Path == path);
                if (mimeType != null)
                {
                    committed.MimeType = mimeType;
                }

                Save(state);
                return ToFile(state, committed);
            }
        }

        internal Data.File Get(string fileId)
        {
            lock (Padlock)
            {
                var state = Load();
                Scan(state, null);
                Save(state);
                return ToFile(state, ItemOf(state, fileId));
            }
        }

        internal Stream OpenContent(string fileId)
        {
            string fullPath;
            lock (Padlock)
            {
                var state = Load();
                Scan(state, null);
                Save(state);
                fullPath = FullPath(ItemOf(state, fileId).Path);
            }

            return new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        }

        internal void Delete(string fileId)
        {
            lock (Padlock)
            {
                var state = Load();
                Scan(state, null);
                var item = ItemOf(state, fileId);
                if (item.IsFolder)
                {
                    Directory.Delete(FullPath(item.Path), true);
                }
                else
                {
                    System.IO.File.Delete(FullPath(item.Path));
                }

                Scan(state, null);
                Save(state);
            }
        }

        /// <summary>
        /// Every item of the drive, ordered by path.
        /// </summary>
        internal List<Data.File> List()
        {
            lock (Padlock)
            {
                var state = Load();
                Scan(state, null);
                Save(state);
                return state.Items.Select(x => ToFile(state, x)).ToList();
            }
        }

        internal string StartPageToken()
        {
            lock (Padlock)
            {
                var state = Load();
                Scan(state, null);
                Save(state);
                return state.NextChange.ToString();
            }
        }

        /// <summary>
        /// The journalled changes numbered pageToken or later, each giving the item as it is now.
        /// </summary>
        internal Data.ChangeList Changes(string pageToken)
        {
            var from = long.Parse(pageToken);
            lock (Padlock)
            {
                var state = Load();
                Scan(state, null);
                Save(state);
                var pending = state.Changes.Where(x => x.Number >= from).OrderBy(x => x.Number).ToList();
                var page = pending.Take(ChangePageSize).ToList();
                var byId = state.Items.ToDictionary(x => x.Id);
                var list = new Data.ChangeList { Changes = new List<Data.Change>() };
                foreach (var record in page)
                {
                    Item item;
                    var present = byId.TryGetValue(record.Id, out item);
                    list.Changes.Add(new Data.Change { FileId = record.Id, Removed = !present, File = present ? ToFile(state, item) : null });
                }

                if (pending.Count > page.Count)
                {
                    list.NextPageToken = (page[page.Count - 1].Number + 1).ToString();
                }
                else
                {
                    list.NewStartPageToken = state.NextChange.ToString();
                }

                return list;
            }
        }

        private State Load()
        {
            var statePath = StatePath;
            return System.IO.File.Exists(statePath) ? JsonSerializer.Deserialize<State>(System.IO.File.ReadAllText(statePath)) : new State();
        }

        private void Save(State state)
        {
            System.IO.File.WriteAllText(StatePath, JsonSerializer.Serialize(state));
        }

        /// <summary>
        /// Brings the state in line with the folder: items that appeared get an id, and every item
        /// that appeared, went, or (files only) changed time or size is journalled, as is
        /// forcedPath in any case.
        /// </summary>
        private void Scan(State state, string forcedPath)
        {
            Directory.CreateDirectory(_root);
            if (state.RootId == null)
            {
                state.RootId = NewId();
            }

            var onDisk = new SortedDictionary<string, FileSystemInfo>(StringComparer.Ordinal);
            Walk(new DirectoryInfo(_root), "", onDisk);

            foreach (var item in state.Items.ToList())
            {
                FileSystemInfo info;
                if (!onDisk.TryGetValue(item.Path, out info) || (info is DirectoryInfo) != item.IsFolder)
                {
                    state.Items.Remove(item);
                    Journal(state, item.Id);
                }
            }

            var known = state.Items.ToDictionary(x => x.Path, StringComparer.Ordinal);
            foreach (var entry in onDisk)
            {
                var file = entry.Value as FileInfo;
                Item item;
                if (!known.TryGetValue(entry.Key, out item))
                {
                    item = new Item
                    {
                        Id = NewId(),
                        Path = entry.Key,
                        IsFolder = file == null,
                        MimeType = file == null ? FolderMimeType : DefaultMimeType,
                        ModifiedTicks = file == null ? DateTime.UtcNow.Ticks : file.LastWriteTimeUtc.Ticks,
                        Size = file == null ? 0 : file.Length
                    };
                    state.Items.Add(item);
                    Journal(state, item.Id);
                }
                else if ((file != null && (item.ModifiedTicks != file.LastWriteTimeUtc.Ticks || item.Size != file.Length)) || entry.Key == forcedPath)
                {
                    if (file != null)
                    {
                        item.ModifiedTicks = file.LastWriteTimeUtc.Ticks;
                        item.Size = file.Length;
                    }

                    Journal(state, item.Id);
                }
            }

            state.Items.Sort((a, b) => string.CompareOrdinal(a.Path, b.Path));
        }

        private static void Walk(DirectoryInfo folder, string relativePath, IDictionary<string, FileSystemInfo> found)
        {
            foreach (var info in folder.EnumerateFileSystemInfos())
            {
                if (info.Name.StartsWith(BookkeepingPrefix, StringComparison.Ordinal))
                {
                    continue;
                }

                var path = Combine(relativePath, info.Name);
                found[path] = info;
                if (info is DirectoryInfo directory)
                {
                    Walk(directory, path, found);
                }
            }
        }

        private static void Journal(State state, string id)
        {
            state.Changes.Add(new ChangeRecord { Number = state.NextChange++, Id = id });
        }

        private static Item ItemOf(State state, string id)
        {
            var item = state.Items.FirstOrDefault(x => x.Id == id);
            if (item == null)
            {
                throw new FileNotFoundException("No item of the drive has the id " + id + ".");
            }

            return item;
        }

        /// <summary>
        /// The path of folder parentId; the top level for none or the root's id.
        /// </summary>
        private static string FolderPathOf(State state, string parentId)
        {
            if (string.IsNullOrEmpty(parentId) || parentId == state.RootId)
            {
                return "";
            }

            var parent = ItemOf(state, parentId);
            if (!parent.IsFolder)
            {
                throw new IOException("The item " + parentId + " is not a folder.");
            }

            return parent.Path;
        }

        private static Data.File ToFile(State state, Item item)
        {
            var slash = item.Path.LastIndexOf('/');
            var parentPath = slash < 0 ? "" : item.Path.Substring(0, slash);
            var parentId = parentPath == "" ? state.RootId : state.Items.First(x => x.Path == parentPath).Id;
            var ticks = item.ModifiedTicks - item.ModifiedTicks % TimeSpan.TicksPerMillisecond;
            // Trashed is always false because this store has no trash: a deleted item is simply
            // gone. Google Drive keeps trashed files and reports them with Trashed true.
            return new Data.File
            {
                Id = item.Id,
                Name = item.Path.Substring(slash + 1),
                MimeType = item.MimeType,
                Parents = new List<string> { parentId },
                Trashed = false,
                ModifiedTime = new DateTime(ticks, DateTimeKind.Utc),
                Size = item.IsFolder ? null : item.Size
            };
        }

        private string FullPath(string path)
        {
            return path == "" ? _root : Path.Combine(_root, path.Replace('/', Path.DirectorySeparatorChar));
        }

        private static string Combine(string folderPath, string name)
        {
            return folderPath == "" ? name : folderPath + "/" + name;
        }

        private static string NewId()
        {
            return "1" + Guid.NewGuid().ToString("N");
        }

        private sealed class State
        {
            public string RootId { get; set; }

            public long NextChange { get; set; } = 1;

            public List<Item> Items { get; set; } = new List<Item>();

            public List<ChangeRecord> Changes { get; set; } = new List<ChangeRecord>();
        }

        /// <summary>
        /// An item as last seen; Path is relative to the drive's folder, with '/' between names.
        /// </summary>
        private sealed class Item
        {
            public string Id { get; set; }

            public string Path { get; set; }

            public bool IsFolder { get; set; }

            public string MimeType { get; set; }

            public long ModifiedTicks { get; set; }

            public long Size { get; set; }
        }

        private sealed class ChangeRecord
        {
            public long Number { get; set; }

            public string Id { get; set; }
        }
    }
}
