// Stand-in for Android's PackageManager: the package info of the app, read from the AndroidManifest.xml
// that the app's assembly embeds, and the device's features: it has a camera (the host gives its
// photos).
using System;

namespace Android.Content.PM
{
    public class PackageManager : Java.Lang.Object
    {
        public const string FeatureCameraAny = "android.hardware.camera.any";

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != AppManifest.PackageName)
            {
                throw new NameNotFoundException(packageName);
            }
            return new PackageInfo(AppManifest.VersionName);
        }

        public bool HasSystemFeature(string name)
        {
            return name == FeatureCameraAny;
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
