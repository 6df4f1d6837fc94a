// Stand-in for the Support library's ActivityCompat permission request: the request is shown as a
// dialog with Allow and Deny, answered by the host (StandIn.DialogAnswer or Dialog.Choose); the answer
// goes to the activity's OnRequestPermissionsResult, and an allowed permission stays granted for the
// rest of the run. A request for permissions that are all granted is answered at once.
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.PM;

namespace Android.Support.V4.App
{
    public static class ActivityCompat
    {
        private static readonly HashSet<string> _granted = new HashSet<string>();

        internal static bool IsGranted(string permission)
        {
            lock (_granted)
            {
                return _granted.Contains(permission);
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
                    _granted.UnionWith(permissions);
                }
                activity.PerformRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Permission.Granted).ToArray());
            });
            dialog.AddButton("Deny", () =>
                activity.PerformRequestPermissionsResult(requestCode, permissions, permissions.Select(p => IsGranted(p) ? Permission.Granted : Permission.Denied).ToArray()));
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
