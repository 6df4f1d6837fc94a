// Stand-in for Android.Provider.MediaStore: the camera's action and the extra that names where the
// photo goes.
namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";
    }
}
