// Stand-in for Xamarin.Forms.GoogleMaps (not served by any registry): a length on the map.
namespace Xamarin.Forms.GoogleMaps
{
    public struct Distance
    {
        private const double MetersPerMile = 1609.344;

        private Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromMiles(double miles)
        {
            return new Distance(miles * MetersPerMile);
        }
    }
}
