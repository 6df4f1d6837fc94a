using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.Extensions;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.PageModels;
using Xamarin.Forms;

namespace TalriZa.Services
{
    /// <summary>
    /// Wraps one E-500 gauge. Live reading and batch download share one link and never run
    /// together: StartBatching stops the live task, and EndBatching restarts it.
    /// </summary>
    public class Gauge500 : IGauge
    {
        private const int CancelLiveReadingTimeout = 3000;

        private IBluetoothDeviceInfo _device;
        private IGaugeType _gaugeType;
        private Gauge500Interface _interface;
        private Task _liveReadingTask;
        private IModelService _modelService;
        private Gauge500Builds _build = Gauge500Builds.Unknown;
        private CancellationTokenSource _ts;

        public Gauge500(IModelService modelService, IBluetoothSession session, IBluetoothDeviceInfo device,
            IGaugeType gaugeType)
        {
            _interface = new Gauge500Interface(session);
            _device = device;
            _gaugeType = gaugeType;
            _modelService = modelService;
            // The live task starts straight away. It also reads the build, so SupportsBatching
            // stays false until that task has queried the gauge.
            StartLiveReading();
        }

        ~Gauge500()
        {
            Dispose(false);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public IBluetoothDeviceInfo BluetoothDevice => _device;
        public IGaugeType GaugeType => _gaugeType;

        /// <summary>
        /// Unique serial number for this gauge.
        /// </summary>
        public string SerialNumber
        {
            get
            {
                // Substring(6) skips the five-character prefix plus one separator, so "E-500
                // 12345" gives "12345".
                if (_device.Description.StartsWith("E-500", StringComparison.InvariantCulture))
                    return _device.Description.Substring(6);
                return "";
            }
        }

        /// <summary>
        /// _build is only set on the live-reading task, which then raises PropertyChanged for this
        /// property on the main thread.
        /// </summary>
        public bool SupportsBatching => _build == Gauge500Builds.Top; //not supported on other builds

        public bool SupportsLiveReading => true;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void DownloadBatchesTo(IReadOnlyList<IGaugeBatch> batchRequest, Model.Project project,
            string projectRelativePath)
        {
            // Resource string used for fixed readings
            var self =
                AppDomain.CurrentDomain.GetAssemblies().SingleOrDefault(x => x.GetName().Name == "TalriZa.Portable");
            // Loaded once per download and shared by every fixed-batch collect below.
            byte[] dummyCoatingBitmap;
            using (MemoryStream resultms = new MemoryStream())
            using (Stream stream = self.GetManifestResourceStream("TalriZa.Portable.transparent.png"))
            {
                stream.CopyTo(resultms);
                dummyCoatingBitmap = resultms.ToArray();
            }

            // Each request must be a Gauge500Batch from GetBatches. Any other IGaugeBatch fails
            // the cast.
            foreach (Gauge500Batch batch in batchRequest)
            {
                // Asks for the next free name so an existing batch with the same gauge name is not
                // overwritten.
                var name = Path.Combine(projectRelativePath,
                    _modelService.GetNextAvailableBatchName<DryFilmThicknessBatch>(project, projectRelativePath,
                        batch.Name));
                var dftBatch =
                    _modelService.GetBatch<DryFilmThicknessBatch>(project, name, BatchSync.Flags.All);

                // Populate the gauge information
                dftBatch.GaugeType = GaugeType.Description;
                dftBatch.GaugePCBId = "";
                dftBatch.GaugeId = SerialNumber;
                dftBatch.GaugeUserId = "";
                dftBatch.OriginalId = batch.Name;
                dftBatch.HasDateTime = true;
                dftBatch.HasRelativeTime = true;
                dftBatch.CreatedDate = batch.CreatedDate;
                dftBatch.UpdatedDate = batch.UpdatedDate;

                // Batch may or may not be auto-split into primer, intermediate, etc... depending
                // on how the gauge was configured
                if (!batch.HasSubBatches)
                {
                    // No auto-split, just append readings from main batch
                    var progress = new Gauge500Interface.ReadingProgress();
                    // A fresh ReadingProgress makes the first call open the slot. Calls continue
                    // until the gauge returns no more entries.
                    while (_interface.ProcessEntry((ushort) batch.Slot, progress, dftBatch))
                        Thread.Sleep(0);

                    // In a plain batch the fixed readings go after the gauge readings. In an
                    // auto-split batch they go before the sub-batches.
                    if (batch.IsFixed && batch.FixedReadings > 0)
                        dftBatch.AddFixedBatchCollect(dummyCoatingBitmap, batch.FixedReadings);
                }
                else
                {
                    // Add in a fixed batch at the start if the batch was configured as fixed
                    if (batch.FixedReadings > 0)
                        dftBatch.AddFixedBatchCollect(dummyCoatingBitmap, batch.FixedReadings);

                    var subBatches = batch.GetSubBatches();
                    for (var i = 0; i < subBatches.Count; i++)
                    {
                        // Rows already present, including the fixed readings, are counted first.
                        // So with 5 fixed rows, a first sub-batch of 10 readings gets start 5 and
                        // length 10.
                        var start = dftBatch.RowCount;
                        // Add in length to account for fixed readings before subbatch
                        var progress = new Gauge500Interface.ReadingProgress();
                        while (_interface.ProcessEntry((ushort) subBatches[i].Slot, progress, dftBatch))
                            Thread.Sleep(0);
                        // Sub-batches that produced no rows are not recorded.
                        if (dftBatch.RowCount - start > 0)
                            dftBatch.AddSubBatch(subBatches[i].Name, start, dftBatch.RowCount - start);
                    }
                }

                // Make sure there is at least some data visible
                if (dftBatch.IncludedCount == 0)
                    dftBatch.VisibleColumns = dftBatch.DefaultVisibleColumns; // Make sure default columns visible
                else
                    dftBatch.ShowColumnsThatHaveData(); // Remove unused columns for cleaner reports

                // Write the new batch to disk
                _modelService.SyncBatch(dftBatch, BatchSync.Flags.All);
            }
        }

        /// <summary>
        /// The link is closed here because StartLiveReading links again on its own task.
        /// </summary>
        public void EndBatching()
        {
            _interface.DisableBatching();
            _interface.CloseLink();
            StartLiveReading();
        }

        public List<IGaugeBatch> GetBatches()
        {
            var batches = new List<Gauge500Batch>();

            // Gauge times are seconds since 1970, taken as local time.
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local);

            var gauge500batches = _interface.GetBatchList().Select(x => new Gauge500Batch
            {
                Name = Encoding.Unicode.GetString(x.Name.SelectMany(y => BitConverter.GetBytes(y)).ToArray()).Trim('\0'),
                Icon = IndexedType.DryFilmThicknessBatchFile.GetInfo().Icon,
                IndexedType = IndexedType.DryFilmThicknessBatchFile,
                FixedReadings = x.FixedBatchSize,
                IsFixed = (x.BatchType & 1) != 0,
                Slot = x.Batch,
                AutoBatchPreviousSlot = x.FixedBatchPrev,
                CreatedDate = epoch.AddSeconds(x.Created),
                UpdatedDate = epoch.AddSeconds(x.Touched)
            }).ToList();

            // Auto-split batches are in the batch list as multiple entries. Each entry
            // references the previous entry so we can bundle them back into one batch (if
            // we find any)
            for (var i = 0; i < gauge500batches.Count; i++)
                // Found the start of an auto-split batch
                if (gauge500batches[i].AutoBatchPreviousSlot == ushort.MaxValue &&
                    gauge500batches.Find(x => x.AutoBatchPreviousSlot == gauge500batches[i].Slot) != null)
                {
                    var outerBatch = new Gauge500Batch
                    {
                        FixedReadings = gauge500batches[i].FixedReadings,
                        Icon = gauge500batches[i].Icon,
                        IndexedType = gauge500batches[i].IndexedType,
                        Slot = -1,
                        CreatedDate = gauge500batches[i].CreatedDate,
                        UpdatedDate = gauge500batches[i].UpdatedDate,
                        Name = gauge500batches[i].Name.SafeSubstring(0,
                            gauge500batches[i].Name.Length - 2) // remove the end of the batches name, eg. AAA03_8 removes _8
                    };

                    // Walk the linked list until we don't recognise the next one as being a link
                    // in the chain
                    outerBatch.AddSubBatch(gauge500batches[i]);

                    var prevBatch = gauge500batches[i];

                    Gauge500Batch nextBatch;
                    // Find returns only the first entry naming prevBatch as predecessor, so each
                    // chain is followed as a single line.
                    while (
                        (nextBatch =
                            gauge500batches.Find(x => x.AutoBatchPreviousSlot == prevBatch.Slot)) != null)
                    {
                        outerBatch.AddSubBatch(nextBatch);
                        prevBatch = nextBatch;
                    }

                    batches.Add(outerBatch);
                }
                // Plain single batch
                else if (gauge500batches[i].AutoBatchPreviousSlot == ushort.MaxValue)
                {
                    batches.Add(gauge500batches[i]);
                }

            return batches.Cast<IGaugeBatch>().ToList();
        }

