// Stand-in for Plugin.Geolocator (not served by any registry): the device's geolocator, whose
// position is given by the host program, or by the setting TALRIZA_POSITION="lat,lon" (an
// environment variable, read when the geolocator is first used).
using System;
using System.Globalization;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        private static readonly HostGeolocator _current = new HostGeolocator(ReadSetting());

        public static IGeolocator Current
        {
            get { return _current; }
        }

        /// <summary>
        /// The position the host program gives the current geolocator; null when there is none.
        /// Setting it while the geolocator listens raises PositionChanged.
        /// </summary>
        public static Position Position
        {
            get { return _current.Position; }
            set { _current.Position = value; }
        }

        private static Position ReadSetting()
        {
            var setting = Environment.GetEnvironmentVariable("TALRIZA_POSITION");
            if (string.IsNullOrEmpty(setting))
            {
                return null;
            }

            var parts = setting.Split(',');
            return new Position
            {
                Latitude = double.Parse(parts[0], CultureInfo.InvariantCulture),
                Longitude = double.Parse(parts[1], CultureInfo.InvariantCulture)
            };
        }
    }
}
