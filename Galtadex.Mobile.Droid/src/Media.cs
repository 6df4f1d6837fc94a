/*
 * Takes a photo with the camera or picks one from the gallery through ActivityResults, leaves it
 * as a file in the app's external cache, and wraps its path in a MediaFile. Both ways return null
 * when the activity does not end with Ok or gives nothing usable. The slow work, copying the
 * picked image and shrinking either one, runs on a background thread. FilePicker's
 * CopyToTemporaryFile and Delete are reused for the copy and for removing an unused camera file.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Provider;
using Android.Support.V4.Content;
using Path = System.IO.Path;

namespace Galtadex.Mobile.Droid
{
    /// <summary>
    /// The camera (ACTION_IMAGE_CAPTURE into a file of the app's cache, shared through the app's
    /// file provider) and the gallery (ACTION_PICK of an image, copied to the app's cache). A photo
    /// larger than the options' MaxiumSize is scaled down to it.
    /// </summary>
    public class Media : IMedia
    {
        /// <summary>
        /// FeatureCameraAny is true for a camera facing either way, not only a back one.
        /// </summary>
        public bool IsCameraAvailable => ActivityResults.Current.PackageManager.HasSystemFeature(PackageManager.FeatureCameraAny);

        public bool IsPickPhotoSupported => true;

        public async Task<MediaFile> PickPhotoAsync(StoreCameraMediaOptions options = null)
        {
            var intent = new Intent(Intent.ActionPick);
            intent.SetType("image/*");
            var (result, data) = await ActivityResults.StartAsync(intent);
            if (result != Result.Ok || data?.Data == null)
            {
                return null;
            }
            // The context is read here, before the work moves to a background thread, and the
            // lambda uses this copy.
            var context = ActivityResults.Current;
            var path = await Task.Run(() =>
            {
                var copy = FilePicker.CopyToTemporaryFile(context, data.Data, "photo.jpg");
                // With no options, or a MaxiumSize of 0, Shrink returns at once and the copy keeps
                // its size.
                Shrink(copy, options?.MaxiumSize ?? 0);
                return copy;
            });
            return new MediaFile(path);
        }

        public async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            var context = ActivityResults.Current;
            // The name carries the local time to the millisecond, formatted with the invariant
            // culture so its digits do not depend on the user's settings.
            var path = Path.Combine(context.ExternalCacheDir.AbsolutePath,
                "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff", CultureInfo.InvariantCulture) + ".jpg");
            // GetUriForFile needs a file provider registered under exactly this authority, the
            // package name plus ".fileprovider", whose paths cover the cache folder.
            var output = FileProvider.GetUriForFile(context, context.PackageName + ".fileprovider", new Java.IO.File(path));

            var intent = new Intent(MediaStore.ActionImageCapture);
            intent.PutExtra(MediaStore.ExtraOutput, output);
            var (result, _) = await ActivityResults.StartAsync(intent);
            // A camera app can end with Ok without writing the file, so an absent or empty file is
            // also a failure; Delete removes it when it exists.
            if (result != Result.Ok || !File.Exists(path) || new FileInfo(path).Length == 0)
            {
                FilePicker.Delete(path);
                return null;
            }
            await Task.Run(() => Shrink(path, options?.MaxiumSize ?? 0));
            return new MediaFile(path);
        }

        /// <summary>
        /// Scales the image in the file down so that its longer side is maxSize pixels; 0 keeps it.
        /// </summary>
        private static void Shrink(string path, int maxSize)
        {
            if (maxSize <= 0)
            {
                return;
            }
            using (var bitmap = BitmapFactory.DecodeFile(path))
            {
                if (bitmap == null || Math.Max(bitmap.Width, bitmap.Height) <= maxSize)
                {
                    return;
                }
                // For example, a 4000 by 3000 photo with maxSize 1000 gives scale 0.25 and a 1000
                // by 750 result.
                var scale = (double)maxSize / Math.Max(bitmap.Width, bitmap.Height);
                // The floor of 1 keeps a very thin image valid: 5000 by 2 at maxSize 1000 gives a
                // height of 0.4, which rounds to 0 and becomes 1.
                var width = Math.Max(1, (int)Math.Round(bitmap.Width * scale));
                var height = Math.Max(1, (int)Math.Round(bitmap.Height * scale));
                var format = string.Equals(Path.GetExtension(path), ".png", StringComparison.OrdinalIgnoreCase)
                    ? Bitmap.CompressFormat.Png
                    : Bitmap.CompressFormat.Jpeg;
                // The file is overwritten in place; the decoded bitmap is already in memory, so
                // truncating it is harmless.
                using (var scaled = Bitmap.CreateScaledBitmap(bitmap, width, height, true))
                using (var stream = File.Create(path))
                {
                    scaled.Compress(format, 90, stream);
                }
            }
        }
    }
}
