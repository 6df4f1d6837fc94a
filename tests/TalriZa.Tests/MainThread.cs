using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TalriZa.Tests
{
    /// <summary>
    /// Runs test code on the app's main thread, after Forms.Init, as the Android host runs the app.
    /// </summary>
    public static class MainThread
    {
        private class TestContext : Android.Content.Context
        {
        }

        static MainThread()
        {
            Forms.Init(new TestContext(), null);
        }

        public static Task Run(Func<Task> test) => Device.InvokeOnMainThreadAsync(test);

        public static Task Run(Action test) => Device.InvokeOnMainThreadAsync(test);
    }
}
