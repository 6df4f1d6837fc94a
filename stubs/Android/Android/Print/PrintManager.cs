// Stand-in for Android's printing: the printer is the folder printer/ of the data folder. A print job
// lays out and writes its document there, through the app's PrintDocumentAdapter, on the main thread
// after the current work (as the print spooler calls it back).
using System.IO;
using Android.Content;
using Android.OS;

namespace Android.Print
{
    public sealed class PrintManager : Java.Lang.Object
    {
        internal PrintManager(Context context)
        {
        }

        public void Print(string printJobName, PrintDocumentAdapter documentAdapter, PrintAttributes attributes)
        {
            Looper.MainLooper.Enqueue(() =>
            {
                var signal = new CancellationSignal();
                var layout = new LayoutResult();
                documentAdapter.OnLayout(null, attributes ?? new PrintAttributes(), signal, layout, null);
                // The result is read as soon as OnLayout returns, so an adapter that calls back
                // later counts as cancelled here, while Android waits for the callback.
                if (layout.Info == null)
                {
                    StandIn.Screen.WriteLine("[printer] " + printJobName + ": cancelled");
                    return;
                }
                var path = Path.Combine(StandIn.DataPath("printer"), Path.GetFileName(printJobName));
                var write = new WriteResult();
                documentAdapter.OnWrite(new[] { PageRange.AllPages }, ParcelFileDescriptor.ForWriting(path), signal, write);
                // As with layout, a write callback that comes after OnWrite returns is missed and
                // reported as a failure.
                StandIn.Screen.WriteLine(write.Pages != null
                    ? "[printer] " + printJobName + ": printed to " + path
                    : "[printer] " + printJobName + ": failed" + (write.Error != null ? ": " + write.Error : ""));
            });
        }

        private sealed class LayoutResult : PrintDocumentAdapter.LayoutResultCallback
        {
            public PrintDocumentInfo Info { get; private set; }

            public override void OnLayoutFinished(PrintDocumentInfo info, bool changed)
            {
                Info = info;
            }
        }

        private sealed class WriteResult : PrintDocumentAdapter.WriteResultCallback
        {
            public PageRange[] Pages { get; private set; }

            public string Error { get; private set; }

            public override void OnWriteFinished(PageRange[] pages)
            {
                Pages = pages;
            }

            public override void OnWriteFailed(string error)
            {
                Error = error;
            }
        }
    }

    public abstract class PrintDocumentAdapter : Java.Lang.Object
    {
        public abstract void OnLayout(PrintAttributes oldAttributes, PrintAttributes newAttributes, CancellationSignal cancellationSignal, LayoutResultCallback callback, Bundle extras);

        public abstract void OnWrite(PageRange[] pages, ParcelFileDescriptor destination, CancellationSignal cancellationSignal, WriteResultCallback callback);

        public abstract class LayoutResultCallback : Java.Lang.Object
        {
            public virtual void OnLayoutCancelled()
            {
            }

            public virtual void OnLayoutFinished(PrintDocumentInfo info, bool changed)
            {
            }
        }

        public abstract class WriteResultCallback : Java.Lang.Object
        {
            public virtual void OnWriteFinished(PageRange[] pages)
            {
            }

            public virtual void OnWriteFailed(string error)
            {
            }
        }
    }

    public sealed class PrintAttributes : Java.Lang.Object
    {
    }

    public sealed class PageRange : Java.Lang.Object
    {
        private PageRange()
        {
        }

        public static readonly PageRange AllPages = new PageRange();
    }

    public sealed class PrintDocumentInfo : Java.Lang.Object
    {
        private PrintDocumentInfo()
        {
        }

        public sealed class Builder : Java.Lang.Object
        {
            /// <summary>
            /// The name is ignored and may be empty here; Android's builder throws
            /// IllegalArgumentException on an empty name.
            /// </summary>
            public Builder(string name)
            {
            }

            public Builder SetContentType(PrintContentType type) => this;

            public PrintDocumentInfo Build() => new PrintDocumentInfo();
        }
    }

    public enum PrintContentType
    {
        Document = 0,
    }
}
