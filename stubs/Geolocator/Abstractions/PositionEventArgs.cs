// Stand-in for Plugin.Geolocator (not served by any registry): the argument of PositionChanged.
using System;

namespace Plugin.Geolocator.Abstractions
{
    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; }
    }
}
