// Stand-in for Android's ConnectivityManager: the stand-in device always has a network, since the
// servers the app talks to (cloud stores, FTP) are on this machine.
namespace Android.Net
{
    public class ConnectivityManager : Java.Lang.Object
    {
        internal ConnectivityManager()
        {
        }

        public NetworkInfo ActiveNetworkInfo { get; } = new NetworkInfo();
    }

    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo()
        {
        }

        public bool IsConnected => true;
    }
}
