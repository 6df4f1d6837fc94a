// Stand-in for the installed app's manifest: the AndroidManifest.xml embedded in the app's assembly,
// the one whose activity is the launcher (MAIN, LAUNCHER). Libraries embed theirs too; the app's is the
// one Android installs. Besides the package, it tells which activity takes an address the app declares
// (an intent filter with VIEW and a data scheme) and the paths a file provider shares.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android.Content.PM
{
    internal static class AppManifest
    {
        private static readonly XNamespace _android = "http://schemas.android.com/apk/res/android";
        private static XElement _manifest;
        private static Assembly _assembly;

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

        /// <summary>
        /// The activity class whose intent filter takes VIEW of the address (by its scheme, and its
        /// path when the filter gives one), or null. The manifest names a class by its C# name with
        /// the namespace in lower case.
        /// </summary>
        public static Type FindViewActivity(Android.Net.Uri data)
        {
            var manifest = Find();
            if (manifest == null || data == null)
            {
                return null;
            }
            foreach (var activity in manifest.Descendants("activity"))
            {
                var takes = activity.Elements("intent-filter").Any(f =>
                    f.Elements("action").Any(a => (string)a.Attribute(_android + "name") == Intent.ActionView)
                    && f.Elements("data").Any(d => (string)d.Attribute(_android + "scheme") == data.Scheme
                        && ((string)d.Attribute(_android + "path") == null || (string)d.Attribute(_android + "path") == data.Path)));
                if (takes)
                {
                    var name = (string)activity.Attribute(_android + "name");
                    return _assembly.GetTypes().FirstOrDefault(t => t.Namespace != null && t.Namespace.ToLowerInvariant() + "." + t.Name == name);
                }
            }
            return null;
        }

        /// <summary>
        /// The paths that the file provider of the authority shares: each rule of the XML resource
        /// its FILE_PROVIDER_PATHS meta-data names, as its kind (the element, e.g.
        /// external-cache-path), name and path. Null when the manifest declares no such provider.
        /// </summary>
        public static IReadOnlyList<(string Kind, string Name, string Path)> FindProviderPaths(string authority)
        {
            var provider = Find()?.Descendants("provider").FirstOrDefault(p => (string)p.Attribute(_android + "authorities") == authority);
            if (provider == null)
            {
                return null;
            }
            var resource = (string)provider.Elements("meta-data")
                .FirstOrDefault(m => (string)m.Attribute(_android + "name") == "android.support.FILE_PROVIDER_PATHS")
                ?.Attribute(_android + "resource");
            var rules = new List<(string, string, string)>();
            if (resource != null && resource.StartsWith("@xml/", StringComparison.Ordinal))
            {
                using (var stream = ResourceTable.OpenFile(new ResourceTable.Entry(_assembly, "xml", resource.Substring("@xml/".Length))))
                {
                    if (stream != null)
                    {
                        foreach (var rule in XDocument.Load(stream).Root.Elements())
                        {
                            rules.Add((rule.Name.LocalName, (string)rule.Attribute("name"), (string)rule.Attribute("path") ?? "."));
                        }
                    }
                }
            }
            return rules;
        }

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
                        _assembly = assembly;
                        break;
                    }
                }
            }
            return _manifest;
        }
    }
}
