// Stand-in for the Android host: the settings that a host program or a test gives the stand-in in
// place of a device (its storage, its Android version, the user's answers to dialogs and to the
// device's apps, the Bluetooth devices in range). Not an Android API.
using System;
using System.IO;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;

namespace Android
{
    public static class StandIn
    {
        private static string _dataFolder;

        /// <summary>
        /// The folder that holds what the device would store for the app: shared preferences,
        /// external storage, the e-mail outbox and the printer. The environment variable
        /// TALRIZA_DATA names it, as it does for the library stand-ins; by default it is ./data.
        /// </summary>
        public static string DataFolder
        {
            get
            {
                return _dataFolder ?? Path.GetFullPath(System.Environment.GetEnvironmentVariable("TALRIZA_DATA") ?? "data");
            }
            set
            {
                _dataFolder = value == null ? null : Path.GetFullPath(value);
            }
        }

        /// <summary>
        /// The Android version the device runs (Build.VERSION.SdkInt).
        /// </summary>
        public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Tiramisu;

        /// <summary>
        /// The app's package name; when not set, the package of the app's AndroidManifest.xml.
        /// </summary>
        public static string PackageName { get; set; }

        /// <summary>
        /// Answers the dialogs the app shows. It is asked on the main thread when a dialog shows and
        /// each time its content changes, and gives the text of the choice to take (a list row or
        /// a button), or null to leave the dialog open.
        /// </summary>
        public static Func<Dialog, string> DialogAnswer { get; set; }

        /// <summary>
        /// Answers the device's apps that the app asks for something: the camera
        /// (MediaStore.ActionImageCapture), the gallery (Intent.ActionPick), the file picker
        /// (Intent.ActionGetContent) and the barcode scanner (the action
        /// "com.galtadex.mobile.SCAN"). Given the app's request, it gives the path of the file to
        /// return (the photo taken, the photo or file picked) or the text scanned, or null to
        /// cancel. It is asked off the main thread, as the other app runs on its own, so it may wait
        /// for a user. With none set, every request is cancelled.
        /// </summary>
        public static Func<Intent, string> ActivityAnswer { get; set; }

        /// <summary>
        /// Answers the browser: given the address it shows, the address it goes to next, or null
        /// when the user closes it. An address of the app's own (its scheme, such as a sign-in's
        /// redirect) is handed to the app's activity that takes it; a web address is shown and asked
        /// about in turn. It is asked off the main thread. With none set, the browser shows the
        /// address and is closed at once.
        /// </summary>
        public static Func<string, string> BrowserAnswer { get; set; }

        /// <summary>
        /// The Bluetooth devices in range; none when not set.
        /// </summary>
        public static IBluetoothDeviceSource BluetoothDevices { get; set; }

        /// <summary>
        /// How long one Bluetooth discovery runs before it reports that it has finished.
        /// </summary>
        public static TimeSpan BluetoothDiscoveryTime { get; set; } = TimeSpan.FromSeconds(2);

        /// <summary>
        /// The Bluetooth LE devices advertising in range; none when not set.
        /// </summary>
        public static IBluetoothLEDeviceSource BluetoothLEDevices { get; set; }

        /// <summary>
        /// How often a running Bluetooth LE scan reports the devices advertising.
        /// </summary>
        public static TimeSpan BluetoothLEScanInterval { get; set; } = TimeSpan.FromMilliseconds(500);

        /// <summary>
        /// Where the system log (Android.Util.Log) goes; standard error by default.
        /// </summary>
        public static TextWriter Log { get; set; } = Console.Error;

        /// <summary>
        /// Where the host's part shows what Android would show (dialogs, e-mails sent, jobs
        /// printed); standard output by default.
        /// </summary>
        public static TextWriter Screen { get; set; } = Console.Out;

        internal static string DataPath(params string[] parts)
        {
            var path = Path.Combine(DataFolder, Path.Combine(parts));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
