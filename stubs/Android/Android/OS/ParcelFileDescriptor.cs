// Stand-in for Android's ParcelFileDescriptor: an open file handed between the app and the system
// (a printer's output, a PDF to render).
namespace Android.OS
{
    public sealed class ParcelFileDescriptor : Java.Lang.Object
    {
        private ParcelFileDescriptor(string path)
        {
            FileDescriptor = new Java.IO.FileDescriptor(path);
        }

        public Java.IO.FileDescriptor FileDescriptor { get; }

        public static ParcelFileDescriptor Open(Java.IO.File file, ParcelFileMode mode)
        {
            if (mode == ParcelFileMode.ReadOnly && !System.IO.File.Exists(file.AbsolutePath))
            {
                throw new Java.IO.FileNotFoundException(file.AbsolutePath);
            }
            return new ParcelFileDescriptor(file.AbsolutePath);
        }

        /// <summary>
        /// A file the system opens for the app to write, as a printer's output.
        /// </summary>
        internal static ParcelFileDescriptor ForWriting(string path) => new ParcelFileDescriptor(path);

        public void Close()
        {
        }
    }

    public enum ParcelFileMode
    {
        ReadOnly = 268435456,
    }
}
