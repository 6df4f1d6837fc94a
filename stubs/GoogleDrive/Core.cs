// Stand-in for the Google APIs core library (not served by any registry): the service base class
// and its initializer, the data store interface that the app implements, and the upload and
// download progress types, as GoogleCloudProvider uses them. Uploads and downloads copy in chunks
// of ChunkSize bytes and raise ProgressChanged once per chunk, the last one with status Completed;
// an exception thrown by a handler stops the transfer and is returned in the progress.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Google.Apis.Http
{
    /// <summary>
    /// What a service is signed in with (a UserCredential).
    /// </summary>
    public interface IConfigurableHttpClientInitializer
    {
    }
}

namespace Google.Apis.Services
{
    using Google.Apis.Http;

    public abstract class BaseClientService : IDisposable
    {
        protected BaseClientService(Initializer initializer)
        {
        }

        public virtual void Dispose()
        {
        }

        public class Initializer
        {
            public IConfigurableHttpClientInitializer HttpClientInitializer { get; set; }

            public string ApplicationName { get; set; }
        }
    }
}

namespace Google.Apis.Util.Store
{
    /// <summary>
    /// Keeps the sign-in tokens between runs; the app supplies the implementation.
    /// </summary>
    public interface IDataStore
    {
        Task StoreAsync<T>(string key, T value);

        Task DeleteAsync<T>(string key);

        Task<T> GetAsync<T>(string key);

        Task ClearAsync();
    }
}

namespace Google.Apis.Upload
{
    public enum UploadStatus
    {
        Uploading,
        Completed,
        Failed
    }

    public interface IUploadProgress
    {
        UploadStatus Status { get; }

        long BytesSent { get; }

        Exception Exception { get; }
    }

    internal sealed class UploadProgress : IUploadProgress
    {
        public UploadProgress(UploadStatus status, long bytesSent, Exception exception)
        {
            Status = status;
            BytesSent = bytesSent;
            Exception = exception;
        }

        public UploadStatus Status { get; }

        public long BytesSent { get; }

        public Exception Exception { get; }
    }

    /// <summary>
    /// Copies the content stream into a file of the store chunk by chunk, then has the derived
    /// request commit that file; ResponseBody is the committed item.
    /// </summary>
    public abstract class ResumableUpload<TResponse>
    {
        private readonly Stream _content;

        protected ResumableUpload(Stream content)
        {
            _content = content;
        }

        public int ChunkSize { get; set; } = 10 * 1024 * 1024;

        public TResponse ResponseBody { get; private set; }

        public event Action<IUploadProgress> ProgressChanged;

        /// <summary>
        /// Where the content is gathered before it is committed.
        /// </summary>
        protected abstract string NewContentPath();

        /// <summary>
        /// Moves the gathered content into place and returns the item's metadata.
        /// </summary>
        protected abstract TResponse Commit(string contentPath);

        public IUploadProgress Upload()
        {
            long sent = 0;
            string contentPath = null;
            try
            {
                contentPath = NewContentPath();
                var buffer = new byte[Math.Max(1, ChunkSize)];
                var next = new byte[buffer.Length];
                using (var target = new FileStream(contentPath, FileMode.Create, FileAccess.Write))
                {
                    var read = Fill(_content, buffer);
                    while (read > 0)
                    {
                        target.Write(buffer, 0, read);
                        sent += read;
                        var nextRead = Fill(_content, next);
                        if (nextRead == 0)
                        {
                            break;
                        }

                        ProgressChanged?.Invoke(new UploadProgress(UploadStatus.Uploading, sent, null));
                        (buffer, next) = (next, buffer);
                        read = nextRead;
                    }
                }

                ResponseBody = Commit(contentPath);
                contentPath = null;
                var completed = new UploadProgress(UploadStatus.Completed, sent, null);
                if (sent > 0)
                {
                    ProgressChanged?.Invoke(completed);
                }

                return completed;
            }
            catch (Exception e)
            {
                return new UploadProgress(UploadStatus.Failed, sent, e);
            }
            finally
            {
                if (contentPath != null && File.Exists(contentPath))
                {
                    File.Delete(contentPath);
                }
            }
        }

        private static int Fill(Stream stream, byte[] buffer)
        {
            var total = 0;
            int read;
            while (total < buffer.Length && (read = stream.Read(buffer, total, buffer.Length - total)) > 0)
            {
                total += read;
            }

            return total;
        }
    }
}

namespace Google.Apis.Download
{
    public enum DownloadStatus
    {
        Downloading,
        Completed,
        Failed
    }

    public interface IDownloadProgress
    {
        DownloadStatus Status { get; }

        long BytesDownloaded { get; }

        Exception Exception { get; }
    }

    internal sealed class DownloadProgress : IDownloadProgress
    {
        public DownloadProgress(DownloadStatus status, long bytesDownloaded, Exception exception)
        {
            Status = status;
            BytesDownloaded = bytesDownloaded;
            Exception = exception;
        }

        public DownloadStatus Status { get; }

        public long BytesDownloaded { get; }

        public Exception Exception { get; }
    }

    public class MediaDownloader
    {
        public int ChunkSize { get; set; } = 10 * 1024 * 1024;

        public event Action<IDownloadProgress> ProgressChanged;

        /// <summary>
        /// Copies what openSource opens into destination; failures, including an exception thrown
        /// by a ProgressChanged handler, come back as a Failed progress.
        /// </summary>
        internal IDownloadProgress Download(Func<Stream> openSource, Stream destination)
        {
            long done = 0;
            try
            {
                using (var source = openSource())
                {
                    var length = source.Length;
                    var buffer = new byte[Math.Max(1, ChunkSize)];
                    while (done < length)
                    {
                        var read = Fill(source, buffer, (int)Math.Min(buffer.Length, length - done));
                        if (read == 0)
                        {
                            throw new IOException("The content ended after " + done + " of " + length + " bytes.");
                        }

                        destination.Write(buffer, 0, read);
                        done += read;
                        ProgressChanged?.Invoke(new DownloadProgress(done < length ? DownloadStatus.Downloading : DownloadStatus.Completed, done, null));
                    }
                }

                return new DownloadProgress(DownloadStatus.Completed, done, null);
            }
            catch (Exception e)
            {
                return new DownloadProgress(DownloadStatus.Failed, done, e);
            }
        }

        private static int Fill(Stream stream, byte[] buffer, int count)
        {
            var total = 0;
            int read;
            while (total < count && (read = stream.Read(buffer, total, count - total)) > 0)
            {
                total += read;
            }

            return total;
        }
    }
}
