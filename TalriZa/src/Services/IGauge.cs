/*
 * What a gauge driver offers: its device, type and serial, batching and live-reading support, and
 * batch calls that GaugeMTG expects in the order StartBatching, GetBatches, DownloadBatchesTo,
 * EndBatching.
 */
using TalriZa.Model;
using System;
using System.Collections.Generic;

namespace TalriZa.Services
{
    public interface IGauge : IDisposable, System.ComponentModel.INotifyPropertyChanged
    {
        IBluetoothDeviceInfo BluetoothDevice { get; }
        IGaugeType GaugeType { get; }
        string SerialNumber { get; }
        bool SupportsBatching { get; }
        bool SupportsLiveReading { get; }

        List<IGaugeBatch> GetBatches();
        void StartBatching();
        void DownloadBatchesTo(IReadOnlyList<IGaugeBatch> batchRequest, Project project, string projectRelativePath);
        void EndBatching();
    }

    /// <summary>
    /// What a listed batch shows the user: an icon, a name and its indexed type.
    /// </summary>
    public interface IGaugeBatch
    {
        string Icon { get; }
        string Name { get; }
        IndexedType IndexedType { get; }
    }
}
