// Stand-in for Android's PackageManager: the package info of the app, read from the AndroidManifest.xml
// that the app's assembly embeds.
using System;

namespace Android.Content.PM
{
    public class PackageManager : Java.Lang.Object
    {
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != AppManifest.PackageName)
            {
                throw new NameNotFoundException(packageName);
            }
            return new PackageInfo(AppManifest.VersionName);
        }

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }

    public class PackageInfo : Java.Lang.Object
    {
        internal PackageInfo(string versionName)
        {
            VersionName = versionName;
        }

        public string VersionName { get; }
    }

    [Flags]
    public enum PackageInfoFlags
    {
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024,
    }
}
