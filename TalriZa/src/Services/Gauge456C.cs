/*
 * Wraps a Bluetooth-connected thickness gauge behind IGauge, running a background loop that turns
 * device readings into live-reading messages for the UI and switching the device into batch mode
 * to list stored batches and copy them into the project. The constructor starts the loop at once.
 * StartBatching stops the loop before switching modes, and EndBatching switches back and restarts
 * it, so GetBatches and DownloadBatchesTo belong between those two calls. While _build is Unknown,
 * the loop asks the device for its build and then raises change notifications, because
 * SupportsBatching depends on that value. Downloaded batches are written into
 * DryFilmThicknessBatch objects through the model service, and chains of linked slots are grouped
 * under one master entry.
 */
namespace TalriZa.Services
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;

    using Galtadex.Mobile;

    using TalriZa.Extensions;
    using TalriZa.Helpers;
    using TalriZa.Model;
    using TalriZa.PageModels;

    using Xamarin.Forms;

    public class Gauge456C : IGauge
    {
        /// <summary>
        /// Milliseconds EndLiveReading waits for the loop task after cancelling it. The task and
        /// token references are dropped afterwards whether or not the task finished in time.
        /// </summary>
        private const int CancelLiveReadingTimeout = 3000;

        /// <summary>
        /// Written only by the live-reading loop. While it is Unknown, SupportsBatching returns
        /// false because Unknown is not one of the listed builds.
        /// </summary>
        private GaugeSTM456Builds _build;

        private IBluetoothDeviceInfo _device;

        private IGaugeType _gaugeType;

        private GaugeSTM456Interface _interface;

        /// <summary>
        /// Set together with _ts in StartLiveReading and cleared together with it in
        /// EndLiveReading, so both being non-null means the loop is running.
        /// </summary>
        private Task _liveReadingTask;

        private IModelService _modelService;

        /// <summary>
        /// Scan summary values arrive from the device as three separate readings. The loop holds
        /// them here until all three are present, sends them as one reading, then resets all three
        /// to null.
        /// </summary>
        private double? _scanMean = null;
        private double? _scanMax = null;
        private double? _scanMin = null;
        private CancellationTokenSource _ts;

        /// <summary>
        /// Live reading starts inside the constructor, so the background loop may use _interface as
        /// soon as the object exists.
        /// </summary>
        public Gauge456C(IModelService modelService, IBluetoothSession session, IBluetoothDeviceInfo device, IGaugeType gaugeType)
        {
            this._interface = new GaugeSTM456Interface(session);
            this._device = device;
            this._gaugeType = gaugeType;
            this._modelService = modelService;
            this.StartLiveReading();
        }

        /// <summary>
        /// Passes false, and Dispose(bool) does nothing on that path, so the finalizer releases
        /// nothing itself.
        /// </summary>
        ~Gauge456C()
        {
            this.Dispose(false);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IBluetoothDeviceInfo BluetoothDevice
        {
            get
            {
                return this._device;
            }
        }

        public IGaugeType GaugeType
        {
            get
            {
                return this._gaugeType;
            }
        }

        public string SerialNumber
        {
            get
            {
                // Strips a known model prefix plus one separator character from the description,
                // e.g. "E-456/4 12345" gives "12345". Descriptions with none of these prefixes
                // give an empty string.
                if (this._device.Description.StartsWith("E-456/4", StringComparison.InvariantCulture))
                {
                    return this._device.Description.Substring(8);
                }
                // "E-311" and "E-415" are five characters long, so Substring(6) also skips one
                // separator after them.
                if (this._device.Description.StartsWith("E-311", StringComparison.InvariantCulture) || this._device.Description.StartsWith("E-415", StringComparison.InvariantCulture))
                {
                    return this._device.Description.Substring(6);
                }
                // "Galtadex-456/4" is 14 characters, so Substring(16) skips two characters after
                // it.
                if (this._device.Description.StartsWith("Galtadex-456/4", StringComparison.InvariantCulture))
                {
                    return this._device.Description.Substring(16);
                }
                return "";
            }
        }

        public bool SupportsBatching
        {
            get
            {
                // True only for these six builds, so an Unknown build or any other build reports
                // no batching.
                return this._build == GaugeSTM456Builds.Basic224 || this._build == GaugeSTM456Builds.Standard224
                       || this._build == GaugeSTM456Builds.Standard456 || this._build == GaugeSTM456Builds.Top224
                       || this._build == GaugeSTM456Builds.Top456 || this._build == GaugeSTM456Builds.TopIPC456;
            }
        }

        public bool SupportsLiveReading
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Standard dispose pattern: stops the live loop and disposes the interface, then
        /// suppresses the finalizer because nothing is left for it to do.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Expects the device to already be in batch mode through StartBatching. Each request is
        /// read over the interface into a new, uniquely named model batch, which is then saved with
        /// SyncBatch. The foreach casts every item to GaugeSTM456Batch, so any other IGaugeBatch
        /// type makes it throw InvalidCastException.
        /// </summary>
        public void DownloadBatchesTo(IReadOnlyList<IGaugeBatch> batchRequest, Model.Project project, string projectRelativePath)
        {
            byte[] transparentBmpFile;

            // SingleOrDefault gives null when no loaded assembly has this name and throws when
            // more than one does. The embedded image is read once and reused for every fixed-batch
            // placeholder below.
            Assembly sharedAssembly = AppDomain.CurrentDomain.GetAssemblies()
                .SingleOrDefault(x => x.GetName().Name == "TalriZa.Portable");
            using (MemoryStream ms = new MemoryStream())
            {
                using (Stream stream = sharedAssembly.GetManifestResourceStream("TalriZa.Portable.transparent.png"))
                {
                    stream.CopyTo(ms);
                    transparentBmpFile = ms.ToArray();
                }
            }

            foreach (GaugeSTM456Batch batch in batchRequest)
            {
                var request = batch;

                // The model service chooses a batch name that is not yet taken in the target
                // folder, starting from the gauge's own name. The original gauge name is still
                // kept below as OriginalId.
                string safeName = Path.Combine(
                    projectRelativePath,
                    this._modelService.GetNextAvailableBatchName<DryFilmThicknessBatch>(project, projectRelativePath, request.Name));
                DryFilmThicknessBatch thknessBatch = this._modelService.GetBatch<DryFilmThicknessBatch>(project, safeName, BatchSync.Flags.All);

                thknessBatch.GaugeType = this.GaugeType.Description;
                thknessBatch.GaugePCBId = "";
                thknessBatch.GaugeId = this.SerialNumber;
                thknessBatch.GaugeUserId = "";
                thknessBatch.OriginalId = request.Name;
                thknessBatch.HasDateTime = true;
                thknessBatch.HasRelativeTime = true;

                // These two counters are passed by reference to every packet read for this batch,
                // across all of its sub-batches. After reading, they are only tested for zero to
                // decide which calibration side to disable.
                int blastL = 0, blastR = 0;

                if (!request.HasSubBatches)
                {
                    this._interface.ReadBatchHeader(request.Slot, thknessBatch);
                    this._interface.RequestBatchReadings(request.Slot);
                    GaugeSTM456PacketBuilder packet = new GaugeSTM456PacketBuilder();
                    // The loop body is empty because each ReadReadingPacket call does the work.
                    // Reading stops when it returns false.
                    while (this._interface.ReadReadingPacket(
                               packet,
                               thknessBatch,
                               ref blastL,
                               ref blastR,
                               0,
                               1,
                               2))
                    {
                    }

                    // For a single batch, a fixed collect is added only when the gauge marks it
                    // fixed. A master built by GetBatches carries FixedReadings equal to its
                    // largest sub-batch, so for masters a positive count alone is enough.
                    if (request.IsFixed && request.FixedReadings > 0)
                    {
                        thknessBatch.AddFixedBatchCollect(transparentBmpFile, request.FixedReadings);
                    }
                }
                else
                {
                    if (request.FixedReadings > 0)
                    {
                        thknessBatch.AddFixedBatchCollect(transparentBmpFile, request.FixedReadings);
                    }

                    List<GaugeSTM456Batch> subBatches = request.GetSubBatches();
                    for (int i = 0; i < subBatches.Count; ++i)
                    {
                        // The batch header comes only from the first slot in the chain. Later
                        // slots contribute readings only.
                        if (i == 0)
                        {
                            this._interface.ReadBatchHeader(subBatches[i].Slot, thknessBatch);
                        }

                        this._interface.RequestBatchReadings(subBatches[i].Slot);

                        // Rows added by this slot are counted from the row count before reading.
                        // For example, 10 rows before and 25 after records a sub-batch starting at
                        // row 10 with 15 rows. A slot that adds no rows records no sub-batch.
                        int startAt = thknessBatch.RowCount;
                        GaugeSTM456PacketBuilder packet = new GaugeSTM456PacketBuilder();
                        while (this._interface.ReadReadingPacket(
                                   packet,
                                   thknessBatch,
                                   ref blastL,
                                   ref blastR,
                                   0,
                                   1,
                                   2))
                        {
                        }

                        if (thknessBatch.RowCount - startAt > 0)
                        {
                            thknessBatch.AddSubBatch(subBatches[i].Name, startAt, thknessBatch.RowCount - startAt);
                        }
                    }
                }

                // A side that collected nothing while the other side did gets its calibration
                // disabled. The info is copied out, changed and assigned back so the change
                // reaches the batch. When both counters are zero, neither side is changed.
                if (blastL == 0 && blastR != 0)
                {
                    DryFilmThicknessBatch.CalibrationInfo calibration = thknessBatch.CalibrationInfoSide0;
                    calibration.Enabled = false;
                    thknessBatch.CalibrationInfoSide0 = calibration;
                }

                if (blastR == 0 && blastL != 0)
                {
                    DryFilmThicknessBatch.CalibrationInfo calibration = thknessBatch.CalibrationInfoSide1;
                    calibration.Enabled = false;
                    thknessBatch.CalibrationInfoSide1 = calibration;
                }

                // An empty batch shows the default columns. Otherwise only the columns holding
                // data are shown.
                if (thknessBatch.IncludedCount == 0)
                {
                    thknessBatch.VisibleColumns = thknessBatch.DefaultVisibleColumns;
                }
                else
                {
                    thknessBatch.ShowColumnsThatHaveData();
                }

                this._modelService.SyncBatch(thknessBatch, BatchSync.Flags.All);
            }
        }

        /// <summary>
        /// Returns the device to reading mode before restarting the loop, so the loop does not
        /// start reading while the device is still in batch mode.
        /// </summary>
        public void EndBatching()
        {
            this._interface.SwitchToReadingMode();
            this.StartLiveReading();
        }

        /// <summary>
        /// Reads batch items until ReadBatchItem returns false, then groups slots that link back
        /// through AutoBatchPreviousSlot. A batch with an empty previous slot is a chain head. If
        /// another batch points back to it, a master with Slot -1 wraps the whole chain. Otherwise
        /// the head is returned alone. Batches whose previous slot is set appear only inside a
        /// master.
        /// </summary>
        public List<IGaugeBatch> GetBatches()
        {
            List<GaugeSTM456Batch> batches = new List<GaugeSTM456Batch>();

            this._interface.RequestBatchList();
            while (true)
            {
                GaugeSTM456Batch batch = new GaugeSTM456Batch();
                if (!this._interface.ReadBatchItem(batch))
                {
                    break;
                }

                batch.Icon = IndexedType.DryFilmThicknessBatchFile.GetInfo().Icon;
                batch.IndexedType = IndexedType.DryFilmThicknessBatchFile;
                batches.Add(batch);
            }

            List<GaugeSTM456Batch> validBatches = new List<GaugeSTM456Batch>();

            for (int i = 0; i < batches.Count; i++)
            {
                if (batches[i].AutoBatchPreviousSlot == GaugeSTM456Batch.EmptySlot)
                {
                    // Find returns the first match, so if several batches point at the same slot,
                    // only the first one joins the chain.
                    GaugeSTM456Batch? subBatch = batches.Find(x => x.AutoBatchPreviousSlot == batches[i].Slot);
                    if (subBatch != null)
                    {
                        // The master name drops the last two characters of the head's name, e.g.
                        // "Run-1" becomes "Run". Slot -1 marks it as having no slot of its own;
                        // DownloadBatchesTo reads the slots of its sub-batches instead.
                        GaugeSTM456Batch master = new GaugeSTM456Batch
                                                      {
                                                          Icon = batches[i].Icon,
                                                          IndexedType = batches[i].IndexedType,
                                                          Slot = -1,
                                                          Name = batches[i].Name.SafeSubstring(0, batches[i].Name.Length - 2)
                                                      };
                        master.AddSubBatch(batches[i]);

                        GaugeSTM456Batch prevBatch = batches[i];
                        int max = batches[i].Readings;
                        // Follows the links forward one slot at a time and tracks the largest
                        // reading count. For example, sub-batches with 5, 8 and 3 readings give
                        // FixedReadings 8.
                        while ((subBatch = batches.Find(x => x.AutoBatchPreviousSlot == prevBatch.Slot)) != null)
                        {
                            max = Math.Max(max, subBatch.Readings);
                            master.AddSubBatch(subBatch);
                            prevBatch = subBatch;
                        }

                        master.FixedReadings = max;
                        validBatches.Add(master);

                        continue;
                    }
                }

                // A head with no follower is listed as it is. Batches reached only through a chain
                // are skipped at the top level.
                if (batches[i].AutoBatchPreviousSlot == GaugeSTM456Batch.EmptySlot)
                {
                    validBatches.Add(batches[i]);
                    continue;
                }
            }

            return validBatches.Cast<IGaugeBatch>().ToList();
        }

        /// <summary>
        /// Cancels and waits for the loop first, so it is not using the interface while the mode
        /// switch and batch transfers run.
        /// </summary>
        public void StartBatching()
        {
            this.EndLiveReading();
            this._interface.SwitchToBatchMode();
        }

        /// <summary>
        /// Uses the caller's member name when no name is given. Called from the loop through
        /// BeginInvokeOnMainThread, so handlers run on the main thread.
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (this.PropertyChanged is object)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Only the disposing path does any work. It stops the loop before disposing the interface
        /// that the loop uses, then nulls the interface so a second call skips it.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.EndLiveReading();
                if (this._interface != null)
                {
                    this._interface.Dispose();
                    this._interface = null;
                }
            }
        }

        /// <summary>
        /// Does nothing unless both the token source and the task are set. Cancellation is checked
        /// only at the top of each loop pass, so a pass already in progress can outlast the
        /// timeout. Any exception surfaced by Wait is discarded.
        /// </summary>
        private void EndLiveReading()
        {
            if (this._ts != null && this._liveReadingTask != null)
            {
                this._ts.Cancel();
                try
                {
                    this._liveReadingTask.Wait(CancelLiveReadingTimeout);
                }
                catch
                {
                }

                this._liveReadingTask = null;
                this._ts = null;
            }
        }

        /// <summary>
        /// Creates a fresh token source on each start, because EndLiveReading cancels and drops the
        /// previous one. hadException is a local captured by the loop. After a failed pass, the
        /// next pass first sends the device back to reading mode.
        /// </summary>
        private void StartLiveReading()
        {
            this._ts = new CancellationTokenSource();
            CancellationToken ct = this._ts.Token;

            bool hadException = false;

            this._liveReadingTask = Task.Factory.StartNew(
                () =>
                    {
                        while (!ct.IsCancellationRequested)
                        {
                            try
                            {
                                if (hadException)
                                {
                                    hadException = false;
                                    this._interface.SwitchToReadingMode();
                                }

                                // Detects the build by pausing one second, entering batch mode to
                                // get the connection details, then returning to reading mode. If
                                // any step throws, _build stays Unknown and detection is retried
                                // on a later pass.
                                if (this._build == GaugeSTM456Builds.Unknown)
                                {
                                    System.Threading.Thread.Sleep(1000);
                                    GaugeSTM456Interface.ConnectionDetails details = this._interface.SwitchToBatchMode();
                                    this._interface.SwitchToReadingMode();
                                    this._build = details.BuildType;

                                    Xamarin.Forms.Device.BeginInvokeOnMainThread(
                                        () =>
                                        {
                                            this.RaisePropertyChanged("SupportsBatching");
                                            this.RaisePropertyChanged("SupportsLiveReading");
                                        });
                                }

                                // When no reading is available, the loop sleeps 100 ms before
                                // polling again.
                                if (this._interface.ReadReading(
                                        out double reading,
                                        out string side,
                                        out BaseUnit unit,
                                        out var readingType))
                                {
                                    // LiveScan and Normal readings are each sent at once as a
                                    // single value. The only difference between them is the flag,
                                    // which is true for LiveScan.
                                    if (readingType == GaugeSTM456ScanModeLiveReadingType.LiveScan)
                                    {
                                        Xamarin.Forms.Device.BeginInvokeOnMainThread(
                                            () =>
                                                {
                                                    MessagingCenterHelper.Send<ILiveReadingMessageParams>(
                                                        this,
                                                        "LiveReadingMessage",
                                                        new GaugeSTM456LiveReading<DryFilmThicknessBatch>(
                                                            DateTime.Now,
                                                            new[] { reading },
                                                            side,
                                                            unit,
                                                            true,
                                                            null));
                                                });
                                    }
                                    else if (readingType == GaugeSTM456ScanModeLiveReadingType.Normal)
                                    {
                                        Xamarin.Forms.Device.BeginInvokeOnMainThread(
                                            () =>
                                                {
                                                    MessagingCenterHelper.Send<ILiveReadingMessageParams>(
                                                        this,
                                                        "LiveReadingMessage",
                                                        new GaugeSTM456LiveReading<DryFilmThicknessBatch>(
                                                            DateTime.Now,
                                                            new[] { reading },
                                                            side,
                                                            unit,
                                                            false,
                                                            null));
                                                });
                                    }
                                    else
                                    {
                                        // Any other reading type feeds the scan summary. A
                                        // repeated type overwrites its earlier value until all
                                        // three values are present.
                                        switch (readingType)
                                        {
                                            case GaugeSTM456ScanModeLiveReadingType.ScanMaximum:
                                                this._scanMax = reading;
                                                break;
                                            case GaugeSTM456ScanModeLiveReadingType.ScanMinimum:
                                                this._scanMin = reading;
                                                break;
                                            case GaugeSTM456ScanModeLiveReadingType.ScanMean:
                                                this._scanMean = reading;
                                                break;
                                        }

                                        if (this._scanMax.HasValue && this._scanMin.HasValue && this._scanMean.HasValue)
                                        {
                                            // Values go out in the order mean, min, max, with the
                                            // side and unit taken from the reading that completed
                                            // the set. The object is built before dispatch, so
                                            // clearing the fields right afterwards does not change
                                            // what is sent.
                                            var scanReading = new GaugeSTM456LiveReading<DryFilmThicknessBatch>(
                                                DateTime.Now,
                                                new[] { this._scanMean.Value, this._scanMin.Value, this._scanMax.Value },
                                                side,
                                                unit,
                                                false,
                                                null);

                                            Xamarin.Forms.Device.BeginInvokeOnMainThread(
                                                () =>
                                                    {
                                                        MessagingCenterHelper.Send<ILiveReadingMessageParams>(
                                                            this,
                                                            "LiveReadingMessage",
                                                            scanReading);
                                                    });
                                            this._scanMax = null;
                                            this._scanMean = null;
                                            this._scanMin = null;
                                        }
                                    }
                                }
                                else
                                {
                                    System.Threading.Thread.Sleep(100);
                                }
                            }
                            catch (Exception e)
                            {
                                // The exception is logged and the loop continues at once. The flag
                                // makes the next pass resend reading mode before reading again.
                                LogHelper.Log(e.ToString());
                                hadException = true;
                            }
                        }
                    },
                ct,
                TaskCreationOptions.LongRunning,
                TaskScheduler.Default);
        }
    }
}
