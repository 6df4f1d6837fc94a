/*
 * Three RecyclerView holders, one per row type the adapter creates: a footer holding a spacer
 * view, a header exposing its title, its toggle image and a binding proxy, and a value row
 * exposing the Forms cell container it wraps.
 */
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace Galtadex.Mobile.Droid
{
    public class FoldableListFooterCell : RecyclerView.ViewHolder
    {
        public FoldableListFooterCell(FolderListViewFooterView view) : base(view)
        {
        }
    }

    public class FoldableListViewHeaderCell : RecyclerView.ViewHolder
    {
        /// <summary>
        /// One proxy per header holder serves as the target for the group display binding.
        /// </summary>
        private HeaderProxy _headerProxy = new HeaderProxy();

        public ImageView BtnExpandToggle
        {
            get;
            set;
        }

        public HeaderProxy HeaderProxy
        {
            get
            {
                return _headerProxy;
            }
        }

        public TextView HeaderTitle
        {
            get;
            set;
        }

        public FoldableListViewHeaderCell(View view) : base(view)
        {
            HeaderTitle = (TextView)view.FindViewById(Resource.Id.header_title);
            BtnExpandToggle = (ImageView)view.FindViewById(Resource.Id.btn_expand_toggle);
        }
    }

    public class FoldableListViewValueCell : RecyclerView.ViewHolder
    {
        public FoldableListViewCellContainer ViewCellContainer
        {
            get;
            set;
        }

        public FoldableListViewValueCell(FoldableListViewCellContainer view) : base(view)
        {
            ViewCellContainer = view;
        }
    }
}
