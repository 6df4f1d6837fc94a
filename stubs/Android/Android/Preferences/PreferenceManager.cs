// Stand-in for Android's PreferenceManager: the app's default shared preferences, the file
// shared_prefs/<package>_preferences.xml of the data folder.
using Android.Content;

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
        {
            return new SharedPreferences(context.PackageName + "_preferences");
        }
    }
}
