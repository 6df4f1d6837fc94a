/*
 * Table view renderer that uses a custom model renderer, removes dividers and long-click, and
 * hides the first child added to the native list when the table has no sections or its first
 * section title is empty.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Galtadex.Mobile.Droid
{ 
    public class TableViewRendererEx : TableViewRenderer
    {
        /// <summary>
        /// Set after the first child is seen, so only that first child is ever checked.
        /// </summary>
        bool FirstElementAdded;
        protected override TableViewModelRenderer GetModelRenderer(Android.Widget.ListView listView, TableView view)
        {
            return new TableViewModelRendererEx(Context, listView, view);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TableView> e)
        {
            base.OnElementChanged(e);

            if (Control == null) return;

            Android.Widget.ListView view = Control;
            view.ChildViewAdded += (o, args) =>
            {
                if (!FirstElementAdded)
                {
                    ITableViewController c = this.Element;

                    // An untitled first section would otherwise leave an empty header row at the
                    // top.
                    if (c.Model.GetSectionCount() == 0 || string.IsNullOrEmpty(c.Model.GetSectionTitle(0)))
                    {
                        args.Child.Visibility = ViewStates.Gone;
                    }

                    FirstElementAdded = true;
                }
            };

            view.DividerHeight = 0;
            view.LongClickable = false;
        }
    }
}
