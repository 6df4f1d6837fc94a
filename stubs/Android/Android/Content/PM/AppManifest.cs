// Stand-in for the installed app's manifest: the AndroidManifest.xml embedded in the app's assembly,
// the one whose activity is the launcher (MAIN, LAUNCHER). Libraries embed theirs too; the app's is the
// one Android installs.
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android.Content.PM
{
    internal static class AppManifest
    {
        private static readonly XNamespace _android = "http://schemas.android.com/apk/res/android";
        private static XElement _manifest;

        /// <summary>
        /// StandIn.PackageName when set, else the manifest's package, else the name of the program.
        /// </summary>
        public static string PackageName
        {
            get
            {
                if (StandIn.PackageName != null)
                {
                    return StandIn.PackageName;
                }
                return (string)Find()?.Attribute("package")
                    ?? (Assembly.GetEntryAssembly()?.GetName().Name ?? "app").ToLowerInvariant();
            }
        }

        public static string VersionName => (string)Find()?.Attribute(_android + "versionName") ?? "1.0";

        private static XElement Find()
        {
            if (_manifest != null)
            {
                return _manifest;
            }
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                using (var stream = assembly.GetManifestResourceStream("AndroidManifest.xml"))
                {
                    if (stream == null)
                    {
                        continue;
                    }
                    var manifest = XDocument.Load(stream).Root;
                    var launcher = manifest.Descendants("category")
                        .Any(c => (string)c.Attribute(_android + "name") == "android.intent.category.LAUNCHER");
                    if (launcher)
                    {
                        _manifest = manifest;
                        break;
                    }
                }
            }
            return _manifest;
        }
    }
}
