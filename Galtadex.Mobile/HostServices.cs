using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Galtadex.Mobile
{
    /// <summary>
    /// Whether the device has a network connection.
    /// </summary>
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }

    /// <summary>
    /// Turns raw image bytes into image sources on the platform.
    /// </summary>
    public interface IImageSourceRaw
    {
    }

    /// <summary>
    /// Opens an email draft with files attached; the result tells whether a draft was shown.
    /// </summary>
    public interface IEmailService
    {
        bool CanSend { get; }

        Task<bool> ShowDraft(string subject, IEnumerable<string> attachmentPaths);
    }

    /// <summary>
    /// Scans a barcode with the camera; null when nothing was scanned.
    /// </summary>
    public interface IBarcodeService
    {
        Task<string> ScanBarCode();
    }

    /// <summary>
    /// A browser for sign-in pages; BrowserClosed is raised when the user or CloseBrowser closes it.
    /// </summary>
    public interface IBrowser
    {
        event EventHandler BrowserClosed;

        void OpenBrowser(string url);

        void CloseBrowser();
    }

    /// <summary>
    /// Shows a PDF file in the platform's viewer, from which the user can e-mail and print it.
    /// </summary>
    public interface IPdfViewer
    {
        void OpenPdf(string path);
    }

    /// <summary>
    /// A file the user picked, held at a temporary path until it is saved or abandoned.
    /// </summary>
    public class FileData
    {
        public FileData(string fileName, string filePath)
        {
            FileName = fileName;
            FilePath = filePath;
        }

        public string FileName { get; }

        public string FilePath { get; }
    }

    /// <summary>
    /// Lets the user pick a file from the device; null when nothing was picked.
    /// </summary>
    public interface IFilePicker
    {
        Task<FileData> PickFile();

        /// <summary>
        /// Copies the picked file to the destination path and lets the temporary copy go.
        /// </summary>
        Task SaveAndClose(string destinationFileName, FileData file);

        Task AbandonAndClose(FileData file);
    }

    public class StoreCameraMediaOptions
    {
        /// <summary>
        /// The longest side of the photo in pixels; 0 keeps its size.
        /// </summary>
        public int MaxiumSize { get; set; }
    }

    /// <summary>
    /// A photo taken or picked, at a path on the device.
    /// </summary>
    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream()
        {
            return File.OpenRead(Path);
        }
    }

    /// <summary>
    /// The camera and the photo gallery; the tasks give null when the user cancels.
    /// </summary>
    public interface IMedia
    {
        bool IsCameraAvailable { get; }

        bool IsPickPhotoSupported { get; }

        Task<MediaFile> PickPhotoAsync(StoreCameraMediaOptions options = null);

        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }
}
