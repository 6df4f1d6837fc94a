// Stand-in for Android's broadcast receivers: a receiver registered with a filter gets each matching
// broadcast on the main thread, unless it was unregistered before the broadcast reached it.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;

namespace Android.Content
{
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
    }

    internal static class Broadcasts
    {
        private static readonly object _lock = new object();
        private static readonly List<Registration> _registrations = new List<Registration>();

        private sealed class Registration
        {
            public Context Context;
            public BroadcastReceiver Receiver;
            public IntentFilter Filter;
        }

        public static void Register(Context context, BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (_lock)
            {
                _registrations.Add(new Registration { Context = context, Receiver = receiver, Filter = filter });
            }
        }

        public static void Unregister(BroadcastReceiver receiver)
        {
            lock (_lock)
            {
                // Unregistering a receiver that is not registered does nothing here; Android
                // throws IllegalArgumentException.
                _registrations.RemoveAll(r => r.Receiver == receiver);
            }
        }

        /// <summary>
        /// Sends a broadcast from any thread.
        /// </summary>
        public static void Send(Intent intent)
        {
            List<Registration> targets;
            lock (_lock)
            {
                targets = _registrations.Where(r => r.Filter.Matches(intent)).ToList();
            }
            foreach (var target in targets)
            {
                Looper.MainLooper.Enqueue(() =>
                {
                    bool registered;
                    lock (_lock)
                    {
                        registered = _registrations.Contains(target);
                    }
                    if (registered)
                    {
                        target.Receiver.OnReceive(target.Context, intent);
                    }
                });
            }
        }
    }
}
