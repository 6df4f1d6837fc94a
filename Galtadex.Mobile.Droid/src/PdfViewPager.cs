using Android.Content;
using Android.Support.V4.View;

namespace Galtadex.Mobile.Droid
{
    /// <summary>
    /// A pager over the pages of a PDF file; given a path, it shows that file's pages.
    /// </summary>
    public class PdfViewPager : ViewPager
    {
        public PdfViewPager(Context context) : base(context)
        {
        }

        public PdfViewPager(Context context, string path) : base(context)
        {
            Adapter = new PdfPagerAdapter(context, path);
        }
    }
}
