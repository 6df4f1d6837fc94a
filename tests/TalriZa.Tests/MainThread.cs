using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TalriZa.Tests
{
    /// <summary>
    /// Runs test code on the app's main thread, once the app has been started as the host starts it.
    /// </summary>
    public static class MainThread
    {
        public static async Task Run(Func<Task> test)
        {
            await AppHost.EnsureStarted();
            await Device.InvokeOnMainThreadAsync(test);
        }

        public static async Task Run(Action test)
        {
            await AppHost.EnsureStarted();
            await Device.InvokeOnMainThreadAsync(test);
        }
    }
}
