// Stand-in for Plugin.Geolocator (not served by any registry): the geolocator's interface, with the
// members CachedGeoLocator calls.
using System;
using System.Threading.Tasks;

namespace Plugin.Geolocator.Abstractions
{
    public interface IGeolocator
    {
        event EventHandler<PositionEventArgs> PositionChanged;

        bool IsGeolocationAvailable { get; }

        bool IsGeolocationEnabled { get; }

        bool IsListening { get; }

        Task<bool> StartListeningAsync(int minimumTime, double minimumDistance);

        Task<bool> StopListeningAsync();
    }
}
