// Stand-in for Plugin.Geolocator (not served by any registry): a position in degrees.
namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}
