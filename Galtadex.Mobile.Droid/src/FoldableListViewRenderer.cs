/*
 * Renders a FoldableListView as a vertical RecyclerView backed by FoldableListViewAdapter. The
 * RecyclerView and adapter are built once, when the first element arrives without a control.
 * Element changes and ItemsSource changes replace the adapter's items, and SelectedItem changes
 * are forwarded to the adapter's selection.
 */
using Android.Content;
using Android.Support.V7.Widget;
using System.ComponentModel;
using Xamarin.Forms.Platform.Android;

namespace Galtadex.Mobile.Droid
{
    public class FoldableListViewRenderer : ViewRenderer<FoldableListView, RecyclerView>
    {
        private FoldableListViewAdapter _adapter;

        private RecyclerView.LayoutManager _layoutManager;

        private RecyclerView _recyclerView;

        protected override void OnElementChanged(ElementChangedEventArgs<FoldableListView> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement != null)
            {
                // Setting Items to null drops the adapter's subscription to the old element's
                // collection.
                _adapter.Items = null;
            }
            if (e.NewElement != null)
            {
                if (base.Control == null)
                {
                    CreateRecyclerView();
                }
                _adapter.Items = e.NewElement.ItemsSource;
                SetNativeControl(_recyclerView);
            }
        }
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == FoldableListView.ItemsSourceProperty.PropertyName)
            {
                _adapter.Items = base.Element.ItemsSource;
            }
            if (e.PropertyName == FoldableListView.SelectedItemProperty.PropertyName)
            {
                _adapter.SelectItem(base.Element.SelectedItem);
            }
        }

        private void CreateRecyclerView()
        {
            _recyclerView = new RecyclerView(base.Context);
            _layoutManager = new LinearLayoutManager(base.Context);
            _adapter = new FoldableListViewAdapter(base.Element.ItemsSource, base.Element, _recyclerView);
            // Recycled-view pool limits are raised for header (0) and value (1) rows; the footer
            // type keeps the default.
            _recyclerView.GetRecycledViewPool().SetMaxRecycledViews(0, 100);
            _recyclerView.GetRecycledViewPool().SetMaxRecycledViews(1, 100);
            _recyclerView.SetLayoutManager(_layoutManager);
            _recyclerView.SetAdapter(_adapter);
            _recyclerView.SetItemAnimator(new DefaultItemAnimator());
        }
    }
}
