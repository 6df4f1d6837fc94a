// Stand-in for Android.App.Application: the app's own context, which lives as long as the app.
namespace Android.App
{
    public class Application : Android.Content.Context
    {
        private static readonly Application _instance = new Application();

        private Application()
        {
        }

        public static Android.Content.Context Context => _instance;
    }
}
