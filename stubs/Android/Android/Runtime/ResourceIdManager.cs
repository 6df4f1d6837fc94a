// Stand-in for Android.Runtime.ResourceIdManager. On a device it copies the app's resource ids into the
// libraries' Resource classes; here the Resource classes already hold the ids, so there is nothing to
// copy.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
