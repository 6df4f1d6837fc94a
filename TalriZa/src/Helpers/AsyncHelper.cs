/*
 * Runs a function on the UI thread through Device.BeginInvokeOnMainThread and exposes its result
 * or exception as an awaitable task.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TalriZa.Helpers
{
    public static class AsyncHelper
    {
        public static Task<T> BeginInvokeOnMainThreadAsync<T>(Func<T> a)
        {
            TaskCompletionSource<T> tcs = new TaskCompletionSource<T>();
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    T result = a();
                    tcs.SetResult(result);
                }
                catch (Exception ex)
                {
                    // The exception goes into the task, so the caller's await receives it.
                    tcs.SetException(ex);
                }
            });

            return tcs.Task;
        }
       
    }
}
