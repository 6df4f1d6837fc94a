using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace Galtadex.Mobile.Droid
{
    /// <summary>
    /// Starts the activities that the host services hand work to (camera, gallery, file picker,
    /// scanner, browser) for a result, from the activity that shows the Forms app, and hands each
    /// result back to the service that asked. That activity passes its results on: it calls
    /// OnActivityResult from its own.
    /// </summary>
    public static class ActivityResults
    {
        private const int FirstRequestCode = 1000;
        private const int LastRequestCode = 0xFFFF;

        private static readonly object _lock = new object();
        private static readonly Dictionary<int, Action<Result, Intent>> _waiting = new Dictionary<int, Action<Result, Intent>>();
        private static int _lastRequestCode = FirstRequestCode - 1;

        /// <summary>
        /// The activity that shows the Forms app.
        /// </summary>
        internal static Activity Current => (Activity)Xamarin.Forms.Forms.Context;

        /// <summary>
        /// Hands a result to the service that started the activity; false when the request code is
        /// none of theirs.
        /// </summary>
        public static bool OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            Action<Result, Intent> waiting;
            lock (_lock)
            {
                if (!_waiting.TryGetValue(requestCode, out waiting))
                {
                    return false;
                }
                _waiting.Remove(requestCode);
            }
            waiting(resultCode, data);
            return true;
        }

        /// <summary>
        /// Starts the intent for a result, which goes to onResult; gives the request code.
        /// </summary>
        internal static int Start(Intent intent, Action<Result, Intent> onResult)
        {
            int requestCode;
            lock (_lock)
            {
                _lastRequestCode = _lastRequestCode >= LastRequestCode ? FirstRequestCode : _lastRequestCode + 1;
                requestCode = _lastRequestCode;
                _waiting[requestCode] = onResult;
            }
            Current.StartActivityForResult(intent, requestCode);
            return requestCode;
        }

        /// <summary>
        /// Starts the intent for a result and waits for it.
        /// </summary>
        internal static Task<(Result Result, Intent Data)> StartAsync(Intent intent)
        {
            var done = new TaskCompletionSource<(Result, Intent)>();
            Start(intent, (result, data) => done.TrySetResult((result, data)));
            return done.Task;
        }
    }
}
