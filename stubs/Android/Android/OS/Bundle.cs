// Stand-in for Android's Bundle: the saved state handed to an activity's OnCreate.
namespace Android.OS
{
    public sealed class Bundle
    {
    }
}
