// Stand-in for Android's Intent: an action or an activity class, the data (an address) and the
// extras that go with it.
using System;
using Android.OS;

namespace Android.Content
{
    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";

        internal const string ActionChooser = "android.intent.action.CHOOSER";
        internal const string ActionSend = "android.intent.action.SEND";
        internal const string ExtraIntent = "android.intent.extra.INTENT";
        internal const string ExtraTitle = "android.intent.extra.TITLE";

        private readonly Bundle _extras = new Bundle();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public string Action { get; set; }

        /// <summary>
        /// The address the intent is about (a page to view, a picked file), or null.
        /// </summary>
        public Android.Net.Uri Data { get; private set; }

        public string DataString => Data?.ToString();

        /// <summary>
        /// The extras, or null when there are none.
        /// </summary>
        public Bundle Extras => _extras.IsEmpty ? null : _extras;

        /// <summary>
        /// The activity class the intent names, or null for an action.
        /// </summary>
        internal Type Component { get; }

        internal ActivityFlags Flags { get; private set; }

        internal string MimeType { get; private set; }

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.PutExtra(ExtraIntent, target);
            chooser.PutExtra(ExtraTitle, title);
            return chooser;
        }

        /// <summary>
        /// The stand-in's apps give what they are asked for whatever the category (an openable
        /// file is what they give anyway).
        /// </summary>
        public Intent AddCategory(string category)
        {
            return this;
        }

        public int GetIntExtra(string name, int defaultValue) => _extras.Get(name) is int value ? value : defaultValue;

        public Java.Lang.Object GetParcelableExtra(string name) => _extras.Get(name) as Java.Lang.Object;

        internal string[] GetStringArrayExtra(string name) => _extras.Get(name) as string[];

        public string GetStringExtra(string name) => _extras.Get(name) as string;

        public Intent PutExtra(string name, int value)
        {
            _extras.Put(name, value);
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            _extras.Put(name, value);
            return this;
        }

        public Intent PutExtra(string name, string[] value)
        {
            _extras.Put(name, value);
            return this;
        }

        public Intent PutExtra(string name, IParcelable value)
        {
            _extras.Put(name, value);
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent SetType(string type)
        {
            MimeType = type;
            return this;
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 268435456,
    }
}
