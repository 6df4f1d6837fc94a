/*
 * Measurement modes for the 130MK2 gauge, from direct reading to timed series.
 */
using TalriZa.Model;

namespace TalriZa.Services
{
    public enum Gauge130MK2MeasurementMode
    {
        DirectReading,
        SingleSpot,
        SeriesOneSecond,
        SeriesTwoSecond,
        SeriesThreeSecond

    };
}
