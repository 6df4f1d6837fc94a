/*
 * Hosts a Xamarin.Forms ViewCell inside a native ViewGroup so it can serve as a RecyclerView row.
 * The constructor reuses the cell view's existing renderer or creates and registers one. Measuring
 * lays out the Forms element at the given width and reports its size back in pixels. Update swaps
 * only the cell's binding context when a row is rebound.
 */
using Android.Content;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Galtadex.Mobile.Droid
{
    public class FoldableListViewCellContainer : ViewGroup
    {
        private IVisualElementRenderer _renderer;

        private ViewCell _viewCell;

        public ViewCell ViewCell
        {
            get
            {
                return _viewCell;
            }
        }

        public FoldableListViewCellContainer(Context context, ViewCell viewCell, ViewGroup parent, FoldableListView foldableListView) : base(context)
        {
            _viewCell = viewCell;
            _renderer = Platform.GetRenderer(viewCell.View);
            if (_renderer == null)
            {
                _renderer = Platform.CreateRenderer(viewCell.View);
                Platform.SetRenderer(viewCell.View, _renderer);
            }
            // Match the parent's width and wrap the content's height.
            LayoutParameters = new ViewGroup.LayoutParams(-1, -2);
            AddView(_renderer.ViewGroup);
        }

        public void Update(object bindingContext)
        {
            _viewCell.BindingContext = bindingContext;
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // The renderer positions the native views from the Forms layout done in OnMeasure.
            _renderer.UpdateLayout();
        }

        /// <summary>
        /// Width is converted to Forms units and the element is measured with unlimited height,
        /// then laid out at that width and its requested height. Example: 1080 px at density 3
        /// gives 360 units, and a requested height of 48 units is reported as exactly 144 px.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            Context context = base.Context;
            double size = MeasureSpec.GetSize(widthMeasureSpec);
            int widthConstraint = (int)context.FromPixels(size);
            SizeRequest sizeRequest = _renderer.Element.Measure(widthConstraint, double.PositiveInfinity, MeasureFlags.None);
            _renderer.Element.Layout(new Rectangle(0.0, 0.0, widthConstraint, sizeRequest.Request.Height));
            double width = _renderer.Element.Width;
            int widthMeasureSpec2 = MeasureSpec.MakeMeasureSpec((int)context.ToPixels(width), MeasureSpecMode.Exactly);
            double height = _renderer.Element.Height;
            int heightMeasureSpec2 = MeasureSpec.MakeMeasureSpec((int)context.ToPixels(height), MeasureSpecMode.Exactly);
            _renderer.ViewGroup.Measure(widthMeasureSpec, heightMeasureSpec);
            base.SetMeasuredDimension(widthMeasureSpec2, heightMeasureSpec2);
        }
    }
}
