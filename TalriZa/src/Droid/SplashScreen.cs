/*
 * Launcher activity that switches to another theme resource on API level S and later, and starts
 * MainActivity each time it resumes. NoHistory keeps it out of the back stack, so returning does
 * not show it again.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using TalriZa;

namespace TalriZa.Droid
{
    [Activity(Label = "TalriZa", MainLauncher = true, Theme = "@style/Theme.Splash", NoHistory = true, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class SplashScreen : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
            {
                SetTheme(2131558716);
            }
        }
        protected override void OnResume()
        {
            base.OnResume();
            StartActivity(new Intent(this, typeof(MainActivity)));
        }
    }
}
