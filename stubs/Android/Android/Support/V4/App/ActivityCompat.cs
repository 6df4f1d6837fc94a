// Stand-in for the Support library's ActivityCompat permission request: the request is shown as a
// dialog with Allow and Deny, answered by the host (StandIn.DialogAnswer or Dialog.Choose; the back
// button denies); the answer goes to the activity's OnRequestPermissionsResult, and an allowed
// permission stays granted, as Android keeps it: in system/runtime-permissions.txt of the data
// folder, one a line, across starts.
// A request for permissions that are all granted is answered at once.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content.PM;

namespace Android.Support.V4.App
{
    public static class ActivityCompat
    {
        private static readonly HashSet<string> _granted = new HashSet<string>();
        private static string _grantedFile;

        internal static bool IsGranted(string permission)
        {
            lock (_granted)
            {
                Load();
                return _granted.Contains(permission);
            }
        }

        /// <summary>
        /// Reads the permissions granted on this data folder, once it is known.
        /// </summary>
        private static void Load()
        {
            var file = Path.Combine(StandIn.DataPath("system"), "runtime-permissions.txt");
            if (file != _grantedFile)
            {
                _grantedFile = file;
                _granted.Clear();
                if (File.Exists(file))
                {
                    _granted.UnionWith(File.ReadAllLines(file));
                }
            }
        }

        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            if (permissions.All(IsGranted))
            {
                activity.PerformRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Permission.Granted).ToArray());
                return;
            }

            var dialog = new PermissionDialog(activity) { Title = "Allow the app to use " + string.Join(", ", permissions.Select(p => p.Substring(p.LastIndexOf('.') + 1))) + "?" };
            dialog.AddButton("Allow", () =>
            {
                lock (_granted)
                {
                    Load();
                    _granted.UnionWith(permissions);
                    File.WriteAllLines(_grantedFile, _granted);
                }
                activity.PerformRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Permission.Granted).ToArray());
            });
            System.Action deny = () =>
                activity.PerformRequestPermissionsResult(requestCode, permissions, permissions.Select(p => IsGranted(p) ? Permission.Granted : Permission.Denied).ToArray());
            dialog.AddButton("Deny", deny);
            // The back button denies, as on Android.
            dialog.Cancelled = deny;
            dialog.Show();
        }

        private sealed class PermissionDialog : Dialog
        {
            public PermissionDialog(Activity activity) : base(activity)
            {
            }

            public void AddButton(string text, System.Action chosen)
            {
                Buttons.Add(new Button { Text = text, Which = Buttons.Count, Click = (s, e) => chosen() });
            }
        }
    }
}
