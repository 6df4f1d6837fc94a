// Stand-in for Android's activity manager: the app's back stack of activities. Starting and finishing
// run on the main thread after the current work, as on Android, and take the activities through their
// lifecycle: the started one is created, started and resumed; the one it covers is paused and stopped
// (and destroyed when its activity says NoHistory); a finished one is paused, the one below gets its
// result and is resumed, then the finished one is stopped and destroyed. An intent that names no
// activity but sends something (ACTION_SEND, ACTION_SEND_MULTIPLE, through a chooser or not) is an
// e-mail, put in the outbox (Outbox); one for the camera, the gallery, the file picker, the scanner or
// the browser starts that app of the device (DeviceApp); ACTION_VIEW of an address of the app's own
// goes to the app's activity whose intent filter takes it (the manifest): to the one running
// (OnNewIntent), or else to a new one. The public members are the stand-in's, for a host program.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public static class ActivityStack
    {
        private static readonly object _lock = new object();
        private static readonly List<Record> _stack = new List<Record>();

        private sealed class Record
        {
            public Activity Activity;
            public Activity Caller;
            public int RequestCode;
            public bool Started;
            public bool Resumed;
        }

        /// <summary>
        /// The activities, the bottom first.
        /// </summary>
        public static IReadOnlyList<Activity> Activities
        {
            get
            {
                lock (_lock)
                {
                    return _stack.Select(r => r.Activity).ToList();
                }
            }
        }

        /// <summary>
        /// The activity on top (the one the user sees), or null.
        /// </summary>
        public static Activity Top
        {
            get
            {
                lock (_lock)
                {
                    return _stack.LastOrDefault()?.Activity;
                }
            }
        }

        /// <summary>
        /// The activity the launcher starts: the one whose [Activity] says MainLauncher.
        /// </summary>
        public static Type FindLauncher()
        {
            var self = typeof(Activity).Assembly.GetName().Name;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == self)))
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                var launcher = types.FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && (t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher ?? false));
                if (launcher != null)
                {
                    return launcher;
                }
            }
            return null;
        }

        /// <summary>
        /// Starts an activity as the launcher does; the task ends when it has been resumed.
        /// </summary>
        public static Task<Activity> Launch(Type activityType)
        {
            var done = new TaskCompletionSource<Activity>();
            Looper.MainLooper.Enqueue(() =>
            {
                try
                {
                    done.SetResult(StartNow(null, new Intent(Application.Context, activityType), -1));
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        /// <summary>
        /// Presses the back button: the activity on top gets OnBackPressed.
        /// </summary>
        public static void Back()
        {
            Looper.MainLooper.Enqueue(() => Top?.OnBackPressed());
        }

        /// <summary>
        /// The items of the options menu of the activity on top: each one's title, or the name of
        /// its icon when it has none (e.g. "email").
        /// </summary>
        public static IReadOnlyList<string> MenuItems
        {
            get
            {
                return Top?.OptionsMenu?.Items.Select(Name).ToList() ?? new List<string>();
            }
        }

        /// <summary>
        /// Picks an item of the options menu of the activity on top, by its title or icon (as
        /// MenuItems gives it, ignoring case); false when it has none.
        /// </summary>
        public static bool SelectMenuItem(string text)
        {
            var item = Top?.OptionsMenu?.Items.FirstOrDefault(i => string.Equals(Name(i), text, StringComparison.OrdinalIgnoreCase));
            return item != null && SelectMenuItem(item.ItemId);
        }

        /// <summary>
        /// Picks an item of the options menu of the activity on top, by its id; false when it has none.
        /// </summary>
        public static bool SelectMenuItem(int itemId)
        {
            var item = Top?.OptionsMenu?.Items.FirstOrDefault(i => i.ItemId == itemId);
            if (item == null)
            {
                return false;
            }
            Looper.MainLooper.Enqueue(() => Top?.OnOptionsItemSelected(item));
            return true;
        }

        internal static void Start(Context from, Intent intent, int requestCode)
        {
            Looper.MainLooper.Enqueue(() => StartNow(from, intent, requestCode));
        }

        internal static void Finish(Activity activity)
        {
            activity.IsFinishing = true;
            Looper.MainLooper.Enqueue(() => FinishNow(activity));
        }

        /// <summary>
        /// Finishes the activity that the caller started for a result with that request code, if
        /// it is still there.
        /// </summary>
        internal static void FinishStarted(Activity caller, int requestCode)
        {
            Looper.MainLooper.Enqueue(() =>
            {
                Record record;
                lock (_lock)
                {
                    record = _stack.LastOrDefault(r => r.Caller == caller && r.RequestCode == requestCode);
                }
                if (record != null && !record.Activity.IsFinishing)
                {
                    record.Activity.IsFinishing = true;
                    FinishNow(record.Activity);
                }
            });
        }

        private static Activity StartNow(Context from, Intent intent, int requestCode)
        {
            var created = intent.Component != null ? (Activity)Activator.CreateInstance(intent.Component) : SendImplicit(intent);
            if (created == null)
            {
                return null;
            }
            Record previous;
            var record = new Record
            {
                Activity = created,
                Caller = requestCode >= 0 ? from as Activity : null,
                RequestCode = requestCode,
            };
            record.Activity.Intent = intent;
            lock (_lock)
            {
                previous = _stack.LastOrDefault();
                _stack.Add(record);
            }
            if (previous != null && previous.Resumed)
            {
                previous.Resumed = false;
                previous.Activity.PerformPause();
            }
            var activity = record.Activity;
            activity.PerformCreate();
            if (!activity.IsFinishing)
            {
                record.Started = true;
                activity.PerformStart();
                activity.PerformResume();
                record.Resumed = true;
                var menu = new Menu();
                if (activity.OnCreateOptionsMenu(menu))
                {
                    activity.OptionsMenu = menu;
                }
            }
            if (previous != null && previous.Started)
            {
                previous.Started = false;
                previous.Activity.PerformStop();
                if (previous.Activity.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory ?? false)
                {
                    previous.Activity.IsFinishing = true;
                    lock (_lock)
                    {
                        _stack.Remove(previous);
                    }
                    previous.Activity.PerformDestroy();
                }
            }
            return activity;
        }

        private static void FinishNow(Activity activity)
        {
            Record record;
            Record next;
            bool wasTop;
            lock (_lock)
            {
                record = _stack.FirstOrDefault(r => r.Activity == activity);
                if (record == null)
                {
                    return;
                }
                wasTop = record == _stack.Last();
                _stack.Remove(record);
                next = _stack.LastOrDefault();
            }
            if (record.Resumed)
            {
                record.Resumed = false;
                activity.PerformPause();
            }
            if (wasTop && next != null)
            {
                if (record.Caller == next.Activity)
                {
                    next.Activity.PerformActivityResult(record.RequestCode, activity.ResultCode, activity.ResultData);
                }
                if (!next.Started)
                {
                    next.Started = true;
                    next.Activity.PerformStart();
                }
                next.Resumed = true;
                next.Activity.PerformResume();
            }
            if (record.Started)
            {
                record.Started = false;
                activity.PerformStop();
            }
            activity.PerformDestroy();
        }

        /// <summary>
        /// Carries out an intent that names no activity; gives the device's app to start for it, or
        /// null.
        /// </summary>
        private static Activity SendImplicit(Intent intent)
        {
            if (intent.Action == Intent.ActionChooser)
            {
                var target = intent.GetParcelableExtra(Intent.ExtraIntent) as Intent;
                return target == null ? null : SendImplicit(target);
            }
            if (intent.Action == Intent.ActionSend || intent.Action == Intent.ActionSendMultiple)
            {
                Outbox.Send(intent);
                return null;
            }
            var app = DeviceApp.For(intent);
            if (app != null)
            {
                return app;
            }
            var taker = intent.Action == Intent.ActionView ? AppManifest.FindViewActivity(intent.Data) : null;
            if (taker == null)
            {
                StandIn.Screen.WriteLine("[android] no app handles " + intent.Action + (intent.Data == null ? "" : " " + intent.Data));
                return null;
            }
            Activity running;
            lock (_lock)
            {
                running = _stack.LastOrDefault(r => r.Activity.GetType() == taker && !r.Activity.IsFinishing)?.Activity;
            }
            if (running != null)
            {
                running.PerformNewIntent(intent);
                return null;
            }
            StartNow(null, new Intent(Application.Context, taker) { Action = intent.Action }.SetData(intent.Data), -1);
            return null;
        }

        private static string Name(MenuItem item)
        {
            return !string.IsNullOrEmpty(item.Title) ? item.Title : ResourceTable.Find(item.IconRes)?.Name ?? "";
        }
    }
}
