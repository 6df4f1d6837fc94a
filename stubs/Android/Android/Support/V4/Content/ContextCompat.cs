// Stand-in for the Support library's ContextCompat: a permission counts as granted once the user has
// allowed it at a request (ActivityCompat).
using Android.Content.PM;

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(global::Android.Content.Context context, string permission)
        {
            return global::Android.Support.V4.App.ActivityCompat.IsGranted(permission) ? Permission.Granted : Permission.Denied;
        }
    }
}
