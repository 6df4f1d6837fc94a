// Stand-in for Android.Graphics.Pdf.PdfRenderer: the pages of a PDF file and their sizes in points
// (read with PDFsharp). The stand-in does not rasterise PDF content: a rendered page is blank white.
using System;
using Android.OS;
using PdfSharp.Pdf.IO;
using SkiaSharp;

namespace Android.Graphics.Pdf
{
    public sealed class PdfRenderer : Java.Lang.Object
    {
        private readonly PdfSharp.Pdf.PdfDocument _document;

        public PdfRenderer(ParcelFileDescriptor input)
        {
            try
            {
                _document = PdfReader.Open(input.FileDescriptor.Path, PdfDocumentOpenMode.Import);
            }
            catch (Exception e) when (!(e is Java.IO.IOException))
            {
                throw new Java.IO.IOException("file not in PDF format or corrupted: " + e.Message);
            }
        }

        public int PageCount => _document.PageCount;

        public Page OpenPage(int index)
        {
            var page = _document.Pages[index];
            return new Page((int)Math.Round(page.Width.Point), (int)Math.Round(page.Height.Point));
        }

        public void Close()
        {
            _document.Dispose();
        }

        public sealed class Page : Java.Lang.Object
        {
            internal Page(int width, int height)
            {
                Width = width;
                Height = height;
            }

            /// <summary>
            /// The page's width in points.
            /// </summary>
            public int Width { get; }

            /// <summary>
            /// The page's height in points.
            /// </summary>
            public int Height { get; }

            public void Render(Bitmap destination, Rect destClip, Matrix transform, PdfRenderMode renderMode)
            {
                destination.SKBitmap.Erase(SKColors.White);
            }

            public void Close()
            {
            }
        }
    }

    public enum PdfRenderMode
    {
        ForDisplay = 1,
    }
}
