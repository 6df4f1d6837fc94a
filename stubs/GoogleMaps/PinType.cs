// Stand-in for Xamarin.Forms.GoogleMaps (not served by any registry): the pin types MapBehavior sets.
namespace Xamarin.Forms.GoogleMaps
{
    public enum PinType
    {
        SearchResult
    }
}
