// Stand-in for the Support library's FileProvider: shares a file of the app with another app by a
// content URI, content://authority/name/path, where name is the rule of the provider's paths (the XML
// resource its manifest entry names) that holds the file. A file outside those paths is refused, as on
// Android. The stand-in knows the kinds of path of the external storage (external-path,
// external-files-path, external-cache-path).
using System;
using System.IO;
using System.Linq;
using Android.Content.PM;

namespace Android.Support.V4.Content
{
    public static class FileProvider
    {
        public static global::Android.Net.Uri GetUriForFile(global::Android.Content.Context context, string authority, Java.IO.File file)
        {
            var rules = AppManifest.FindProviderPaths(authority)
                ?? throw new ArgumentException("Couldn't find meta-data for provider with authority " + authority);
            foreach (var rule in rules)
            {
                string root;
                switch (rule.Kind)
                {
                    case "external-path":
                        root = global::Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
                        break;
                    case "external-files-path":
                        root = context.GetExternalFilesDir(null).AbsolutePath;
                        break;
                    case "external-cache-path":
                        root = context.ExternalCacheDir.AbsolutePath;
                        break;
                    default:
                        continue;
                }
                root = Path.GetFullPath(Path.Combine(root, rule.Path)).TrimEnd(Path.DirectorySeparatorChar);
                if (file.AbsolutePath.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                {
                    var relative = file.AbsolutePath.Substring(root.Length + 1).Split(Path.DirectorySeparatorChar);
                    var uri = "content://" + authority + "/" + Uri.EscapeDataString(rule.Name) + "/" + string.Join("/", relative.Select(Uri.EscapeDataString));
                    return global::Android.Content.ContentResolver.Serve(uri, file.AbsolutePath);
                }
            }
            throw new ArgumentException("Failed to find configured root that contains " + file.AbsolutePath);
        }
    }
}
