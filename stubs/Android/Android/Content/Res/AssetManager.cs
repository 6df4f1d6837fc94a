// Stand-in for Android's AssetManager: the assets the app ships, which its assembly embeds under
// Assets/ (e.g. Assets/Examples.zip).
using System;
using System.IO;
using System.Linq;

namespace Android.Content.Res
{
    public sealed class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();

        private AssetManager()
        {
        }

        public Stream Open(string fileName)
        {
            var name = "Assets/" + fileName.Replace('\\', '/');
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                var stream = assembly.GetManifestResourceStream(name);
                if (stream != null)
                {
                    return stream;
                }
            }
            throw new Java.IO.FileNotFoundException(fileName);
        }
    }
}
