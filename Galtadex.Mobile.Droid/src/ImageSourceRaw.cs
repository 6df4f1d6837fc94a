namespace Galtadex.Mobile.Droid
{
    /// <summary>
    /// The platform's side of IImageSourceRaw, which asks nothing of it.
    /// </summary>
    public class ImageSourceRaw : IImageSourceRaw
    {
    }
}
