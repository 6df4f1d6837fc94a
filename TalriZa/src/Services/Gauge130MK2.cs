/*
 * Manages a Bluetooth gauge in two modes: a background loop that polls calibration status and live
 * readings and publishes them through MessagingCenterHelper, and a batching mode that reads stored
 * batches into model batches. The constructor subscribes to status-request and setup messages and
 * starts the loop at once. Setup requests reach the loop through a locked field, and status
 * requests through a flag. StartBatching stops the loop and opens the link for batch work;
 * EndBatching closes the link and restarts the loop. GetBatches groups chained auto batches under
 * one parent, and DownloadBatchesTo reads each of that parent's slots into a single model batch
 * with sub-batch row ranges.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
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
    public class Gauge130MK2 : IGauge, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Milliseconds EndLiveReading waits for the live loop to stop, unless it is told to wait for
        /// the end. After that it carries on whether or not the loop has finished.
        /// </summary>
        const int CancelLiveReadingTimeout = 3000;
        /// <summary>
        /// Stays Unknown until the live loop reads the build from the gauge, so SupportsBatching
        /// reports false until then.
        /// </summary>
        private Gauge130MK2Builds _build = Gauge130MK2Builds.Unknown;
        private IBluetoothDeviceInfo _device;
        /// <summary>
        /// Pending setup handed from the message handler to the live loop; it is only read or
        /// written under lock(this), and only the latest setup is kept.
        /// </summary>
        private Gauge130MK2Setup _gaugeSetup = null;
        private IGaugeType _gaugeType;
        private Gauge130MK2Interface _interface;
        /// <summary>
        /// Set by StartLiveReading and cleared with _ts by EndLiveReading; both must be non-null
        /// for EndLiveReading to act.
        /// </summary>
        private Task _liveReadingTask = null;
        private IModelService _modelService;
        /// <summary>
        /// Set by a status request and cleared by the loop once it has sent a status, forcing one
        /// send even when nothing has changed.
        /// </summary>
        private bool _sendGaugeStatus = false;
        CancellationTokenSource _ts;

        public Gauge130MK2(IModelService modelService, IBluetoothSession session, IBluetoothDeviceInfo device, IGaugeType gaugeType)
        {
            _interface = new Gauge130MK2Interface(session);
            _device = device;
            _gaugeType = gaugeType;
            _modelService = modelService;

            MessagingCenterHelper.Subscribe(this, "RequestGaugeStatusMessage", HandleSelectedReading);
            MessagingCenterHelper.Subscribe<Gauge130MK2Setup>(this, "SetupGaugeMessage", HandleGaugeSetup);

            // The loop opens the link itself, so the gauge is polled as soon as the object exists.
            StartLiveReading();
        }

        ~Gauge130MK2()
        {
            // The finalizer path skips stopping the loop and disposing the interface, and only
            // unsubscribes.
            Dispose(false);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void HandleGaugeSetup(object obj, Gauge130MK2Setup gaugeSetup)
        {
            SetGaugeSetup(gaugeSetup);
        }

        public IBluetoothDeviceInfo BluetoothDevice { get { return _device; } }

        public IGaugeType GaugeType { get { return _gaugeType; } }

        /// <summary>
        /// Skips six characters after a case-insensitive "E-130" match, so "E-130 12345" yields
        /// "12345"; any other description gives an empty string.
        /// </summary>
        public string SerialNumber { get { return _device.Description.StartsWith("E-130", StringComparison.OrdinalIgnoreCase) ? _device.Description.Substring(6) : ""; } }

        /// <summary>
        /// Depends on _build, which the live loop fills in and then announces via PropertyChanged
        /// on the main thread.
        /// </summary>
        public bool SupportsBatching { get { return _build == Gauge130MK2Builds.Profiler || _build == Gauge130MK2Builds.Top; } }

        public bool SupportsLiveReading { get { return true; } }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void DownloadBatchesTo(IReadOnlyList<IGaugeBatch> batchRequest, TalriZa.Model.Project project, string projectRelativePath)
        {
            byte[] transparentImage;

            // Picks the one loaded assembly named "TalriZa.Portable" to load the embedded
            // transparent image, which is attached to every fixed batch collect below.
            Assembly thisAssembly = AppDomain.CurrentDomain.GetAssemblies().SingleOrDefault(x => x.GetName().Name == "TalriZa.Portable");

            using (MemoryStream ms = new MemoryStream())
            {

                using (Stream input = thisAssembly.GetManifestResourceStream("TalriZa.Portable.transparent.png"))
                {
                    input.CopyTo(ms);
                    transparentImage = ms.ToArray();
                }
            }

            // Reads the build afresh from the gauge instead of using the cached _build, and it
            // decides the gauge type text on each batch.
            Gauge130MK2Builds build = _interface.GetBuild();
            foreach (Gauge130MK2Batch batch in batchRequest)
            {
                Batch modelBatch;
                // Only cleanliness and conductivity batches are supported; any other type throws
                // and stops the download of the remaining batches.
                switch (batch.BatchType)
                {
                    case Gauge130MK2BatchBatchTypes.Cleanliness:
                        // GetNextAvailableBatchName starts from the gauge's batch name so an
                        // existing batch in the project is not reused.
                        modelBatch = _modelService.GetBatch<SurfaceCleanlinessBatch>(project, Path.Combine(projectRelativePath, _modelService.GetNextAvailableBatchName<SurfaceCleanlinessBatch>(project, projectRelativePath, batch.Name)), BatchSync.Flags.All);
                        break;
                    case Gauge130MK2BatchBatchTypes.Conductivity:
                        modelBatch = _modelService.GetBatch<ConductivityBatch>(project, Path.Combine(projectRelativePath, _modelService.GetNextAvailableBatchName<ConductivityBatch>(project, projectRelativePath, batch.Name)), BatchSync.Flags.All);
                        break;
                    default:
                        throw new Exception("Invalid Batch Type");
                }

                modelBatch.GaugeType = GaugeType.Description;
                modelBatch.GaugePCBId = "";
                modelBatch.GaugeId = SerialNumber;
                modelBatch.GaugeUserId = "";

                modelBatch.OriginalId = batch.Name;

                modelBatch.HasDateTime = true;
                modelBatch.HasRelativeTime = true;
                // This switch always sets GaugeType, so the recorded text follows the build, with
                // a plain name for unknown builds.
                switch (build)
                {
                    case Gauge130MK2Builds.Standard:
                        modelBatch.GaugeType = "Galtadex 130S";
                        break;
                    case Gauge130MK2Builds.Top:
                        modelBatch.GaugeType = "Galtadex 130T";
                        break;
                    case Gauge130MK2Builds.Profiler:
                        modelBatch.GaugeType = "Galtadex 130SSP";
                        break;
                    default:
                        modelBatch.GaugeType = "Galtadex 130";
                        break;
                }

                if (!batch.HasSubBatches)
                {
                    // One ReadingProgress is shared by the data-entry loop and the entry loop for
                    // the same slot; each Process call returns true while more entries remain, and
                    // Thread.Sleep(0) yields between calls.
                    var readingProgress = new Gauge130MK2Interface.ReadingProgress();
                    while (_interface.ProcessDataEntry((ushort)batch.Slot, readingProgress))
                    { Thread.Sleep(0); }

                    switch (batch.BatchType)
                    {
                        case Gauge130MK2BatchBatchTypes.Cleanliness:
                            _interface.ProcessSurfaceCleanlinessBatchHeader(batch, modelBatch as SurfaceCleanlinessBatch);
                            while (_interface.ProcessSurfaceCleanlinessEntry((ushort)batch.Slot, readingProgress, modelBatch as SurfaceCleanlinessBatch))
                            { Thread.Sleep(0); }
                            break;
                        case Gauge130MK2BatchBatchTypes.Conductivity:
                            _interface.ProcessConductivityBatchHeader(batch, modelBatch as ConductivityBatch);
                            while (_interface.ProcessConductivityEntry((ushort)batch.Slot, readingProgress, modelBatch as ConductivityBatch))
                            { Thread.Sleep(0); }
                            break;
                        default:
                            throw new Exception("Invalid Batch Type");
                    }

                    // Single batches get the fixed collect after their readings, and only when the
                    // batch is marked fixed.
                    if (batch.IsFixed && batch.FixedReadings > 0)
                        modelBatch.AddFixedBatchCollect(transparentImage, batch.FixedReadings);

                }
                else
                {
                    // For a chain, the fixed collect is added before any sub-batch readings
                    // whenever FixedReadings is positive, without checking IsFixed.
                    if (batch.FixedReadings > 0)
                        modelBatch.AddFixedBatchCollect(transparentImage, batch.FixedReadings);

                    List<Gauge130MK2Batch> subBatches = batch.GetSubBatches();
                    for (int i = 0; i < subBatches.Count; i++)
                    {
                        // Rows added by this slot are counted from here; for example 10 rows
                        // before and 14 after gives AddSubBatch(name, 10, 4).
                        int previousRowCount = modelBatch.RowCount;

                        var readingProgress = new Gauge130MK2Interface.ReadingProgress();
                        while (_interface.ProcessDataEntry((ushort)subBatches[i].Slot, readingProgress))
                        { Thread.Sleep(0); }

                        switch (batch.BatchType)
                        {
                            case Gauge130MK2BatchBatchTypes.Cleanliness:
                                // The header comes from the parent batch and is applied again for
                                // each sub-batch slot.
                                _interface.ProcessSurfaceCleanlinessBatchHeader(batch, modelBatch as SurfaceCleanlinessBatch);
                                while (_interface.ProcessSurfaceCleanlinessEntry((ushort)subBatches[i].Slot, readingProgress, modelBatch as SurfaceCleanlinessBatch))
                                { Thread.Sleep(0); }
                                break;
                            case Gauge130MK2BatchBatchTypes.Conductivity:
                                _interface.ProcessConductivityBatchHeader(batch, modelBatch as ConductivityBatch);
                                while (_interface.ProcessConductivityEntry((ushort)subBatches[i].Slot, readingProgress, modelBatch as ConductivityBatch))
                                { Thread.Sleep(0); }
                                break;
                            default:
                                throw new Exception("Invalid Batch Type");
                        }

                        // Slots that added no rows get no sub-batch entry.
                        if (modelBatch.RowCount - previousRowCount > 0)
                            modelBatch.AddSubBatch(subBatches[i].Name, previousRowCount, modelBatch.RowCount - previousRowCount);
                    }
                }

                // With no included rows the default columns are shown; otherwise only columns
                // holding data are shown.
                if (modelBatch.IncludedCount == 0)
                    modelBatch.VisibleColumns = modelBatch.DefaultVisibleColumns;
                else
                    modelBatch.ShowColumnsThatHaveData();

                // Writes the filled batch back through the model service with all sync flags.
                _modelService.SyncBatch(modelBatch, BatchSync.Flags.All);

            }
        }

        public void EndBatching()
        {
            // Batching is turned off before the link closes, and the live loop then reopens its
            // own link.
            _interface.DisableBatching();
            _interface.CloseLink();
            StartLiveReading();
        }

        public List<IGaugeBatch> GetBatches()
        {
            List<Gauge130MK2Batch> returnList = new List<Gauge130MK2Batch>();

            // Created and Touched are counted in seconds from this local-time origin, so a value
            // of 60 gives one minute past it.
            DateTime date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local);

            List<Gauge130MK2Batch> batches = (from x in _interface.GetBatchList()
                                              select new Gauge130MK2Batch
                                              {
                                                  // Each element of the raw name is turned into its
                                                  // bytes with BitConverter, the bytes are decoded as
                                                  // UTF-16, and trailing and leading null padding is
                                                  // trimmed.
                                                  Name = Encoding.Unicode.GetString(x.Name.SelectMany(y => BitConverter.GetBytes(y)).ToArray()).Trim('\0'),
                                                  Icon = (x.BatchDataType & (int)MablethorpeBatchDescriptorBatchDataTypes.Categories) == (int)MablethorpeBatchDescriptorBatchDataTypes.SurfaceCleanliness ? IndexedType.SurfaceCleanlinessBatchFile.GetInfo().Icon : IndexedType.ConductivtyBatchFile.GetInfo().Icon,
                                                  IndexedType = (x.BatchDataType & (int)MablethorpeBatchDescriptorBatchDataTypes.Categories) == (int)MablethorpeBatchDescriptorBatchDataTypes.SurfaceCleanliness ? IndexedType.SurfaceCleanlinessBatchFile : IndexedType.ConductivtyBatchFile,
                                                  BatchType = (x.BatchDataType & (int)MablethorpeBatchDescriptorBatchDataTypes.Categories) == (int)MablethorpeBatchDescriptorBatchDataTypes.SurfaceCleanliness ? Gauge130MK2BatchBatchTypes.Cleanliness : Gauge130MK2BatchBatchTypes.Conductivity,
                                                  FixedReadings = x.FixedBatchSize,
                                                  IsFixed = (x.BatchType & (int)MablethorpeBatchDescriptorBatchTypes.Fixed) != 0,
                                                  Slot = x.Batch,
                                                  AutoBatchPreviousSlot = x.FixedBatchPrev,
                                                  CreatedDate = date.AddSeconds(x.Created),
                                                  UpdatedDate = date.AddSeconds(x.Touched),
                                              }).ToList();


            for (int i = 0; i < batches.Count; i++)
            {
                // A chain head has no previous slot and at least one batch naming its slot as
                // previous; the head and every follower become sub-batches of one parent with Slot
                // -1.
                if (batches[i].AutoBatchPreviousSlot == Gauge130MK2Batch.EmptySlot && batches.Find(x => x.AutoBatchPreviousSlot == batches[i].Slot) != null)
                {
                    Gauge130MK2Batch subBatchSet = new Gauge130MK2Batch
                    {
                        FixedReadings = batches[i].FixedReadings,
                        Icon = batches[i].Icon,
                        IndexedType = batches[i].IndexedType,
                        BatchType = batches[i].BatchType,
                        Slot = -1,
                        Name = batches[i].Name.SafeSubstring(0, batches[i].Name.Length - 2)
                    };
                    subBatchSet.AddSubBatch(batches[i]);
                    var prevBatch = batches[i];
                    Gauge130MK2Batch nextBatch;
                    // Follows the chain by finding, at each step, the batch whose previous slot is
                    // the current batch's slot, until none is found.
                    while ((nextBatch = batches.Find(x => x.AutoBatchPreviousSlot == prevBatch.Slot)) != null)
                    {
                        subBatchSet.AddSubBatch(nextBatch);
                        prevBatch = nextBatch;
                    }
                    returnList.Add(subBatchSet);
                }
                else if (batches[i].AutoBatchPreviousSlot == Gauge130MK2Batch.EmptySlot)
                    returnList.Add(batches[i]);
            }

            

            return returnList.Cast<IGaugeBatch>().ToList();
        }

        public Gauge130MK2Setup GetGaugeSetupAndClear()
        {
            // Takes the pending setup and clears it in one locked step, so each setup is applied
            // by the loop only once.
            lock (this)
            {
                Gauge130MK2Setup val = _gaugeSetup;
                _gaugeSetup = null;
                return val;
            }
        }

        public void SetGaugeSetup(Gauge130MK2Setup gaugeSetup)
        {
            lock (this)
            {
                _gaugeSetup = gaugeSetup;
            }
        }

        public void StartBatching()
        {
            // Waits with no timeout, so the loop's finally block has closed its link before this
            // method opens a new one.
            EndLiveReading(Timeout.Infinite);
            _interface.Link();
            _interface.EnableBatching();
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copying the handler to a local keeps the null check and the call on the same
            // delegate even if subscribers change in between. CallerMemberName fills the name when
            // no argument is passed.
            PropertyChangedEventHandler eh = this.PropertyChanged;
            if (eh != null)
            {
                eh(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Stops the loop before disposing the interface it uses.
                EndLiveReading();
                if (_interface != null)
                {
                    _interface.Dispose();
                    _interface = null;
                }
            }

            // Unsubscribing happens on both the Dispose and finalizer paths.
            MessagingCenterHelper.Unsubscribe(this, "RequestGaugeStatusMessage");
            MessagingCenterHelper.Unsubscribe<Gauge130MK2Setup>(this, "SetupGaugeMessage");
        }

        void EndLiveReading(int timeout = CancelLiveReadingTimeout)
        {
            // Does nothing when the loop was never started or has already been ended.
            if (_ts != null && _liveReadingTask != null)
            {

                _ts.Cancel();

                // Wait returns after the timeout even if the loop is still running, and any
                // exception from the wait is ignored.
                try { _liveReadingTask.Wait(timeout); }
                catch { }
                // Clearing both fields lets StartLiveReading create a fresh token source and task
                // afterwards.
                _liveReadingTask = null;
                _ts = null;

            }
        }

        void HandleSelectedReading(object obj)
        {
            // Only sets the flag; the loop sends the status on its next pass, up to about half a
            // second later.
            _sendGaugeStatus = true;
        }

        void StartLiveReading()
        {
            _ts = new CancellationTokenSource();

            CancellationToken ct = _ts.Token;
            // LongRunning asks for a dedicated thread, since the loop blocks on Sleep and gauge
            // calls for its whole life.
            _liveReadingTask = Task.Factory.StartNew(() =>
            {
                try
                {
                    _interface.Link();

                    try
                    {
                        // Batching is switched off first so the gauge is in live mode before the
                        // build is read and polling begins.
                        _interface.DisableBatching();
                        _build = _interface.GetBuild();
                        // Property changes are raised on the main thread so bound UI receives them
                        // there.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            RaisePropertyChanged(nameof(SupportsBatching));
                            RaisePropertyChanged(nameof(SupportsLiveReading));
                        });

                        Gauge130MK2Interface.Calibration? lastCalibration = null;
                        // Cancellation is only checked here, so the loop stops after finishing its
                        // current pass, including the 500 ms sleep.
                        while (!ct.IsCancellationRequested)
                        {
                            Gauge130MK2Interface.Calibration calib = _interface.GetCurrentCalibration();
                            // A status goes out on the first pass, on request, or when Bresle
                            // mode, profile correction or measurement mode differ from the last
                            // one sent.
                            if (_sendGaugeStatus || lastCalibration == null || lastCalibration.Value.BresleMode != calib.BresleMode || lastCalibration.Value.ProfileCorrection != calib.ProfileCorrection || lastCalibration.Value.MeasurementMode != calib.MeasurementMode)
                            {
                                lastCalibration = calib;
                                _sendGaugeStatus = false;
                                // The raw calibration values are cast directly to the cleanliness
                                // mode and profile correction enums.
                                Gauge130MK2GaugeStatus status = new Gauge130MK2GaugeStatus(this, calib.MeasurementMode, (SurfaceCleanlinessBatchMode)calib.BresleMode, (SurfaceCleanlinessBatchProfileCorrection)calib.ProfileCorrection);
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    MessagingCenterHelper.Send(this, "GaugeStatusMessage", status);
                                });
                            }

                            Gauge130MK2Setup gaugeSetup = GetGaugeSetupAndClear();
                            if (gaugeSetup != null)
                            {
                                // Cleanliness mode and profile correction are only passed through
                                // for the Profiler build; other builds get Normal and None.
                                _interface.SetImmediateMode(gaugeSetup.MeasurementMode, _build == Gauge130MK2Builds.Profiler ? gaugeSetup.CleanlinessMode : SurfaceCleanlinessBatchMode.Normal, _build == Gauge130MK2Builds.Profiler ? gaugeSetup.ProfileCorrection : SurfaceCleanlinessBatchProfileCorrection.None);
                            }

                            // The Profiler build returns an array of thicknesses per reading,
                            // other builds a single value, which is wrapped in a one-element
                            // array.
                            if (_build == Gauge130MK2Builds.Profiler)
                            {
                                float[] sureFireCoatThicknesses;
                                if (_interface.GetProfileLiveReading(out sureFireCoatThicknesses))
                                {
                                    // create scan data message
                                    Gauge130MK2LiveReading scanReading = new Gauge130MK2LiveReading(DateTime.Now, sureFireCoatThicknesses);
                                    // Messages are sent on the main thread; the reading object is
                                    // created on the loop thread first.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        MessagingCenterHelper.Send(this, "LiveReadingMessage", (ILiveReadingMessageParams)scanReading);
                                    });
                                }
                            }
                            else
                            {
                                float sureFireCoatThicknesses;
                                if (_interface.GetNormalLiveReading(out sureFireCoatThicknesses))
                                {
                                    // create scan data message
                                    Gauge130MK2LiveReading scanReading = new Gauge130MK2LiveReading(DateTime.Now, new double[] { sureFireCoatThicknesses });
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        MessagingCenterHelper.Send(this, "LiveReadingMessage", (ILiveReadingMessageParams)scanReading);
                                    });
                                }
                            }

                            // Sets the poll interval of about two passes per second, plus the time
                            // the gauge calls take.
                            Thread.Sleep(500);

                        }
                    }
                    finally
                    {
                        // The link closes whether the loop ends by cancellation or by an
                        // exception.
                        _interface.CloseLink();
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including a failed Link, is logged and ends the loop; nothing
                    // restarts it until StartLiveReading is called again.
                    LogHelper.Log(ex.ToString());
                }
            }, ct, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }
    }
}
