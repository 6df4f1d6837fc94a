using System;
using Android.Content;

namespace Galtadex.Mobile.Droid
{
    /// <summary>
    /// Opens an address in the device's browser (ACTION_VIEW, started for a result so that its end
    /// is known). BrowserClosed is raised when the browser activity finishes: the user left it, or
    /// CloseBrowser ended it. An address it is sent to in the app's own scheme comes to the app's
    /// activity as a new intent.
    /// </summary>
    public class Browser : IBrowser
    {
        private int _requestCode = -1;

        public event EventHandler BrowserClosed;

        public void OpenBrowser(string url)
        {
            var requestCode = -1;
            requestCode = ActivityResults.Start(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)), (result, data) =>
            {
                if (_requestCode == requestCode)
                {
                    _requestCode = -1;
                }
                BrowserClosed?.Invoke(this, EventArgs.Empty);
            });
            _requestCode = requestCode;
        }

        public void CloseBrowser()
        {
            if (_requestCode >= 0)
            {
                ActivityResults.Current.FinishActivity(_requestCode);
            }
        }
    }
}
