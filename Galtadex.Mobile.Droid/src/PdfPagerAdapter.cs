using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Pdf;
using Android.OS;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;

namespace Galtadex.Mobile.Droid
{
    /// <summary>
    /// The pages of a PDF file for a ViewPager: each page is an ImageView, tagged with its page index,
    /// showing the page drawn at the screen's width. PageDrawn lets the owner draw over a page as it is
    /// drawn; PageTapped reports a tap on a page in millimetres from its top left corner.
    /// </summary>
    public class PdfPagerAdapter : PagerAdapter
    {
        private const float PointsPerMillimetre = 2.83465f;

        private readonly Context _context;
        private ParcelFileDescriptor _file;
        private PdfRenderer _renderer;

        public PdfPagerAdapter(Context context, string path)
        {
            _context = context;
            _file = ParcelFileDescriptor.Open(new Java.IO.File(path), ParcelFileMode.ReadOnly);
            _renderer = new PdfRenderer(_file);
        }

        public event EventHandler<PageViewTapEventArgs> PageTapped;

        public event EventHandler<PageViewDrawEventArgs> PageDrawn;

        public override int Count => _renderer?.PageCount ?? 0;

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            var view = new ImageView(_context);
            view.Tag = position;
            view.Touch += (sender, e) =>
            {
                e.Handled = e.Event.Action == MotionEventActions.Up && Tapped(position, e.Event.GetX(), e.Event.GetY());
            };
            DrawPage(view, position);
            container.AddView(view);
            return view;
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            var view = (ImageView)@object;
            container.RemoveView(view);
            view.SetImageBitmap(null);
        }

        public override bool IsViewFromObject(View view, Java.Lang.Object @object) => view == @object;

        /// <summary>
        /// Draws the page of the view again, with what its owner draws over it.
        /// </summary>
        public void RefreshPageView(ImageView view)
        {
            if (view?.Tag != null && _renderer != null)
            {
                DrawPage(view, (int)view.Tag);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _renderer != null)
            {
                _renderer.Close();
                _renderer = null;
                _file.Close();
                _file = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Pixels per point that fit the page's width to the screen's.
        /// </summary>
        private float PixelPerPoint(PdfRenderer.Page page) => (float)_context.Resources.DisplayMetrics.WidthPixels / page.Width;

        private void DrawPage(ImageView view, int index)
        {
            using (var page = _renderer.OpenPage(index))
            {
                var pixelPerPoint = PixelPerPoint(page);
                var bitmap = Bitmap.CreateBitmap((int)(page.Width * pixelPerPoint), (int)(page.Height * pixelPerPoint), Bitmap.Config.Argb8888);
                page.Render(bitmap, null, null, PdfRenderMode.ForDisplay);
                page.Close();
                using (var canvas = new Canvas(bitmap))
                {
                    PageDrawn?.Invoke(this, new PageViewDrawEventArgs(index, canvas, pixelPerPoint));
                }
                view.SetImageBitmap(bitmap);
            }
        }

        private bool Tapped(int index, float x, float y)
        {
            float pixelPerPoint;
            using (var page = _renderer.OpenPage(index))
            {
                pixelPerPoint = PixelPerPoint(page);
                page.Close();
            }
            var args = new PageViewTapEventArgs(index, x / pixelPerPoint / PointsPerMillimetre, y / pixelPerPoint / PointsPerMillimetre);
            PageTapped?.Invoke(this, args);
            return args.Handled;
        }
    }

    /// <summary>
    /// A tap on a page: the page's index and the point in millimetres from its top left corner. A
    /// handler that uses the tap sets Handled.
    /// </summary>
    public class PageViewTapEventArgs : EventArgs
    {
        public PageViewTapEventArgs(int pageIndex, float x, float y)
        {
            PageIndex = pageIndex;
            X = x;
            Y = y;
        }

        public int PageIndex { get; }

        public float X { get; }

        public float Y { get; }

        public bool Handled { get; set; }
    }

    /// <summary>
    /// A page being drawn: its index, the canvas of its bitmap, and the bitmap's pixels per point.
    /// </summary>
    public class PageViewDrawEventArgs : EventArgs
    {
        public PageViewDrawEventArgs(int pageIndex, Canvas canvas, float pixelPerPoint)
        {
            PageIndex = pageIndex;
            Canvas = canvas;
            PixelPerPoint = pixelPerPoint;
        }

        public int PageIndex { get; }

        public Canvas Canvas { get; }

        public float PixelPerPoint { get; }
    }
}
