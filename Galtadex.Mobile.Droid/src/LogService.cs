/*
 * Writes each message to the Android log at info level under a fixed tag.
 */
using Android.Util;
using Xamarin.Forms;

namespace Galtadex.Mobile.Droid
{
    public class LogService : ILogService
    {
        public void Log(string logmessage)
        {
            Android.Util.Log.Info("TalriZa", logmessage);
        }
    }
}
