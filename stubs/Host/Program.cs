// Stand-in for the Android host's start of the app. The app's start (SplashScreen, MainActivity, App)
// is not in the build yet (issues 12 and 13), so there is nothing to launch.
using System;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.Error.WriteLine("The start is not in the build yet: SplashScreen, MainActivity and App come with issues 12 and 13.");
            return 1;
        }
    }
}
