// Stand-in for Xamarin.Forms.GoogleMaps (not served by any registry): a marker on the map, as
// MapBehavior builds it.
using System;

namespace Xamarin.Forms.GoogleMaps
{
    public class Pin
    {
        public event EventHandler Clicked;

        public PinType Type { get; set; }

        public Position Position { get; set; }

        public string Label { get; set; }

        public string Address { get; set; }

        public BitmapDescriptor Icon { get; set; }

        public object Tag { get; set; }

        /// <summary>
        /// Stands in for a tap on the pin: raises Clicked.
        /// </summary>
        public void SendClicked()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
