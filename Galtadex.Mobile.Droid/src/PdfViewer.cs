using Android.Content;

namespace Galtadex.Mobile.Droid
{
    /// <summary>
    /// Shows a PDF file in PdfViewerActivity, from which the user can e-mail and print it.
    /// </summary>
    public class PdfViewer : IPdfViewer
    {
        public void OpenPdf(string path)
        {
            var context = ActivityResults.Current;
            var intent = new Intent(context, typeof(PdfViewerActivity));
            intent.PutExtra(PdfViewerActivity.PathId, path);
            context.StartActivity(intent);
        }
    }
}
