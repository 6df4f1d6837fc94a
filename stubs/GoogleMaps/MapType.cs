// Stand-in for Xamarin.Forms.GoogleMaps (not served by any registry): the map types the pages set.
namespace Xamarin.Forms.GoogleMaps
{
    public enum MapType
    {
        Satellite
    }
}
