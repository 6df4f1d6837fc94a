/*
 * Renders thumbnails of a PDF's pages for an Android list adapter. The file is opened read-only
 * once in the constructor and held until Dispose. Each GetView call renders its page afresh into a
 * new bitmap sized to a third of the screen's width. SelectedIndex changes only the alpha set by
 * the next GetView, because setting it redraws nothing itself.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Pdf;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Galtadex.Mobile.Droid
{
    /// <summary>
    /// Thumbnails of the pages of a PDF file for a grid of three columns; the selected page's
    /// thumbnail is shown opaque, the others faded.
    /// </summary>
    public class PdfThumbnailAdapter : BaseAdapter
    {
        private const int Columns = 3;

        private readonly Context _context;
        private ParcelFileDescriptor _file;
        private PdfRenderer _renderer;

        public PdfThumbnailAdapter(Context context, string path, int selectedIndex)
        {
            _context = context;
            _file = ParcelFileDescriptor.Open(new Java.IO.File(path), ParcelFileMode.ReadOnly);
            _renderer = new PdfRenderer(_file);
            SelectedIndex = selectedIndex;
        }

        public int SelectedIndex { get; set; }

        public override int Count => _renderer?.PageCount ?? 0;

        /// <summary>
        /// The id is the page index, so ids stay stable only while the file stays the same.
        /// </summary>
        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled view is reused when it is an ImageView; otherwise a new one is made.
            var view = convertView as ImageView ?? new ImageView(_context);
            using (var page = _renderer.OpenPage(position))
            {
                // For example, a 1080 pixel wide screen and a 612 point wide page give about 0.588
                // pixels per point, so a 612 by 792 page renders at about 360 by 465 pixels.
                var pixelPerPoint = (float)_context.Resources.DisplayMetrics.WidthPixels / Columns / page.Width;
                var bitmap = Bitmap.CreateBitmap((int)(page.Width * pixelPerPoint), (int)(page.Height * pixelPerPoint), Bitmap.Config.Argb8888);
                page.Render(bitmap, null, null, PdfRenderMode.ForDisplay);
                page.Close();
                view.SetImageBitmap(bitmap);
            }
            view.Alpha = position == SelectedIndex ? 1f : 0.5f;
            return view;
        }

        protected override void Dispose(bool disposing)
        {
            // The renderer is closed before the descriptor it reads. Setting both to null makes a
            // second Dispose do nothing and makes Count 0.
            if (disposing && _renderer != null)
            {
                _renderer.Close();
                _renderer = null;
                _file.Close();
                _file = null;
            }
            base.Dispose(disposing);
        }
    }
}
