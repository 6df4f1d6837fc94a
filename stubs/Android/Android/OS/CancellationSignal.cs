// Stand-in for Android's CancellationSignal: nothing in the host cancels, so it stays uncancelled.
namespace Android.OS
{
    public sealed class CancellationSignal : Java.Lang.Object
    {
        public bool IsCanceled { get; internal set; }
    }
}
