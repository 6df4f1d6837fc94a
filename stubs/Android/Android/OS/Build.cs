// Stand-in for Android's Build: the Android version the device runs, which StandIn.SdkInt sets.
namespace Android.OS
{
    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => StandIn.SdkInt;
        }
    }

    public enum BuildVersionCodes
    {
        M = 23,
        R = 30,
        S = 31,
        Tiramisu = 33,
    }
}
