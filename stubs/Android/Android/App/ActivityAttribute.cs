// Stand-in for Android.App.ActivityAttribute: what the manifest says of an activity. The stand-in reads
// NoHistory (the activity ends once another covers it) and MainLauncher (the activity the launcher
// starts).
using System;
using Android.Content.PM;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public bool MainLauncher { get; set; }

        public string Theme { get; set; }

        public bool NoHistory { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }

        public bool Exported { get; set; }
    }
}
