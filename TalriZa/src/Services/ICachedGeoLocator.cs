/*
 * A location source with Start and Stop, the latest Position, and an event raised when it changes.
 */
using Plugin.Geolocator.Abstractions;
using System;
using System.Threading.Tasks;

namespace TalriZa.Services
{
    public interface ICachedGeoLocator
    {
        event EventHandler<EventArgs> PositionChanged;

        Position Position { get; }

        Task Start();
        Task Stop();
    }

}
