// Stand-in for the device's own apps that the app hands work to and that give something back: the
// camera (MediaStore.ActionImageCapture, which writes the photo into the EXTRA_OUTPUT URI), the gallery
// (ACTION_PICK), the file picker (ACTION_GET_CONTENT), a barcode scanner (the action
// "com.galtadex.mobile.SCAN", which gives the text as SCAN_RESULT) and the browser (ACTION_VIEW of a
// web address). Each is an activity over the app's while it works: it shows what it was asked (on
// StandIn.Screen and as its text) and asks the host, off the main thread as the other app runs on its
// own: StandIn.ActivityAnswer for the file or text to give back, StandIn.BrowserAnswer for where the
// page goes; with no answer (or no hook) it is cancelled. A picked file goes back as a content URI
// (ContentResolver); an address of the app's own, such as a sign-in's redirect, is started as
// ACTION_VIEW and so reaches the app's activity that takes it. The back button cancels.
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Widget;

namespace Android.App
{
    internal abstract class DeviceApp : Activity
    {
        public const string ActionScan = "com.galtadex.mobile.SCAN";
        public const string ExtraScanResult = "SCAN_RESULT";

        private bool _asked;

        /// <summary>
        /// The device's app that does what the intent asks, or null.
        /// </summary>
        public static DeviceApp For(Intent intent)
        {
            switch (intent.Action)
            {
                case MediaStore.ActionImageCapture:
                    return new Camera();
                case Intent.ActionPick:
                    return new Picker("Gallery", "media");
                case Intent.ActionGetContent:
                    return new Picker("Files", "documents");
                case ActionScan:
                    return new Scanner();
                case Intent.ActionView when intent.Data?.Scheme == "http" || intent.Data?.Scheme == "https":
                    return new Browser();
                default:
                    return null;
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (!_asked)
            {
                _asked = true;
                Ask();
            }
        }

        /// <summary>
        /// Shows what the app asked and asks the host.
        /// </summary>
        protected abstract void Ask();

        /// <summary>
        /// Shows the request on the screen and on the activity (its title and text).
        /// </summary>
        protected void Show(string text)
        {
            StandIn.Screen.WriteLine("[" + Title.ToLowerInvariant() + "] " + text);
            SetContentView(new TextView(this) { Text = text });
        }

        /// <summary>
        /// Asks the hook off the main thread; the answer (null when there is no hook or it fails)
        /// comes back on the main thread, unless the app has been left meanwhile.
        /// </summary>
        protected void AskHost<T>(Func<T, string> hook, T question, Action<string> answered)
        {
            if (hook == null)
            {
                answered(null);
                return;
            }
            Task.Run(() => hook(question)).ContinueWith(task =>
            {
                if (task.IsFaulted)
                {
                    StandIn.Log.WriteLine("The host's answer to " + Title + " failed: " + task.Exception.InnerException);
                }
                var answer = task.Status == TaskStatus.RanToCompletion ? task.Result : null;
                Looper.MainLooper.Enqueue(() =>
                {
                    if (!IsFinishing)
                    {
                        answered(answer);
                    }
                });
            });
        }

        /// <summary>
        /// Ends the app with its result.
        /// </summary>
        protected void Give(Result result, Intent data)
        {
            SetResult(result, data);
            Finish();
        }

        /// <summary>
        /// A file the host named, or null (and a line on the screen) when there is none.
        /// </summary>
        protected string Existing(string path)
        {
            if (path != null && !File.Exists(path))
            {
                StandIn.Screen.WriteLine("[" + Title.ToLowerInvariant() + "] no file " + path);
                return null;
            }
            return path == null ? null : Path.GetFullPath(path);
        }
    }

    internal sealed class Camera : DeviceApp
    {
        protected override void Ask()
        {
            Title = "Camera";
            var output = Intent.GetParcelableExtra(MediaStore.ExtraOutput) as Android.Net.Uri;
            var target = ContentResolver.FileOf(output);
            Show("take a photo into " + (output?.ToString() ?? "(no output)"));
            AskHost(StandIn.ActivityAnswer, Intent, answer =>
            {
                var photo = Existing(answer);
                if (photo == null || target == null)
                {
                    Give(Result.Canceled, null);
                    return;
                }
                File.Copy(photo, target, true);
                Give(Result.Ok, null);
            });
        }
    }

    internal sealed class Picker : DeviceApp
    {
        private readonly string _title;
        private readonly string _authority;

        public Picker(string title, string authority)
        {
            _title = title;
            _authority = authority;
        }

        protected override void Ask()
        {
            Title = _title;
            Show("pick " + (Intent.MimeType == null ? "a file" : "a file of type " + Intent.MimeType));
            AskHost(StandIn.ActivityAnswer, Intent, answer =>
            {
                var file = Existing(answer);
                if (file == null)
                {
                    Give(Result.Canceled, null);
                    return;
                }
                Give(Result.Ok, new Intent().SetData(ContentResolver.ServeDocument(_authority, file)));
            });
        }
    }

    internal sealed class Scanner : DeviceApp
    {
        protected override void Ask()
        {
            Title = "Scanner";
            Show("scan a barcode");
            AskHost(StandIn.ActivityAnswer, Intent, answer =>
            {
                if (answer == null)
                {
                    Give(Result.Canceled, null);
                    return;
                }
                Give(Result.Ok, new Intent().PutExtra(ExtraScanResult, answer));
            });
        }
    }

    internal sealed class Browser : DeviceApp
    {
        protected override void Ask()
        {
            Title = "Browser";
            Open(Intent.DataString);
        }

        private void Open(string address)
        {
            Show(address);
            AskHost(StandIn.BrowserAnswer, address, next =>
            {
                if (next == null)
                {
                    Finish();
                    return;
                }
                var uri = Android.Net.Uri.Parse(next);
                if (uri.Scheme == "http" || uri.Scheme == "https")
                {
                    Open(next);
                    return;
                }
                StandIn.Screen.WriteLine("[browser] goes to " + next);
                StartActivity(new Intent(Intent.ActionView, uri));
            });
        }
    }
}
