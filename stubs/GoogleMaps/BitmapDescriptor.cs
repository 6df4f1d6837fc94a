// Stand-in for Xamarin.Forms.GoogleMaps (not served by any registry): a pin's image, which here is
// only the colour of the default marker.
namespace Xamarin.Forms.GoogleMaps
{
    public class BitmapDescriptor
    {
        internal BitmapDescriptor(Color color)
        {
            Color = color;
        }

        public Color Color { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor DefaultMarker(Color color)
        {
            return new BitmapDescriptor(color);
        }
    }
}
