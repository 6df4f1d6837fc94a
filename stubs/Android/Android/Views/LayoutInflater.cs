// Stand-in for Android.Views.LayoutInflater: builds the views of a layout resource from its layout XML
// file (the Resources/layout/ file the owning assembly embeds, found through the Resource class that
// names the id). It sets the attributes the views need to be found and read: android:id, android:text,
// android:src.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
    public class LayoutInflater : Java.Lang.Object
    {
        private readonly Context _context;

        internal LayoutInflater(Context context)
        {
            _context = context;
        }

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var entry = ResourceTable.Find(resource);
            var file = entry == null || entry.Kind != "Layout" ? null : ResourceTable.OpenFile(entry);
            if (file == null)
            {
                throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + resource.ToString("x"));
            }
            View view;
            using (file)
            {
                // Only android:id, android:text and android:src are applied to the new views; the
                // other attributes reach only a constructor that takes an IAttributeSet, unlike
                // Android, which applies them all.
                view = Create(XDocument.Load(file).Root, entry.Assembly);
            }
            // With a root but attachToRoot false, the root is ignored here, while Android uses it
            // to give the view layout parameters from the XML.
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        private View Create(XElement element, Assembly owner)
        {
            var attributes = element.Attributes()
                .Where(a => !a.IsNamespaceDeclaration)
                .ToDictionary(a => a.Name.LocalName, a => a.Value);
            var view = Construct(FindViewType(element.Name.LocalName), new XmlAttributeSet(attributes));
            if (attributes.TryGetValue("id", out var id))
            {
                view.Id = ResolveId(owner, id);
            }
            if (view is TextView textView && attributes.TryGetValue("text", out var text))
            {
                textView.Text = text.StartsWith("@", StringComparison.Ordinal) ? ResolveText(owner, text) : text;
            }
            if (view is ImageView imageView && attributes.TryGetValue("src", out var src))
            {
                imageView.SetImageResource(ResolveId(owner, src));
            }
            if (view is ViewGroup group)
            {
                foreach (var child in element.Elements())
                {
                    group.AddView(Create(child, owner));
                }
            }
            return view;
        }

        private View Construct(Type type, IAttributeSet attributes)
        {
            var withAttributes = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
            if (withAttributes != null)
            {
                return (View)withAttributes.Invoke(new object[] { _context, attributes });
            }
            return (View)Activator.CreateInstance(type, _context);
        }

        /// <summary>
        /// A framework view (TextView) or a view class named in full, as Java names it
        /// (galtadex.mobile.droid.WheelView).
        /// </summary>
        private static Type FindViewType(string name)
        {
            var self = typeof(View).Assembly;
            if (!name.Contains("."))
            {
                var type = self.GetType("Android.Widget." + name) ?? self.GetType("Android.Views." + name);
                if (type != null)
                {
                    return type;
                }
            }
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                // Class names match without regard to case here, while Android's class lookup is
                // case-sensitive.
                var type = assembly.GetType(name, false, true);
                if (type != null && typeof(View).IsAssignableFrom(type))
                {
                    return type;
                }
            }
            throw new InvalidOperationException("Binary XML file: Error inflating class " + name);
        }

        /// <summary>
        /// The id of a reference such as @+id/header_title, @drawable/circle_plus or @android:id/text1.
        /// </summary>
        private static int ResolveId(Assembly owner, string reference)
        {
            var body = reference.TrimStart('@', '+');
            var assembly = owner;
            var colon = body.IndexOf(':');
            if (colon >= 0)
            {
                if (body.Substring(0, colon) == "android")
                {
                    assembly = typeof(View).Assembly;
                }
                body = body.Substring(colon + 1);
            }
            var slash = body.IndexOf('/');
            return ResourceTable.FindId(assembly, body.Substring(0, slash), body.Substring(slash + 1));
        }

        private static string ResolveText(Assembly owner, string reference)
        {
            var entry = ResourceTable.Find(ResolveId(owner, reference));
            return entry == null ? reference : ResourceTable.GetValue(entry);
        }
    }
}
