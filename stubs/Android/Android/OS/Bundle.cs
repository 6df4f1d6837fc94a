// Stand-in for Android's Bundle: the saved state handed to an activity's OnCreate, and the extras an
// intent carries.
using System.Collections.Generic;

namespace Android.OS
{
    public sealed class Bundle
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public string GetString(string key) => _values.TryGetValue(key, out var value) ? value as string : null;

        /// <summary>
        /// The int stored under the key, or 0 when there is none.
        /// </summary>
        public int GetInt(string key) => _values.TryGetValue(key, out var value) && value is int i ? i : 0;

        internal bool IsEmpty => _values.Count == 0;

        internal object Get(string key) => _values.TryGetValue(key, out var value) ? value : null;

        internal void Put(string key, object value) => _values[key] = value;
    }
}
