/*
 * Holds the observable list of gauges.
 */
using TalriZa.MVVM;

namespace TalriZa.Services
{
    public interface IGaugeService
    {
        ObservableCollectionFast<IGauge> Gauges { get; }
    }
}
