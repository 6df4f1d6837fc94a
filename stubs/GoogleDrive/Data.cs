// Stand-in for the Google Drive v3 API's data types (not served by any registry): file metadata,
// file lists, changes and the start page token, with the members GoogleCloudProvider reads and sets.
using System;
using System.Collections.Generic;

namespace Google.Apis.Drive.v3.Data
{
    /// <summary>
    /// A file or folder of the drive; folders have the MIME type
    /// "application/vnd.google-apps.folder" and no Size.
    /// </summary>
    public class File
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string MimeType { get; set; }

        public IList<string> Parents { get; set; }

        public bool? Trashed { get; set; }

        /// <summary>
        /// In UTC, to the millisecond.
        /// </summary>
        public DateTime? ModifiedTime { get; set; }

        public long? Size { get; set; }
    }

    public class FileList
    {
        public IList<File> Files { get; set; }

        /// <summary>
        /// Null on the last page.
        /// </summary>
        public string NextPageToken { get; set; }
    }

    /// <summary>
    /// One changed item, as it is now: Removed with no File when it is gone.
    /// </summary>
    public class Change
    {
        public bool? Removed { get; set; }

        public string FileId { get; set; }

        public File File { get; set; }
    }

    public class ChangeList
    {
        public IList<Change> Changes { get; set; }

        /// <summary>
        /// Set on pages that have more after them.
        /// </summary>
        public string NextPageToken { get; set; }

        /// <summary>
        /// Set on the last page: where the next listing of changes starts.
        /// </summary>
        public string NewStartPageToken { get; set; }
    }

    public class StartPageToken
    {
        public string StartPageTokenValue { get; set; }
    }
}
