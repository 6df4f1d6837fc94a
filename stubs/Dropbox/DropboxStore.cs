// Stand-in for Dropbox itself (not served by any registry): the Dropbox is the folder
// CloudStores/Dropbox under the app's data folder. Its file .cloudstore.json keeps the last known
// state of each path and a journal of changed paths numbered in order; a cursor is a place in that
// journal. Every route first compares the folder with the state, so files put into or taken out of
// the folder from outside are journalled as changes too.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Dropbox.Api.Files;

namespace Dropbox.Api
{
    internal sealed class DropboxStore
    {
        private const string BookkeepingPrefix = ".cloudstore";
        private const string ListingCursor = "listing";
        private const string ChangesCursor = "changes";
        private const int PageSize = 500;

        private static readonly object Padlock = new object();

        private readonly string _root;

        internal DropboxStore()
        {
            _root = Path.Combine(Path.GetFullPath(Environment.GetEnvironmentVariable("TALRIZA_DATA") ?? "data"), "CloudStores", "Dropbox");
        }

        private string StatePath => Path.Combine(_root, BookkeepingPrefix + ".json");

        internal ListFolderResult ListFolder()
        {
            lock (Padlock)
            {
                var state = Load();
                Scan(state, null);
                Save(state);
                return ListingPage(state, state.NextChange, null);
            }
        }

        /// <summary>
        /// A cursor is "listing|N|PATH" in the middle of a listing begun when the next journal entry
        /// was N (PATH being the last path listed), or "changes|N" for the journal from N on.
        /// </summary>
        internal ListFolderResult ListFolderContinue(string cursor)
        {
            var parts = cursor.Split('|', 3);
            var from = long.Parse(parts[1]);
            lock (Padlock)
            {
                var state = Load();
                Scan(state, null);
                Save(state);
                if (parts[0] == ListingCursor)
                {
                    return ListingPage(state, from, parts[2]);
                }

                var pending = state.Changes.Where(x => x.Number >= from).OrderBy(x => x.Number).ToList();
                var page = pending.Take(PageSize).ToList();
                var known = state.Items.ToDictionary(x => x.Path, StringComparer.Ordinal);
                var entries = new List<Metadata>();
                // A path changed more than once on the page is given once, where it last changed,
                // as it is now.
                foreach (var path in page.Select(x => x.Path).Reverse().Distinct().Reverse())
                {
                    Item item;
                    entries.Add(known.TryGetValue(path, out item) ? ToMetadata(item) : new DeletedMetadata("/" + path));
                }

                var hasMore = pending.Count > page.Count;
                var next = hasMore ? page[page.Count - 1].Number + 1 : state.NextChange;
                return new ListFolderResult(entries, ChangesCursor + "|" + next, hasMore);
            }
        }

        internal FileMetadata Upload(string path, Stream body)
        {
            var relativePath = Normalize(path);
            var fullPath = FullPath(relativePath);
            Directory.CreateDirectory(_root);
            var contentPath = Path.Combine(_root, BookkeepingPrefix + "-upload-" + Guid.NewGuid().ToString("N") + ".tmp");
            try
            {
                // Content of any size is accepted here, while Dropbox's single upload route
                // refuses content over 150 MB.
                using (var content = new FileStream(contentPath, FileMode.Create, FileAccess.Write))
                {
                    body?.CopyTo(content);
                }

                lock (Padlock)
                {
                    var state = Load();
                    Scan(state, null);
                    if (Directory.Exists(fullPath))
                    {
                        // A folder at the path gives an IOException here; Dropbox answers an
                        // upload onto a folder with a path conflict error, an
                        // ApiException<UploadError>.
                        throw new IOException("A folder is already at " + path + ".");
                    }

                    Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
                    File.Move(contentPath, fullPath, true);
                    Scan(state, relativePath);
                    Save(state);
                    return (FileMetadata)ToMetadata(state.Items.First(x => x.Path == relativePath));
                }
            }
            finally
            {
                if (File.Exists(contentPath))
                {
                    File.Delete(contentPath);
                }
            }
        }

