using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Provider;

namespace Galtadex.Mobile.Droid
{
    /// <summary>
    /// Lets the user pick a file with the system's picker (ACTION_GET_CONTENT); the picked content
    /// is copied to a temporary file under its own name, which SaveAndClose moves on and
    /// AbandonAndClose deletes.
    /// </summary>
    public class FilePicker : IFilePicker
    {
        public async Task<FileData> PickFile()
        {
            var intent = new Intent(Intent.ActionGetContent);
            intent.SetType("*/*");
            intent.AddCategory(Intent.CategoryOpenable);
            var (result, data) = await ActivityResults.StartAsync(intent);
            if (result != Result.Ok || data?.Data == null)
            {
                return null;
            }
            var context = ActivityResults.Current;
            var path = await Task.Run(() => CopyToTemporaryFile(context, data.Data, "file"));
            return new FileData(Path.GetFileName(path), path);
        }

        public Task SaveAndClose(string destinationFileName, FileData file)
        {
            return Task.Run(() =>
            {
                Directory.CreateDirectory(Path.GetDirectoryName(destinationFileName));
                File.Copy(file.FilePath, destinationFileName, true);
                Delete(file.FilePath);
            });
        }

        public Task AbandonAndClose(FileData file)
        {
            return Task.Run(() => Delete(file.FilePath));
        }

        /// <summary>
        /// Copies the content to a folder of its own in the app's cache, under the name its
        /// provider gives (or defaultName); gives the copy's path.
        /// </summary>
        internal static string CopyToTemporaryFile(Context context, Android.Net.Uri uri, string defaultName)
        {
            var name = defaultName;
            using (var cursor = context.ContentResolver.Query(uri, new[] { OpenableColumns.DisplayName }, null, null, null))
            {
                if (cursor != null && cursor.MoveToFirst())
                {
                    var index = cursor.GetColumnIndex(OpenableColumns.DisplayName);
                    if (index >= 0 && !string.IsNullOrEmpty(cursor.GetString(index)))
                    {
                        name = Path.GetFileName(cursor.GetString(index));
                    }
                }
            }

            var folder = Path.Combine(context.ExternalCacheDir.AbsolutePath, "picked", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, name);
            using (var input = context.ContentResolver.OpenInputStream(uri))
            using (var output = File.Create(path))
            {
                input.CopyTo(output);
            }
            return path;
        }

        /// <summary>
        /// Deletes a temporary copy and its folder.
        /// </summary>
        internal static void Delete(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            var folder = Path.GetDirectoryName(path);
            if (Directory.Exists(folder) && Directory.GetFileSystemEntries(folder).Length == 0)
            {
                Directory.Delete(folder);
            }
        }
    }
}
