using System;
namespace TalriZa.Helpers
{
    public static class LocationHelper
    {
        /// <summary>
        /// -33.5 gives "-33° 30' 0.0000\"". The seconds use current-culture formatting.
        /// </summary>
        public static string FormatToDegreeMinuteSeconds(double deg)
        {
            // Keep the sign separately so values between -1 and 0 are not shown as positive
            string sign = deg < 0 ? "-" : "";

            // Get the integer portion of degrees
            int intDeg = (int)Math.Abs(deg);

            // Get the decimal portion of the degrees
            double decDeg = (Math.Abs(deg) - intDeg) * 60;

            // Get the integer portion of the minutes
            int intMin = (int)decDeg;

            // Get the decimal portion of the minutes
            double decMin = (decDeg - intMin) * 60;

            return $"{sign}{intDeg}° {intMin}' {decMin:0.0000}\"";
        }

        /// <summary>
        /// Calculates the distance between two GPS coordinates using the spherical law of cosines.
        /// </summary>
        /// <param name="lat1">Latitude of point 1.</param>
        /// <param name="lon1">Longitude of point 1.</param>
        /// <param name="lat2">Latitude of point 2.</param>
        /// <param name="lon2">Longitude of point 2.</param>
        /// <param name="unit">Unit of measure: 'K' for kilometers, 'N' for nautical miles, otherwise statute miles</param>
        /// <returns>Distance between the two points in the specified unit of measure.</returns>
        public static double CalculateDistance(double lat1, double lon1, double lat2, double lon2, char unit)
        {
            double theta = lon1 - lon2;
            double dist = Math.Sin(Deg2Rad(lat1)) * Math.Sin(Deg2Rad(lat2)) + Math.Cos(Deg2Rad(lat1)) * Math.Cos(Deg2Rad(lat2)) * Math.Cos(Deg2Rad(theta));
            // Rounding can push the cosine just past ±1, which would make Acos return NaN, e.g.
            // for identical points.
            dist = Math.Max(-1.0, Math.Min(1.0, dist));
            dist = Math.Acos(dist);
            dist = Rad2Deg(dist);
            // Degrees of arc × 60 gives nautical miles, and × 1.1515 gives statute miles. One
            // degree is about 69.09 mi, which becomes 111.19 km after × 1.609344.
            dist = dist * 60 * 1.1515;
            if (unit == 'K')
            {
                dist = dist * 1.609344;
            }
            else if (unit == 'N')
            {
                dist = dist * 0.8684;
            }
            return dist;
        }

        private static double Deg2Rad(double deg)
        {
            return (deg * Math.PI / 180.0);
        }

        private static double Rad2Deg(double rad)
        {
            return (rad / Math.PI * 180.0);
        }
        
    }
}
