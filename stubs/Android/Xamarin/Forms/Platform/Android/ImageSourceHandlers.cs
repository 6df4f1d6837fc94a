// Stand-in for Xamarin.Forms.Platform.Android's image source handlers: the bitmap of a file image (a
// file, or else a drawable resource of that name), of a stream image, or of an image at an address.
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;

namespace Xamarin.Forms.Platform.Android
{
    public interface IImageSourceHandler : IRegisterable
    {
        Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default(CancellationToken));
    }

    public sealed class FileImageSourceHandler : IImageSourceHandler
    {
        public Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default(CancellationToken))
        {
            var file = (imagesource as FileImageSource)?.File;
            if (string.IsNullOrEmpty(file))
            {
                return Task.FromResult<Bitmap>(null);
            }
            using (var stream = File.Exists(file) ? File.OpenRead(file) : global::Android.ResourceTable.OpenDrawable(file))
            {
                // The decoding here is synchronous, and nothing is logged when it gives null,
                // unlike Forms, which decodes asynchronously and logs a warning.
                return Task.FromResult(stream == null ? null : BitmapFactory.Decode(stream));
            }
        }
    }

    public sealed class StreamImagesourceHandler : IImageSourceHandler
    {
        public async Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default(CancellationToken))
        {
            return await Load(imagesource as IStreamImageSource, cancelationToken);
        }

        internal static async Task<Bitmap> Load(IStreamImageSource source, CancellationToken cancellationToken)
        {
            if (source == null)
            {
                return null;
            }
            using (var stream = await source.GetStreamAsync(cancellationToken).ConfigureAwait(false))
            {
                return stream == null ? null : BitmapFactory.Decode(stream);
            }
        }
    }

    public sealed class ImageLoaderSourceHandler : IImageSourceHandler
    {
        public Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default(CancellationToken))
        {
            // Any stream source is read here, while Forms' handler reads only a UriImageSource and
            // gives null for others.
            return StreamImagesourceHandler.Load(imagesource as IStreamImageSource, cancelationToken);
        }
    }
}
