// Stand-in for the Dropbox .NET API's files namespace (not served by any registry): the file routes
// and the metadata, listing, write-mode and error types that DropBoxCloudProvider uses. Each route
// runs on a worker thread against the folder that stands for the Dropbox (see DropboxStore).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Dropbox.Api.Files
{
    /// <summary>
    /// An entry of a listing: a file, a folder, or the path of one that was deleted.
    /// </summary>
    public abstract class Metadata
    {
        protected Metadata(string pathDisplay)
        {
            PathDisplay = pathDisplay;
        }

        /// <summary>
        /// The path from the root, starting with '/'.
        /// </summary>
        public string PathDisplay { get; }

        public bool IsFile => this is FileMetadata;

        public FileMetadata AsFile => this as FileMetadata;

        public bool IsFolder => this is FolderMetadata;

        public FolderMetadata AsFolder => this as FolderMetadata;

        public bool IsDeleted => this is DeletedMetadata;
    }

    public class FileMetadata : Metadata
    {
        public FileMetadata(string pathDisplay, DateTime serverModified, ulong size) : base(pathDisplay)
        {
            ServerModified = serverModified;
            Size = size;
        }

        /// <summary>
        /// When the content last changed, in UTC, to the second.
        /// </summary>
        public DateTime ServerModified { get; }

        public ulong Size { get; }
    }

    public class FolderMetadata : Metadata
    {
        public FolderMetadata(string pathDisplay) : base(pathDisplay)
        {
        }
    }

    public class DeletedMetadata : Metadata
    {
        public DeletedMetadata(string pathDisplay) : base(pathDisplay)
        {
        }
    }

    public class ListFolderResult
    {
        public ListFolderResult(IList<Metadata> entries, string cursor, bool hasMore)
        {
            Entries = entries;
            Cursor = cursor;
            HasMore = hasMore;
        }

        public IList<Metadata> Entries { get; }

        /// <summary>
        /// Given to ListFolderContinueAsync for the next page, or after the last page for the
        /// changes made since.
        /// </summary>
        public string Cursor { get; }

        public bool HasMore { get; }
    }

    /// <summary>
    /// What an upload does with a file already at its path.
    /// </summary>
    public abstract class WriteMode
    {
        /// <summary>
        /// Replace it.
        /// </summary>
        public sealed class Overwrite : WriteMode
        {
            public static readonly Overwrite Instance = new Overwrite();

            private Overwrite()
            {
            }
        }
    }

    public abstract class WriteError
    {
        public bool IsConflict => this is Conflict;

        /// <summary>
        /// Something is already at the path.
        /// </summary>
        public sealed class Conflict : WriteError
        {
        }
    }

    public abstract class CreateFolderError
    {
        public bool IsPath => this is Path;

        public Path AsPath => this as Path;

        /// <summary>
        /// The path could not be written; Value says why.
        /// </summary>
        public sealed class Path : CreateFolderError
        {
            public Path(WriteError value)
            {
                Value = value;
            }

            public WriteError Value { get; }
        }
    }

    /// <summary>
    /// A downloaded file: its metadata and its content, open until disposed.
    /// </summary>
    public interface IDownloadResponse<TResponse> : IDisposable
    {
        TResponse Response { get; }

        Task<Stream> GetContentAsStreamAsync();
    }

    internal sealed class DownloadResponse : IDownloadResponse<FileMetadata>
    {
        private readonly Stream _content;

        public DownloadResponse(FileMetadata response, Stream content)
        {
            Response = response;
            _content = content;
        }

        public FileMetadata Response { get; }

        public Task<Stream> GetContentAsStreamAsync()
        {
            return Task.FromResult(_content);
        }

        public void Dispose()
        {
            _content.Dispose();
        }
    }

    /// <summary>
    /// The file routes; paths start with '/', and "" is the root for listings.
    /// </summary>
    public class FilesUserRoutes
    {
        private readonly DropboxStore _store;

        internal FilesUserRoutes(DropboxStore store)
        {
            _store = store;
        }

        /// <summary>
        /// Lists everything under path; only the whole Dropbox ("" with recursive) without deleted
        /// entries is supported. The media-info, shared-members and mounted-folders flags change
        /// nothing here.
        /// </summary>
        public Task<ListFolderResult> ListFolderAsync(string path, bool recursive, bool includeMediaInfo, bool includeDeleted, bool includeHasExplicitSharedMembers, bool includeMountedFolders)
        {
            if (path != "" || !recursive || includeDeleted)
            {
                throw new NotSupportedException("Only the recursive listing of the whole Dropbox (\"\") without deleted entries is supported.");
            }

            return Task.Run(() => _store.ListFolder());
        }

        /// <summary>
        /// The next page of a listing, or the entries added, changed or deleted since the cursor.
        /// </summary>
        public Task<ListFolderResult> ListFolderContinueAsync(string cursor)
        {
            return Task.Run(() => _store.ListFolderContinue(cursor));
        }

        /// <summary>
        /// Writes body (a stream read to its end) to the file at path, making its folders as needed.
        /// </summary>
        public Task<FileMetadata> UploadAsync(string path, WriteMode mode = null, Stream body = null)
        {
            return Task.Run(() => _store.Upload(path, body));
        }

        public Task<IDownloadResponse<FileMetadata>> DownloadAsync(string path)
        {
            return Task.Run(() => _store.Download(path));
        }

        /// <summary>
        /// Deletes the file, or the folder with everything in it; returns what it was.
        /// </summary>
        public Task<Metadata> DeleteAsync(string path)
        {
            return Task.Run(() => _store.Delete(path));
        }

        /// <summary>
        /// Makes the folder and any missing folders above it. Fails with a path conflict when
        /// something is already at path.
        /// </summary>
        public Task<FolderMetadata> CreateFolderAsync(string path)
        {
            return Task.Run(() => _store.CreateFolder(path));
        }
    }
}
