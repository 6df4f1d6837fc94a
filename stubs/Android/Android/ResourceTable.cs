// Stand-in for the Android host's resource table: what aapt and the resource manager do for an app.
// The ids are the fields of the Resource classes (Android.Resource and each assembly's own Resource
// class); the files are the Resources/ folders that each assembly embeds (layout/, drawable/, values/).
// A name matches a file or a value when both agree ignoring case and underscores, so that
// SimpleListItem1 is simple_list_item_1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android
{
    internal static class ResourceTable
    {
        private static readonly object _lock = new object();
        private static readonly Dictionary<int, Entry> _byId = new Dictionary<int, Entry>();
        private static readonly HashSet<Assembly> _scanned = new HashSet<Assembly>();

        internal sealed class Entry
        {
            public Entry(Assembly assembly, string kind, string name)
            {
                Assembly = assembly;
                Kind = kind;
                Name = name;
            }

            /// <summary>
            /// The assembly whose Resources/ hold the resource.
            /// </summary>
            public Assembly Assembly { get; }

            /// <summary>
            /// The Resource class's nested class: Layout, Id, Drawable, Color, String...
            /// </summary>
            public string Kind { get; }

            public string Name { get; }
        }

        public static Entry Find(int id)
        {
            lock (_lock)
            {
                Scan();
                _byId.TryGetValue(id, out var entry);
                return entry;
            }
        }

        /// <summary>
        /// The id of a named resource of an assembly, e.g. ("id", "header_title"); 0 when there is none.
        /// </summary>
        public static int FindId(Assembly owner, string kind, string name)
        {
            lock (_lock)
            {
                Scan();
                var key = Normalise(name);
                foreach (var pair in _byId)
                {
                    if (pair.Value.Assembly == owner
                        && string.Equals(pair.Value.Kind, kind, StringComparison.OrdinalIgnoreCase)
                        && Normalise(pair.Value.Name) == key)
                    {
                        return pair.Key;
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// The file of a layout or drawable resource, or null.
        /// </summary>
        public static Stream OpenFile(Entry entry)
        {
            var folder = entry.Kind.ToLowerInvariant();
            var key = Normalise(entry.Name);
            foreach (var name in entry.Assembly.GetManifestResourceNames())
            {
                var parts = name.Replace('\\', '/').Split('/');
                if (parts.Length == 3 && parts[0] == "Resources"
                    && (parts[1] == folder || parts[1].StartsWith(folder + "-", StringComparison.Ordinal))
                    && Normalise(Path.GetFileNameWithoutExtension(parts[2])) == key)
                {
                    return entry.Assembly.GetManifestResourceStream(name);
                }
            }
            return null;
        }

        /// <summary>
        /// The text of a value resource (a string or a colour) from the values/ files, or null.
        /// </summary>
        public static string GetValue(Entry entry)
        {
            var element = entry.Kind.ToLowerInvariant();
            var key = Normalise(entry.Name);
            foreach (var name in entry.Assembly.GetManifestResourceNames())
            {
                var path = name.Replace('\\', '/');
                if (!path.StartsWith("Resources/values", StringComparison.Ordinal) || !path.EndsWith(".xml", StringComparison.Ordinal))
                {
                    continue;
                }
                using (var stream = entry.Assembly.GetManifestResourceStream(name))
                {
                    var value = XDocument.Load(stream).Root.Elements(element)
                        .FirstOrDefault(e => Normalise((string)e.Attribute("name") ?? "") == key);
                    if (value != null)
                    {
                        return value.Value;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The drawable file of a name such as "Gauge500.png" or "gauge500", from any assembly's
        /// Resources/drawable*/ folders; null when there is none.
        /// </summary>
        public static Stream OpenDrawable(string name)
        {
            var key = Normalise(Path.GetFileNameWithoutExtension(name));
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                foreach (var resource in assembly.GetManifestResourceNames())
                {
                    var parts = resource.Replace('\\', '/').Split('/');
                    if (parts.Length == 3 && parts[0] == "Resources" && parts[1].StartsWith("drawable", StringComparison.Ordinal)
                        && Normalise(Path.GetFileNameWithoutExtension(parts[2])) == key)
                    {
                        return assembly.GetManifestResourceStream(resource);
                    }
                }
            }
            return null;
        }

        private static string Normalise(string name) => name.Replace("_", "").ToLowerInvariant();

        /// <summary>
        /// Reads the Resource classes of the assemblies loaded since the last look: this one and those
        /// built against it.
        /// </summary>
        private static void Scan()
        {
            var self = typeof(ResourceTable).Assembly;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!_scanned.Add(assembly) || assembly.IsDynamic)
                {
                    continue;
                }
                if (assembly != self && !assembly.GetReferencedAssemblies().Any(a => a.Name == self.GetName().Name))
                {
                    continue;
                }
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (var type in types.Where(t => t.Name == "Resource" && !t.IsNested))
                {
                    // Styleable holds attribute arrays and indexes into them, not ids.
                    foreach (var kind in type.GetNestedTypes().Where(k => k.Name != "Styleable"))
                    {
                        foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                        {
                            var id = (int)field.GetValue(null);
                            if (!_byId.ContainsKey(id))
                            {
                                _byId[id] = new Entry(assembly, kind.Name, field.Name);
                            }
                        }
                    }
                }
            }
        }
    }
}
