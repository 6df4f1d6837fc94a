/*
 * Lets the user attach one photo to an adhesion reading, either picked from the library or taken
 * with the camera, or clear it. Either source is copied into memory, resized through ImageHelper
 * and stored on the reading. The reading's Modified value is then renewed from the batch. After
 * each change, the page notifies the image binding and re-evaluates whether clearing is allowed.
 */
using System;
using System.IO;
using Xamarin.Forms;
using TalriZa.Model;
using Galtadex.Mobile;
using TalriZa.Helpers;

namespace TalriZa.PageModels
{
    public class AdhesionBatchReadingPhotoPageModel : BatchReadingPageModel<AdhesionBatchReading>
    {
        /// <summary>
        /// Chunk size for copying the media stream into memory: 16 KB per read.
        /// </summary>
        private const int BufferLength = 16384;

        private IMedia _media;

        public AdhesionBatchReadingPhotoPageModel(IMedia media)
        {
            _media = media;
        }

        /// <summary>
        /// Rebuilt from the reading's stored bytes on every read; the factory opens a fresh
        /// MemoryStream each time the image source asks for one. Returns null when no image is
        /// stored.
        /// </summary>
        public ImageSource AdhesionImage
        {
            get
            {
                byte[] image = Reading.GetImage();
                if (image == null) return null;
                return ImageSource.FromStream(() => new MemoryStream(image));
            }
        }

        public IRelayCommand ChooseImageCommand => AddAsyncCommand(async () =>
        {
            MediaFile mediaFile = await _media.PickPhotoAsync();
            // A null result from the picker leaves the reading and bindings unchanged.
            if (mediaFile != null)
            {
                byte[] imgBytes = new byte[BufferLength];
                using (var stream = new MemoryStream())
                {
                    int readBytes;
                    using (var chosenImage = mediaFile.GetStream())
                    {
                        // Copies until Read returns 0, because a single Read may return fewer
                        // bytes than the buffer holds.
                        while ((readBytes = chosenImage.Read(imgBytes, 0, imgBytes.Length)) > 0)
                            stream.Write(imgBytes, 0, readBytes);
                    }
                    Reading.SetImage(ImageHelper.ResizeImage(stream.ToArray(), 1024f));
                    // Each image change takes the batch's next modified value rather than setting
                    // one locally.
                    Reading.Modified = Reading.Batch.GetNextReadingModified();
                }
                // Forces a garbage collection once the copy buffers and the memory stream are out
                // of use.
                GC.Collect(int.MaxValue, GCCollectionMode.Forced);
                RaisePropertyChanged(() => AdhesionImage);
                // Clearing is allowed only while an image is stored, so its can-execute state must
                // be queried again.
                ClearImageCommand.RaiseCanExecuteChanged();
            }
        }, () => IsProcessingInput);

        /// <summary>
        /// Stores null as the image, renews Modified the same way and refreshes the same bindings
        /// as the two capture commands.
        /// </summary>
        public IRelayCommand ClearImageCommand => AddCommand(() =>
        {
            Reading.SetImage(null);
            Reading.Modified = Reading.Batch.GetNextReadingModified();
            GC.Collect(int.MaxValue, GCCollectionMode.Forced);
            RaisePropertyChanged(() => AdhesionImage);
            ClearImageCommand.RaiseCanExecuteChanged();
        }, () => IsProcessingInput && Reading.GetImage() != null);

        /// <summary>
        /// Repeats the copy, resize and store steps of ChooseImageCommand, but takes the photo from
        /// the camera with default options.
        /// </summary>
        public IRelayCommand TakeImageCommand => AddAsyncCommand(async () =>
        {
            MediaFile mediaFile = await _media.TakePhotoAsync(new StoreCameraMediaOptions());
            if (mediaFile != null)
            {
                byte[] imgBytes = new byte[BufferLength];
                using (var stream = new MemoryStream())
                {
                    int readBytes;
                    using (var takenImage = mediaFile.GetStream())
                    {
                        while ((readBytes = takenImage.Read(imgBytes, 0, imgBytes.Length)) > 0)
                            stream.Write(imgBytes, 0, readBytes);
                    }
                    Reading.SetImage(ImageHelper.ResizeImage(stream.ToArray(), 1024f));
                    Reading.Modified = Reading.Batch.GetNextReadingModified();
                }
                GC.Collect(int.MaxValue, GCCollectionMode.Forced);
                RaisePropertyChanged(() => AdhesionImage);
                ClearImageCommand.RaiseCanExecuteChanged();
            }
        }, () => IsProcessingInput);
    }
}
