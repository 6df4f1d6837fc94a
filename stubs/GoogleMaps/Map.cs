// Stand-in for Xamarin.Forms.GoogleMaps (not served by any registry): the map view of
// BatchMapPage and BatchReadingMapPage. It keeps its pins, type and region and draws nothing.
using System.Collections.Generic;

namespace Xamarin.Forms.GoogleMaps
{
    public class Map : View
    {
        public static readonly BindableProperty MapTypeProperty =
            BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), default(MapType));

        public IList<Pin> Pins { get; } = new List<Pin>();

        public MapType MapType
        {
            get => (MapType)GetValue(MapTypeProperty);
            set => SetValue(MapTypeProperty, value);
        }

        /// <summary>
        /// The region of the last MoveToRegion; null before the first.
        /// </summary>
        public MapSpan VisibleRegion { get; private set; }

        /// <param name="animate">Whether the move is animated; nothing is drawn here.</param>
        public void MoveToRegion(MapSpan mapSpan, bool animate)
        {
            VisibleRegion = mapSpan;
        }
    }
}
