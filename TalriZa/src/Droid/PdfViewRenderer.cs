/*
 * Hosts a PdfView inside a native PdfViewPager and keeps the two in step. One PdfPagerAdapter is
 * built per file path and replaced whenever that path changes. Adapter events feed taps and page
 * draws back to the element's Editables. Page selection from the pager is written back to the
 * element as a 1-based SelectedPage. The element's editable collection is watched, so changes
 * redraw the page currently shown.
 */
using Android.Content;
using Galtadex.Mobile.Droid;
using TalriZa.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace TalriZa.Droid
{
    public class PdfViewRenderer : ViewRenderer<PdfView, PdfViewPager>, Android.Support.V4.View.ViewPager.IOnPageChangeListener
    {
        protected override void OnElementChanged(ElementChangedEventArgs<PdfView> e)
        {
            base.OnElementChanged(e);
            // Handlers are moved from the old element's collection to the new one, so a replaced
            // element no longer triggers redraws here. A collection that does not raise change
            // events is simply not watched.
            if (e.OldElement != null && e.OldElement.Editables is System.Collections.Specialized.INotifyCollectionChanged)
            {
                (e.OldElement.Editables as System.Collections.Specialized.INotifyCollectionChanged).CollectionChanged -= EditablesChanged;
            }
            if (e.NewElement != null && e.NewElement.Editables is System.Collections.Specialized.INotifyCollectionChanged)
            {
                (e.NewElement.Editables as System.Collections.Specialized.INotifyCollectionChanged).CollectionChanged += EditablesChanged;
            }

            // UpdatePdfDocument reads Control, so it may only run after SetNativeControl has
            // installed the pager.
            if (e.NewElement != null && Control == null)
            {
                var view = new PdfViewPager(Context);
                view.AddOnPageChangeListener(this);
                SetNativeControl(view);
                UpdatePdfDocument();
            }
        }

        private void EditablesChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            var adapter = Control.Adapter as PdfPagerAdapter;
            if (adapter != null)
            {
                // The current page's ImageView is looked up by a tag equal to its page index.
                // RefreshPageView gets null when no view carries that tag.
                var imageView = Control.FindViewWithTag(Control.CurrentItem) as Android.Widget.ImageView;
                adapter.RefreshPageView(imageView);
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == PdfView.PdfFilePathProperty.PropertyName)
                UpdatePdfDocument();
        }

        private void UpdatePdfDocument()
        {
            // The old adapter and position are read before the new adapter is assigned. That lets
            // a reload keep the page and release the old adapter afterwards.
            var previousAdapter = Control.Adapter as PdfPagerAdapter;
            var lastPos = Control.CurrentItem;

            if (Element != null && !string.IsNullOrEmpty(Element.PdfFilePath))
            {
                var adapter = new PdfPagerAdapter(Context, Element.PdfFilePath);
                adapter.PageTapped += Adapter_PageTapped;
                adapter.PageDrawn += Adapter_PageDrawn;
                Control.Adapter = adapter;

                // Keeps the prior page on reload, clamped between zero and the last page; e.g.
                // lastPos 7 with a 5-page file gives 4.
                var pageIndex = previousAdapter != null ? System.Math.Max(0, System.Math.Min(adapter.Count - 1, lastPos)) : 0;

                Control.CurrentItem = pageIndex;
                // SelectedPage is 1-based, while the pager index is 0-based.
                Element.SelectedPage = pageIndex + 1;

                Element.PageCount = adapter.Count;
            }
            else
            {
                Control.Adapter = null;
            }
            // Handlers are detached before disposal, so a disposed adapter cannot raise events
            // into this renderer.
            if (previousAdapter != null)
            {
                previousAdapter.PageTapped -= Adapter_PageTapped;
                previousAdapter.PageDrawn -= Adapter_PageDrawn;
                previousAdapter.Dispose();

            }
        }

        private async void Adapter_PageTapped(object sender, PageViewTapEventArgs e)
        {
            if (Element != null)
            {
                TalriZa.Model.Editable selected = null;
                // Only the first editable on the tapped page whose Area contains the point is
                // chosen; overlapping areas later in the collection are ignored.
                foreach (TalriZa.Model.Editable editable in Element.Editables)
                {
                    if (editable.PageIndex == e.PageIndex)
                        if (editable.Area.Contains(e.X, e.Y))
                        {
                            selected = editable;
                            break;
                        }
                }

                if (selected != null)
                {
                    // Handled is set before the await, so the adapter sees it as soon as this
                    // handler returns at its first await.
                    e.Handled = true;
                    await Element.EditableTapped(selected);
                }
            }
        }

        private void Adapter_PageDrawn(object sender, PageViewDrawEventArgs e)
        {
            if (Element != null && Element.Editables != null)
            {
                // A fresh EditableDraw wraps the canvas and scale of each draw event. Editables on
                // that page render in collection order, so later ones paint over earlier ones.
                var draw = new EditableDraw(e.Canvas, e.PixelPerPoint);

                foreach (TalriZa.Model.Editable editable in Element.Editables)
                {
                    if (editable.PageIndex == e.PageIndex)
                        editable.Render(draw);
                }
            }
        }

        public void OnPageScrollStateChanged(int state)
        {
        }

        public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
        {
        }

        public void OnPageSelected(int position)
        {
            if (Element != null)
            {
                Element.SelectedPage = position + 1;
            }
        }
    }
}