        internal IDownloadResponse<FileMetadata> Download(string path)
        {
            var relativePath = Normalize(path);
            lock (Padlock)
            {
                var state = Load();
                Scan(state, null);
                Save(state);
                var item = state.Items.FirstOrDefault(x => x.Path == relativePath && !x.IsFolder);
                if (item == null)
                {
                    // A missing path or a folder gives FileNotFoundException here; Dropbox answers
                    // with an ApiException<DownloadError> whose path lookup error is not found or
                    // not a file.
                    throw new FileNotFoundException("No file is at " + path + ".");
                }

                var content = new FileStream(FullPath(relativePath), FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                return new DownloadResponse(new FileMetadata("/" + item.Path, ServerTime(item.ModifiedTicks), (ulong)content.Length), content);
            }
        }

        internal Metadata Delete(string path)
        {
            var relativePath = Normalize(path);
            lock (Padlock)
            {
                var state = Load();
                Scan(state, null);
                var item = state.Items.FirstOrDefault(x => x.Path == relativePath);
                if (item == null)
                {
                    // A missing path gives FileNotFoundException here; Dropbox answers with an
                    // ApiException<DeleteError> whose path lookup error is not found.
                    throw new FileNotFoundException("Nothing is at " + path + ".");
                }

                var deleted = ToMetadata(item);
                if (item.IsFolder)
                {
                    Directory.Delete(FullPath(relativePath), true);
                }
                else
                {
                    File.Delete(FullPath(relativePath));
                }

                Scan(state, null);
                Save(state);
                return deleted;
            }
        }

        internal FolderMetadata CreateFolder(string path)
        {
            var relativePath = Normalize(path);
            var fullPath = FullPath(relativePath);
            lock (Padlock)
            {
                var state = Load();
                Scan(state, null);
                if (relativePath == "" || Directory.Exists(fullPath) || File.Exists(fullPath))
                {
                    Save(state);
                    throw new ApiException<CreateFolderError>(new CreateFolderError.Path(new WriteError.Conflict()), "path/conflict/");
                }

                Directory.CreateDirectory(fullPath);
                Scan(state, null);
                Save(state);
                return new FolderMetadata("/" + relativePath);
            }
        }

        /// <summary>
        /// The entries after afterPath (all for null), ordered by path, one page of them.
        /// </summary>
        private static ListFolderResult ListingPage(State state, long from, string afterPath)
        {
            var rest = state.Items.Where(x => afterPath == null || string.CompareOrdinal(x.Path, afterPath) > 0).ToList();
            var page = rest.Take(PageSize).ToList();
            var hasMore = rest.Count > page.Count;
            var cursor = hasMore ? ListingCursor + "|" + from + "|" + page[page.Count - 1].Path : ChangesCursor + "|" + from;
            return new ListFolderResult(page.Select(ToMetadata).ToList(), cursor, hasMore);
        }

        private State Load()
        {
            var statePath = StatePath;
            return File.Exists(statePath) ? JsonSerializer.Deserialize<State>(File.ReadAllText(statePath)) : new State();
        }

        private void Save(State state)
        {
            File.WriteAllText(StatePath, JsonSerializer.Serialize(state));
        }

        /// <summary>
        /// Brings the state in line with the folder: every path that appeared, went, or (files only)
        /// changed time or size is journalled, as is forcedPath in any case.
        /// </summary>
        private void Scan(State state, string forcedPath)
        {
            Directory.CreateDirectory(_root);
            // Paths are matched case-sensitively here by ordinal comparison, unlike Dropbox, where
            // paths that differ only in case are the same path.
            var onDisk = new SortedDictionary<string, FileSystemInfo>(StringComparer.Ordinal);
            Walk(new DirectoryInfo(_root), "", onDisk);

            foreach (var item in state.Items.ToList())
            {
                FileSystemInfo info;
                if (!onDisk.TryGetValue(item.Path, out info) || (info is DirectoryInfo) != item.IsFolder)
                {
                    state.Items.Remove(item);
                    Journal(state, item.Path);
                }
            }

            var known = state.Items.ToDictionary(x => x.Path, StringComparer.Ordinal);
            foreach (var entry in onDisk)
            {
                var file = entry.Value as FileInfo;
                Item item;
                if (!known.TryGetValue(entry.Key, out item))
                {
                    state.Items.Add(new Item
                    {
                        Path = entry.Key,
                        IsFolder = file == null,
                        ModifiedTicks = file == null ? 0 : file.LastWriteTimeUtc.Ticks,
                        Size = file == null ? 0 : file.Length
                    });
                    Journal(state, entry.Key);
                }
                else if ((file != null && (item.ModifiedTicks != file.LastWriteTimeUtc.Ticks || item.Size != file.Length)) || entry.Key == forcedPath)
                {
                    if (file != null)
                    {
                        item.ModifiedTicks = file.LastWriteTimeUtc.Ticks;
                        item.Size = file.Length;
                    }

                    Journal(state, entry.Key);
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

                var path = relativePath == "" ? info.Name : relativePath + "/" + info.Name;
                found[path] = info;
                if (info is DirectoryInfo directory)
                {
                    Walk(directory, path, found);
                }
            }
        }

        private static void Journal(State state, string path)
        {
            state.Changes.Add(new ChangeRecord { Number = state.NextChange++, Path = path });
        }

        private static Metadata ToMetadata(Item item)
        {
            return item.IsFolder ? new FolderMetadata("/" + item.Path) : new FileMetadata("/" + item.Path, ServerTime(item.ModifiedTicks), (ulong)item.Size);
        }

        private static DateTime ServerTime(long ticks)
        {
            return new DateTime(ticks - ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
        }

        /// <summary>
        /// "/a/b" (either separator) as "a/b"; the root is "".
        /// </summary>
        private static string Normalize(string path)
        {
            return (path ?? "").Replace('\\', '/').Trim('/');
        }

        private string FullPath(string relativePath)
        {
            return relativePath == "" ? _root : Path.Combine(_root, relativePath.Replace('/', Path.DirectorySeparatorChar));
        }

        private sealed class State
        {
            public long NextChange { get; set; } = 1;

            public List<Item> Items { get; set; } = new List<Item>();

            public List<ChangeRecord> Changes { get; set; } = new List<ChangeRecord>();
        }

        /// <summary>
        /// A path as last seen, relative to the root with '/' between names.
        /// </summary>
        private sealed class Item
        {
            public string Path { get; set; }

            public bool IsFolder { get; set; }

            public long ModifiedTicks { get; set; }

            public long Size { get; set; }
        }

        private sealed class ChangeRecord
        {
            public long Number { get; set; }

            public string Path { get; set; }
        }
    }
}
