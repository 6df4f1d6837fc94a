using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Galtadex.Mobile.Droid
{
    /// <summary>
    /// The rows of a TableView shown by TableViewRendererEx; they are the platform's rows.
    /// </summary>
    public class TableViewModelRendererEx : TableViewModelRenderer
    {
        public TableViewModelRendererEx(Context context, Android.Widget.ListView listView, TableView view) : base(context, listView, view)
        {
        }
    }
}
