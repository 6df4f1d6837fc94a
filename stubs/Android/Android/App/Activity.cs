// Stand-in for Android's Activity: a screen of the app, which ActivityStack creates and takes through
// its lifecycle (OnCreate, OnStart, OnResume; OnPause, OnStop, OnDestroy) as Android does.
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Activity : Context
    {
        public ActionBar ActionBar { get; } = new ActionBar();

        /// <summary>
        /// The intent that started the activity.
        /// </summary>
        public Intent Intent { get; internal set; }

        public LayoutInflater LayoutInflater => new LayoutInflater(this);

        public string Title { get; set; }

        /// <summary>
        /// The view the activity shows (SetContentView). Not an Android API: the stand-in's way for a
        /// host to read the screen.
        /// </summary>
        public View ContentView { get; private set; }

        internal Menu OptionsMenu { get; set; }

        internal Result ResultCode { get; private set; } = Result.Canceled;

        internal Intent ResultData { get; private set; }

        internal bool IsFinishing { get; set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        /// <summary>
        /// An intent for the activity while it runs (an address of the app's own that it takes).
        /// </summary>
        protected virtual void OnNewIntent(Intent intent)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        /// <summary>
        /// The back button: by default it ends the activity.
        /// </summary>
        public virtual void OnBackPressed()
        {
            Finish();
        }

        public void Finish()
        {
            ActivityStack.Finish(this);
        }

        /// <summary>
        /// Ends the activity that this one started with StartActivityForResult and the request code.
        /// </summary>
        public void FinishActivity(int requestCode)
        {
            ActivityStack.FinishStarted(this, requestCode);
        }

        public void SetContentView(View view)
        {
            ContentView = view;
        }

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            ActivityStack.Start(this, intent, requestCode);
        }

        internal void PerformCreate() => OnCreate(null);

        internal void PerformRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) => OnRequestPermissionsResult(requestCode, permissions, grantResults);

        internal void PerformStart() => OnStart();

        internal void PerformResume() => OnResume();

        internal void PerformPause() => OnPause();

        internal void PerformStop() => OnStop();

        internal void PerformDestroy() => OnDestroy();

        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    public class ActionBar : Java.Lang.Object
    {
        internal ActionBar()
        {
        }

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
        {
        }

        public void SetDisplayShowHomeEnabled(bool showHome)
        {
        }

        public void SetHomeButtonEnabled(bool enabled)
        {
        }
    }
}
