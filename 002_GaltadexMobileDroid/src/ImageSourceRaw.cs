namespace Galtadex.Mobile.Droid
{
    /// <summary>
    /// Image sources from raw image bytes on Android.
    /// </summary>
    public class ImageSourceRaw : IImageSourceRaw
    {
    }
}
