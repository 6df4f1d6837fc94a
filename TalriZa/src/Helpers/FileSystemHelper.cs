using System;
using System.Collections.Generic;
using System.IO;

namespace TalriZa.Helpers
{
    public struct BasicFileInfo
    {
        public DateTime FileModified { get; set; }
        public string FilePath { get; set; }
        public bool IsFolder { get; set; }
    }

    public static class FileSystemHelper
    {
        private const string NumberPattern = " ({0})";

        /// <summary>
        /// Gets files and folders, skipping hidden entries.
        /// </summary>
        /// <returns>The files and folders.</returns>
        /// <param name="path">Path.</param>
        public static List<BasicFileInfo> GetFilesAndFolders(string path)
        {
            string[] entries = Directory.GetFileSystemEntries(path);
            List<BasicFileInfo> files = new List<BasicFileInfo>();

            foreach (var entry in entries)
            {
                // Hidden entries are skipped. FileModified is in local time, and the order is
                // whatever Directory returns.
                FileAttributes attr = File.GetAttributes(entry);
       
                if (!attr.HasFlag(FileAttributes.Hidden))
                {
                    files.Add(new BasicFileInfo()
                    {
                        FilePath = entry,
                        IsFolder = attr.HasFlag(FileAttributes.Directory),
                        FileModified = File.GetLastWriteTime(entry)
                    });
                }
            }
            return files;
        }

        /// <summary>
        /// Returns path as is when nothing has that name. Otherwise it picks a numbered name from 2
        /// up, e.g. "report.pdf" becomes "report (2).pdf".
        /// </summary>
        public static string NextAvailableFilename(string path)
        {
            // Short-cut if already available
            if (!File.Exists(path) && !Directory.Exists(path))
                return path;

            // If path has extension then insert the number pattern just before the extension and return next filename
            // Otherwise just append the pattern to the path and return next filename
            return GetNextFilename(PathHelper.AppendBeforeExtension(path, FileSystemHelper.NumberPattern));
        }


        private static string GetNextFilename(string pattern)
        {
            string tmp = string.Format(pattern, 2);
            if (tmp == pattern)
                throw new ArgumentException("The pattern must include an index place-holder", "pattern");

            if (!File.Exists(tmp) && !Directory.Exists(tmp))
                return tmp; // short-circuit if no matches

            // Doubles max until a free name is found, then bisects between the last taken index
            // and that free one. If (2)–(4) exist, max goes 4, 8, then 6, 5, and the result is
            // (5).
            int min = 1, max = 2; // min is inclusive, max is exclusive/untested

            // A gap in the taken numbers can yield a free index above the lowest free one.
            while (File.Exists(string.Format(pattern, max)) || Directory.Exists(string.Format(pattern, max)))
            {
                min = max;
                max *= 2;
            }

            // loop until min + 1 == max
            while (max != min + 1)
            {
                int pivot = (max + min) / 2;
                if (File.Exists(string.Format(pattern, pivot)) || Directory.Exists(string.Format(pattern, pivot)))
                    min = pivot;
                else
                    max = pivot;
            }

            return string.Format(pattern, max);
        }

        public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            DirectoryInfo[] dirs = dir.GetDirectories();

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();

            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                // Files already at the destination are overwritten.
                file.CopyTo(temppath, true);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    // Recurses with the same flag, so the whole tree below is copied.
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }
    }
}
