// Stand-in for the Google Drive v3 API client (not served by any registry): DriveService with its
// Files and Changes resources and their requests, as GoogleCloudProvider builds and executes them.
// Every request works on the folder that stands for the drive (see DriveStore); nothing goes to
// the network.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Google.Apis.Download;
using Google.Apis.Services;
using Google.Apis.Upload;

namespace Google.Apis.Drive.v3
{
    /// <summary>
    /// Each DriveService makes its own DriveStore and gives that one instance to both Files and
    /// Changes, so requests act on the store rather than through an HTTP client; the initializer,
    /// and the credential in it, is passed to a base constructor that ignores it, unlike the Google
    /// client, which signs its requests with that credential.
    /// </summary>
    public class DriveService : BaseClientService
    {
        public DriveService(Initializer initializer) : base(initializer)
        {
            var store = new DriveStore();
            Files = new FilesResource(store);
            Changes = new ChangesResource(store);
        }

        public FilesResource Files { get; }

        public ChangesResource Changes { get; }

        public static class Scope
        {
            /// <summary>
            /// Access to the files the app made or opened.
            /// </summary>
            public const string DriveFile = "https://www.googleapis.com/auth/drive.file";
        }
    }

    /// <summary>
    /// A request that Execute runs against the store. Fields is accepted and every field is
    /// returned.
    /// </summary>
    public abstract class DriveRequest<TResponse>
    {
        public string Fields { get; set; }

        public abstract TResponse Execute();
    }

    public class FilesResource
    {
        private const int PageSize = 100;

        private readonly DriveStore _store;

        internal FilesResource(DriveStore store)
        {
            _store = store;
        }

        /// <summary>
        /// Makes the folder (MIME type "application/vnd.google-apps.folder") or the empty file that
        /// body describes, in its first parent, or in the drive's top level without one.
        /// </summary>
        public CreateRequest Create(Data.File body)
        {
            return new CreateRequest(_store, body);
        }

        /// <summary>
        /// Uploads stream as a new file named and placed as body says.
        /// </summary>
        public CreateMediaUpload Create(Data.File body, Stream stream, string contentType)
        {
            return new CreateMediaUpload(_store, body, stream, contentType);
        }

        /// <summary>
        /// Replaces the content of file fileId with stream; body's fields are not applied.
        /// </summary>
        public UpdateMediaUpload Update(Data.File body, string fileId, Stream stream, string contentType)
        {
            return new UpdateMediaUpload(_store, fileId, stream, contentType);
        }

        public GetRequest Get(string fileId)
        {
            return new GetRequest(_store, fileId);
        }

        /// <summary>
        /// Deletes the file, or the folder with everything in it, for good.
        /// </summary>
        public DeleteRequest Delete(string fileId)
        {
            return new DeleteRequest(_store, fileId);
        }

        public ListRequest List()
        {
            return new ListRequest(_store);
        }

        public class CreateRequest : DriveRequest<Data.File>
        {
            private readonly DriveStore _store;
            private readonly Data.File _body;

            internal CreateRequest(DriveStore store, Data.File body)
            {
                _store = store;
                _body = body;
            }

            public override Data.File Execute()
            {
                var parentId = _body.Parents?.FirstOrDefault();
                if (_body.MimeType == DriveStore.FolderMimeType)
                {
                    return _store.CreateFolder(_body.Name, parentId);
                }

                return _store.CommitContent(null, null, _body.Name, parentId, _body.MimeType);
            }
        }

        public class CreateMediaUpload : ResumableUpload<Data.File>
        {
            private readonly DriveStore _store;
            private readonly Data.File _body;
            private readonly string _contentType;

            internal CreateMediaUpload(DriveStore store, Data.File body, Stream stream, string contentType) : base(stream)
            {
                _store = store;
                _body = body;
                _contentType = contentType;
            }

            public string Fields { get; set; }

            protected override string NewContentPath()
            {
                return _store.NewContentPath();
            }

            protected override Data.File Commit(string contentPath)
            {
                return _store.CommitContent(contentPath, null, _body.Name, _body.Parents?.FirstOrDefault(), _contentType);
            }
        }

        public class UpdateMediaUpload : ResumableUpload<Data.File>
        {
            private readonly DriveStore _store;
            private readonly string _fileId;
            private readonly string _contentType;

            internal UpdateMediaUpload(DriveStore store, string fileId, Stream stream, string contentType) : base(stream)
            {
                _store = store;
                _fileId = fileId;
                _contentType = contentType;
            }

            public string Fields { get; set; }

            protected override string NewContentPath()
            {
                return _store.NewContentPath();
            }

            protected override Data.File Commit(string contentPath)
            {
                return _store.CommitContent(contentPath, _fileId, null, null, _contentType);
            }
        }

        public class GetRequest : DriveRequest<Data.File>
        {
            private readonly DriveStore _store;
            private readonly string _fileId;

            internal GetRequest(DriveStore store, string fileId)
            {
                _store = store;
                _fileId = fileId;
            }

            public MediaDownloader MediaDownloader { get; } = new MediaDownloader();

            public override Data.File Execute()
            {
                return _store.Get(_fileId);
            }