        public void StartBatching()
        {
            // Live readings and batch connections are exclusive on the Gauge500 (unlike other fine
            // coating gauges), it's one or the other for now. The live task closes the link when
            // it ends, so it must have ended before the link is opened for batching.
            EndLiveReading(Timeout.Infinite);
            
            // Begin the batch process
            _interface.Link();
            _interface.EnableBatching();
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                EndLiveReading();

                if (_interface != null)
                {
                    _interface.Dispose();
                    _interface = null;
                }
            }
        }

        /// <summary>
        /// The wait is bounded by timeout (CancelLiveReadingTimeout unless told otherwise). Any
        /// exception from the task is swallowed here, since it was already logged.
        /// </summary>
        private void EndLiveReading(int timeout = CancelLiveReadingTimeout)
        {
            // Both fields are cleared afterwards, so a second call (for example Dispose after
            // StartBatching) does nothing.
            if (_ts != null && _liveReadingTask != null)
            {
                _ts.Cancel();
                try
                {
                    _liveReadingTask.Wait(timeout);
                }
                catch
                {
                }

                _liveReadingTask = null;
                _ts = null;
            }
        }

        private void StartLiveReading()
        {
            _ts = new CancellationTokenSource();
            var ct = _ts.Token;

            _liveReadingTask = Task.Factory.StartNew(() =>
            {
                try
                {
                    _interface.Link();
                    try
                    {
                        // Leaves the gauge out of batching mode before live polling starts.
                        _interface.DisableBatching();

                        _build = _interface.GetBuild();
                        // Bound UI listens for these, so they are raised on the main thread after
                        // _build is set.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            RaisePropertyChanged("SupportsBatching");
                            RaisePropertyChanged("SupportsLiveReading");
                        });

                        while (!ct.IsCancellationRequested)
                        {
                            List<double[]> readings;
                            if (_interface.GetLiveReading(out readings))
                                foreach (var r in readings)
                                {
                                    // Timestamped on arrival, not with a gauge time.
                                    var scanReading = new Gauge500LiveReading(DateTime.Now, r, false);
                                    Device.BeginInvokeOnMainThread(() => { MessagingCenterHelper.Send<ILiveReadingMessageParams>(this, "LiveReadingMessage", scanReading); });
                                }
                            else
                                Thread.Sleep(100);
                        }
                    }
                    finally
                    {
                        // Runs on cancel and on error, so the link is never left open by this
                        // task.
                        _interface.CloseLink();
                    }
                }
                catch (Exception e)
                {
                    // Errors are only logged. The task then ends, and live readings stop until
                    // StartLiveReading runs again.
                    LogHelper.Log(e.ToString());
                }
            }, ct, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }
    }
}
