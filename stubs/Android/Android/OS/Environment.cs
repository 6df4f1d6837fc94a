// Stand-in for Android.OS.Environment: the device's shared storage is the folder sdcard of the data
// folder.
namespace Android.OS
{
    public static class Environment
    {
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(StandIn.DataPath("sdcard"));
    }
}
