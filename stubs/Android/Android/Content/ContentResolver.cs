// Stand-in for Android's ContentResolver: the way to what content providers serve by content URI. The
// providers here are the app's FileProvider (a file of the folders it shares) and the device's apps
// that give the app a file (the gallery, the file picker): each content URI they hand out stands for a
// file, which the stand-in keeps track of.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using Android.Database;

namespace Android.Content
{
    public class ContentResolver : Java.Lang.Object
    {
        private static readonly ConcurrentDictionary<string, string> _files = new ConcurrentDictionary<string, string>();
        private static int _lastDocument;

        internal ContentResolver()
        {
        }

        /// <summary>
        /// The content, read from its start.
        /// </summary>
        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            var path = FileOf(uri);
            if (path == null || !File.Exists(path))
            {
                throw new Java.IO.FileNotFoundException("No content provider: " + uri);
            }
            return File.OpenRead(path);
        }

        /// <summary>
        /// One row with the content's name (OpenableColumns.DisplayName), or null when no provider
        /// serves the URI.
        /// </summary>
        public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            var path = FileOf(uri);
            return path == null ? null : new FileCursor(path);
        }

        /// <summary>
        /// Makes the URI stand for the file.
        /// </summary>
        internal static Android.Net.Uri Serve(string uri, string path)
        {
            _files[uri] = path;
            return Android.Net.Uri.Parse(uri);
        }

        /// <summary>
        /// A new document of a provider of the device for the file:
        /// content://authority/document/number.
        /// </summary>
        internal static Android.Net.Uri ServeDocument(string authority, string path)
        {
            return Serve("content://" + authority + "/document/" + Interlocked.Increment(ref _lastDocument), path);
        }

        /// <summary>
        /// The file a content URI stands for, or null.
        /// </summary>
        internal static string FileOf(Android.Net.Uri uri)
        {
            return uri != null && _files.TryGetValue(uri.ToString(), out var path) ? path : null;
        }

        private sealed class FileCursor : Java.Lang.Object, ICursor
        {
            private static readonly string[] _columns = { Android.Provider.OpenableColumns.DisplayName };
            private readonly string _path;
            private bool _onRow;

            public FileCursor(string path)
            {
                _path = path;
            }

            public bool MoveToFirst()
            {
                _onRow = true;
                return true;
            }

            public int GetColumnIndex(string columnName) => Array.IndexOf(_columns, columnName);

            public string GetString(int columnIndex)
            {
                if (!_onRow)
                {
                    throw new InvalidOperationException("The cursor is before its first row.");
                }
                if (columnIndex != 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(columnIndex));
                }
                return Path.GetFileName(_path);
            }

            public void Close()
            {
            }
        }
    }
}
