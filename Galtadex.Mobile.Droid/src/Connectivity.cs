using Android.Content;
using Android.Net;

namespace Galtadex.Mobile.Droid
{
    /// <summary>
    /// Whether the device has a network connection, from Android's connectivity manager.
    /// </summary>
    public class Connectivity : IConnectivity
    {
        public bool IsConnected
        {
            get
            {
                var manager = (ConnectivityManager)Xamarin.Forms.Forms.Context.GetSystemService(Context.ConnectivityService);
                return manager?.ActiveNetworkInfo?.IsConnected ?? false;
            }
        }
    }
}
