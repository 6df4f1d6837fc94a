using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TalriZa.Tests
{
    /// <summary>
    /// Runs test code on the app's main thread, once the app has been started as the host starts it,
    /// from its main menu.
    /// </summary>
    public static class MainThread
    {
        public static async Task Run(Func<Task> test)
        {
            await AppHost.EnsureStarted();
            await Device.InvokeOnMainThreadAsync(AppHost.Home);
            await Device.InvokeOnMainThreadAsync(test);
        }

        public static Task Run(Action test) => Run(() =>
        {
            test();
            return Task.CompletedTask;
        });
    }
}
