/*
 * A blank view used as the list's footer row: it takes a width of one pixel and a height equal to
 * the list view's FooterSpacingHeight converted to pixels.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using Xamarin.Forms.Platform.Android;

namespace Galtadex.Mobile.Droid
{
    public class FolderListViewFooterView : global::Android.Views.View
    {
        private FoldableListView _listView;

        public FolderListViewFooterView(Context context, FoldableListView listView) : base(context)
        {

            _listView = listView;
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

            // Overrides whatever size the base measurement set.
            SetMeasuredDimension(1, (int)Context.ToPixels(_listView.FooterSpacingHeight));
        }
    }
}
