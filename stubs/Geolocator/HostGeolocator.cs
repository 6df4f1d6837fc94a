// Stand-in for Plugin.Geolocator (not served by any registry): the geolocator behind
// CrossGeolocator.Current. Location is always available and enabled; listening reports the
// position the host program sets, the one it holds when listening starts as the first fix.
using System;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator
{
    internal class HostGeolocator : IGeolocator
    {
        private Position _position;

        public HostGeolocator(Position position)
        {
            _position = position;
        }

        public event EventHandler<PositionEventArgs> PositionChanged;

        public bool IsGeolocationAvailable
        {
            get { return true; }
        }

        public bool IsGeolocationEnabled
        {
            get { return true; }
        }

        public bool IsListening { get; private set; }

        public Position Position
        {
            get { return _position; }
            set
            {
                _position = value;
                if (IsListening && value != null)
                {
                    PositionChanged?.Invoke(this, new PositionEventArgs(value));
                }
            }
        }

        /// <param name="minimumTime">Milliseconds between updates; unused, as updates come when the host sets a position.</param>
        /// <param name="minimumDistance">Movement between updates; likewise unused.</param>
        public Task<bool> StartListeningAsync(int minimumTime, double minimumDistance)
        {
            IsListening = true;
            if (_position != null)
            {
                PositionChanged?.Invoke(this, new PositionEventArgs(_position));
            }

            return Task.FromResult(true);
        }

        public Task<bool> StopListeningAsync()
        {
            IsListening = false;
            return Task.FromResult(true);
        }
    }
}
