/*
 * Answers platform questions for the shared code from Android sources. These include the package
 * version, the default locale, the default shared preferences under fixed legacy keys, storage
 * folders, assets and embedded resources. Every property reads its source again on each access,
 * and nothing is cached. Permission requests and termination are routed through the current Forms
 * context cast to MainActivity, so they need that activity to be the context.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Preferences;
using Java.Util;
using Xamarin.Forms;

namespace TalriZa.Droid.Services
{
    public class ApplicationInfoService : TalriZa.Services.IApplicationInfoService
    {
        public string AppVersionName
        {
            get
            {
                var context = Xamarin.Forms.Forms.Context;
                PackageInfo info = context.PackageManager.GetPackageInfo(context.PackageName, 0);
                return info.VersionName;
            }
        }

        public string GoogleApiKey => "YOUR_GOOGLE_API_KEY";

        public bool IsMetric
        {
            get
            {
                // Only those three country codes report non-metric. Every other code, including an
                // empty one, counts as metric.
                var country = Java.Util.Locale.Default.Country.ToUpper();
                if (country == "US" || country == "LR" || country == "MM")
                    return false;
                return true;
            }
        }

        public TalriZa.Services.LegacyCloudProviders LegacyCloudProvider
        {
            get
            {
                var prefs = PreferenceManager.GetDefaultSharedPreferences(Forms.Context.ApplicationContext);
                var store = prefs.GetString("CLOUD_STORE", "");

                // Matching is exact and case-sensitive. A missing key reads as an empty string,
                // and that or any other unknown value gives None.
                switch (store)
                {
                    case "GOOGLE":
                        return TalriZa.Services.LegacyCloudProviders.Google;
                    case "DROPBOX":
                        return TalriZa.Services.LegacyCloudProviders.DropBox;
                    case "FTP":
                        return TalriZa.Services.LegacyCloudProviders.Ftp;
                }
                return TalriZa.Services.LegacyCloudProviders.None;
            }
        }

        public TalriZa.DropBoxCredentials LegacyDropBoxCredentials
        {
            get
            {
                var credentials = new DropBoxCredentials();
                var prefs = PreferenceManager.GetDefaultSharedPreferences(Forms.Context.ApplicationContext);
                credentials.IsLegacy = true;
                // Missing keys give empty strings, so a caller cannot tell an unset value from an
                // empty one.
                credentials.LegacyToken = prefs.GetString("CLOUD_STORE_DROPBOX_KEY", "");
                credentials.LegacySecret = prefs.GetString("CLOUD_STORE_DROPBOX_SECRET", "");
                return credentials;
            }
        }

        public TalriZa.FtpCredentials LegacyFtpCredentials
        {
            get
            {
                var credentials = new FtpCredentials();
                var prefs = PreferenceManager.GetDefaultSharedPreferences(Forms.Context.ApplicationContext);

                credentials.HostName = prefs.GetString("CLOUD_STORE_HOST", "");
                // An unset port defaults to 21.
                credentials.Port = prefs.GetInt("CLOUD_STORE_PORT", 21);
                credentials.UserName = prefs.GetString("CLOUD_STORE_USERNAME", "");
                credentials.Password = prefs.GetString("CLOUD_STORE_PASSWORD", "");

                return credentials;
            }
        }

        public TalriZa.GoogleCredentials LegacyGoogleCredentials
        {
            get
            {
                var credentials = new GoogleCredentials();
                var prefs = PreferenceManager.GetDefaultSharedPreferences(Forms.Context.ApplicationContext);
                credentials.IsLegacy = true;
                credentials.AccessCode = prefs.GetString("GDOCS_ACCESS_TOKEN", "");
                credentials.RefreshCode = prefs.GetString("GDOCS_REFRESH_TOKEN", "");
                return credentials;
            }
        }

        public string NonSyncedDataRoot
        {
            get
            {
                return System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            }
        }

        public string SyncDataRoot
        {
            get
            {
                // Below API level R the folder sits under the shared external storage root. From R
                // on it is the app's own external files directory, so the path differs by OS
                // version.
                if(Build.VERSION.SdkInt < BuildVersionCodes.R)
                    return System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "TalriZaAndroid");
                else
                    return Android.App.Application.Context.GetExternalFilesDir(null).AbsolutePath;
            }
        }

        public string TemporaryRoot
        {
            get
            {
                return Forms.Context.ExternalCacheDir.AbsolutePath;
            }
        }

        public Stream GetBundleResource(string fileName)
        {
            // The asset is copied into memory and rewound to 0 so that the asset stream can be
            // closed here. The caller owns the returned stream.
            using (Stream original = Forms.Context.Assets.Open(fileName))
            {
                MemoryStream copy = new MemoryStream();
                original.CopyTo(copy);
                copy.Position = 0;
                return copy;
            }
        }

        public Stream GetGoogleSecrets(bool isLegacy)
        {
            var assembly = GetType().GetTypeInfo().Assembly;
            // The resource name is the assembly name plus one of two suffixes.
            // GetManifestResourceStream returns null when no resource has that name.
            return assembly.GetManifestResourceStream(assembly.GetName().Name + (isLegacy ? ".legacy_client_secrets.json" : ".droid_client_secrets.json"));
        }

        public Task<bool> RequestFileSystemPermissions()
        {
            var formsActivity = Xamarin.Forms.Forms.Context as MainActivity;
            return formsActivity.RequestStoragePermissions();
        }

        public async Task<bool> RequestBluetoothPermissions()
        {
            var formsActivity = Xamarin.Forms.Forms.Context as MainActivity;
            var b = await formsActivity.RequestBluetoothPermissions();
            // Once the Bluetooth request succeeds, location access is only checked here, not
            // requested. A false Bluetooth result is returned as is.
            if (b)
                return await formsActivity.HasLocationPermissions();
            return b;
        }

        public Task<bool> RequestLocationPermissions()
        {
            var formsActivity = Xamarin.Forms.Forms.Context as MainActivity;
            return formsActivity.RequestLocationPermissions();
        }

        public void Terminate()
        {
            var formsActivity = Xamarin.Forms.Forms.Context as MainActivity;
            // The activity is finished first, and then the process is ended with exit code 0.
            formsActivity.Finish();
            System.Environment.Exit(0);
        }
    }
}