            /// <summary>
            /// Writes the file's content to stream through MediaDownloader.
            /// </summary>
            public Task<IDownloadProgress> DownloadAsync(Stream stream)
            {
                return Task.Run(() => MediaDownloader.Download(() => _store.OpenContent(_fileId), stream));
            }
        }

        public class DeleteRequest : DriveRequest<string>
        {
            private readonly DriveStore _store;
            private readonly string _fileId;

            internal DeleteRequest(DriveStore store, string fileId)
            {
                _store = store;
                _fileId = fileId;
            }

            public override string Execute()
            {
                _store.Delete(_fileId);
                return "";
            }
        }

        /// <summary>
        /// Lists the drive's items, 100 a page. Q takes clauses joined by "and":
        /// "'ID' in parents", "name='NAME'", "mimeType='TYPE'" and "trashed=false" (or true).
        /// </summary>
        public class ListRequest : DriveRequest<Data.FileList>
        {
            private static readonly Regex InParents = new Regex(@"^\s*'(?<value>[^']*)'\s+in\s+parents\s*$");
            private static readonly Regex FieldEquals = new Regex(@"^\s*(?<field>name|mimeType)\s*=\s*'(?<value>[^']*)'\s*$");
            private static readonly Regex TrashedEquals = new Regex(@"^\s*trashed\s*=\s*(?<value>true|false)\s*$");

            private readonly DriveStore _store;

            internal ListRequest(DriveStore store)
            {
                _store = store;
            }

            public string Q { get; set; }

            public string PageToken { get; set; }

            public override Data.FileList Execute()
            {
                var matches = _store.List().Where(Filter()).ToList();
                // The Drive API's page tokens are opaque; here the token is the decimal offset
                // into the full list of matches. For example, with 250 matches the pages start at
                // 0, "100" and "200", and the last page has a null NextPageToken. A later page is
                // therefore counted against the list as it is when that page is requested.
                var offset = string.IsNullOrEmpty(PageToken) ? 0 : int.Parse(PageToken);
                return new Data.FileList
                {
                    Files = matches.Skip(offset).Take(PageSize).ToList(),
                    NextPageToken = offset + PageSize < matches.Count ? (offset + PageSize).ToString() : null
                };
            }

            private Func<Data.File, bool> Filter()
            {
                var tests = new List<Func<Data.File, bool>>();
                if (!string.IsNullOrWhiteSpace(Q))
                {
                    // The Drive API also accepts or, not, parentheses, contains and other fields
                    // in a query; this stub splits only on "and" and understands just the four
                    // forms below. Any other clause throws NotSupportedException, and so does a
                    // quoted value holding an escaped quote, because the quoted part must be free
                    // of quotes.
                    foreach (var clause in Regex.Split(Q, @"\s+and\s+"))
                    {
                        var inParents = InParents.Match(clause);
                        var fieldEquals = FieldEquals.Match(clause);
                        var trashedEquals = TrashedEquals.Match(clause);
                        if (inParents.Success)
                        {
                            var parentId = inParents.Groups["value"].Value;
                            tests.Add(file => file.Parents.Contains(parentId));
                        }
                        else if (fieldEquals.Success && fieldEquals.Groups["field"].Value == "name")
                        {
                            var name = fieldEquals.Groups["value"].Value;
                            tests.Add(file => file.Name == name);
                        }
                        else if (fieldEquals.Success)
                        {
                            var mimeType = fieldEquals.Groups["value"].Value;
                            tests.Add(file => file.MimeType == mimeType);
                        }
                        else if (trashedEquals.Success)
                        {
                            var trashed = trashedEquals.Groups["value"].Value == "true";
                            tests.Add(file => (file.Trashed ?? false) == trashed);
                        }
                        else
                        {
                            throw new NotSupportedException("Query clause not supported: " + clause);
                        }
                    }
                }

                return file => tests.All(test => test(file));
            }
        }
    }

    public class ChangesResource
    {
        private readonly DriveStore _store;

        internal ChangesResource(DriveStore store)
        {
            _store = store;
        }

        /// <summary>
        /// The token from which a later List reports changes.
        /// </summary>
        public GetStartPageTokenRequest GetStartPageToken()
        {
            return new GetStartPageTokenRequest(_store);
        }

        /// <summary>
        /// The changes made since pageToken, 100 a page.
        /// </summary>
        public ListRequest List(string pageToken)
        {
            return new ListRequest(_store, pageToken);
        }

        public class GetStartPageTokenRequest : DriveRequest<Data.StartPageToken>
        {
            private readonly DriveStore _store;

            internal GetStartPageTokenRequest(DriveStore store)
            {
                _store = store;
            }

            public override Data.StartPageToken Execute()
            {
                return new Data.StartPageToken { StartPageTokenValue = _store.StartPageToken() };
            }
        }

        public class ListRequest : DriveRequest<Data.ChangeList>
        {
            private readonly DriveStore _store;

            internal ListRequest(DriveStore store, string pageToken)
            {
                _store = store;
                PageToken = pageToken;
            }

            public string PageToken { get; set; }

            public override Data.ChangeList Execute()
            {
                return _store.Changes(PageToken);
            }
        }
    }
}
