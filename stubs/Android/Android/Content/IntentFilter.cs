// Stand-in for Android's IntentFilter: the actions a receiver wants.
using System.Collections.Generic;

namespace Android.Content
{
    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> _actions = new List<string>();

        public void AddAction(string action)
        {
            _actions.Add(action);
        }

        internal bool Matches(Intent intent) => _actions.Contains(intent.Action);
    }
}
