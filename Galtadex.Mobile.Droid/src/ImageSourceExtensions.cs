/*
 * Loads a Xamarin.Forms ImageSource into an Android Bitmap by picking the matching Forms image
 * handler for file, stream or URI sources. Any other source type, including null, throws
 * NotSupportedException. The returned task is not cancellable, since the default token is passed.
 */
using Android.Content;
using Android.Graphics;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Galtadex.Mobile.Droid
{
    public static class ImageSourceExtensions
    {
        public static Task<Bitmap> ToBitmap(this ImageSource imageSource, Context context)
        {
            FileImageSource fileImageSource = imageSource as FileImageSource;
            StreamImageSource streamImageSource = imageSource as StreamImageSource;
            UriImageSource uriImageSource = imageSource as UriImageSource;
            IImageSourceHandler imageSourceHandler;
            if (fileImageSource != null)
            {
                imageSourceHandler = new FileImageSourceHandler();
            }
            else
            {
                if (streamImageSource != null)
                {
                    imageSourceHandler = new StreamImagesourceHandler();
                }
                else
                {
                    if (uriImageSource == null)
                    {
                        throw new NotSupportedException();
                    }
                    imageSourceHandler = new ImageLoaderSourceHandler();
                }
            }
            return imageSourceHandler.LoadImageAsync(imageSource, context, default(System.Threading.CancellationToken));
        }
    }
}
