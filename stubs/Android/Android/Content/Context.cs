// Stand-in for Android's Context: what an activity (or the application) is to the code it hands itself
// to. Storage sits under StandIn.DataFolder, laid out as on a device: the app's external files and
// cache under sdcard/Android/data/<package>/.
using System;
using Android.Content.PM;
using Android.Content.Res;
using Android.Util;
using Android.Views;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";

        public const string PrintService = "print";

        private Resources.Theme _theme;

        public Context ApplicationContext => Android.App.Application.Context;

        public AssetManager Assets => AssetManager.Instance;

        public ContentResolver ContentResolver { get; } = new ContentResolver();

        public Java.IO.File ExternalCacheDir => new Java.IO.File(StandIn.DataPath("sdcard", "Android", "data", PackageName, "cache"));

        public PackageManager PackageManager { get; } = new PackageManager();

        public string PackageName => AppManifest.PackageName;

        public Resources Resources => Resources.Instance;

        public Resources.Theme Theme => _theme ?? (_theme = new Resources.Theme());

        /// <summary>
        /// The app's folder on shared storage for files of a kind (null for all kinds).
        /// </summary>
        public Java.IO.File GetExternalFilesDir(string type)
        {
            return type == null
                ? new Java.IO.File(StandIn.DataPath("sdcard", "Android", "data", PackageName, "files"))
                : new Java.IO.File(StandIn.DataPath("sdcard", "Android", "data", PackageName, "files", type));
        }

        /// <summary>
        /// The system services the code asks for: "layout_inflater", "print" and "connectivity".
        /// </summary>
        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case "layout_inflater":
                    return new LayoutInflater(this);
                case PrintService:
                    return new Android.Print.PrintManager(this);
                case ConnectivityService:
                    return new Android.Net.ConnectivityManager();
                default:
                    return null;
            }
        }

        /// <summary>
        /// The values of styleable attributes; the stand-in applies no styles, so a view gets the
        /// defaults it asks for.
        /// </summary>
        public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes)
        {
            return new TypedArray();
        }

        /// <summary>
        /// Registers a receiver for the broadcasts the filter names; they reach it on the main
        /// thread.
        /// </summary>
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Broadcasts.Register(this, receiver, filter);
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            Broadcasts.Unregister(receiver);
        }

        /// <summary>
        /// The theme is kept; the stand-in draws nothing, so it changes nothing.
        /// </summary>
        public virtual void SetTheme(int resid)
        {
            ThemeResource = resid;
        }

        internal int ThemeResource { get; private set; }

        /// <summary>
        /// Starts the activity the intent names (after the current work on the main thread, as on
        /// Android), or hands an e-mail to the outbox.
        /// </summary>
        public virtual void StartActivity(Intent intent)
        {
            Android.App.ActivityStack.Start(this, intent, -1);
        }
    }
}
