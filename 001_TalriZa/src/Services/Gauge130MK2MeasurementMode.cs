using Android.Bluetooth;
using Galtadex.Mobile.Droid;
using Java.Util;
using TalriZa.Model;
using ReactiveSockets;
using System.Reactive;
using Java.Interop;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace TalriZa.Services
{
    /// <summary>
    /// Measurement modes of the gauge; the series modes differ only by interval in seconds.
    /// </summary>
    public enum Gauge130MK2MeasurementMode
    {
        DirectReading,
        SingleSpot,
        SeriesOneSecond,
        SeriesTwoSecond,
        SeriesThreeSecond

    };
}
