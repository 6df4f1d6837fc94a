/*
 * Talks to a thickness gauge over a Bluetooth session it is given, and runs a background task that
 * links, reads the build, then polls live readings and posts each one to the main thread as a
 * message until cancelled. Batch work needs the link to itself. StartBatching waits for that task
 * to end, then links and enables batching. GetBatches lists the gauge's batch descriptors, stores
 * grid sizes per slot and folds chained slots into one bundled batch. DownloadBatchesTo then reads
 * each chosen slot into a new project batch and saves it, and EndBatching closes the link and
 * restarts live reading; _gridSizes carries grid shapes from GetBatches to DownloadBatchesTo, so
 * GetBatches must run first for them to apply.
 */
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
    /// Driver of the ultrasonic material thickness gauges (MTG, PTG, 304, 307). Live reading and
    /// batch download share one link and never run together: StartBatching stops the live task
    /// and EndBatching restarts it, as for the 500.
    /// </summary>
    public class GaugeMTG : IGauge, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Milliseconds EndLiveReading waits by default for the live task after cancelling it;
        /// StartBatching overrides this and waits without limit.
        /// </summary>
        private const int CancelLiveReadingTimeout = 3000;

        /// <summary>
        /// Prefixes SerialNumber accepts; each is five characters, which its fixed Substring(6)
        /// depends on.
        /// </summary>
        private static readonly string[] DescriptionPrefixes = { "E-MTG", "E-PTG", "E-304", "E-307" };

        /// <summary>
        /// Stays Unknown until the live task reads the build from the gauge; SupportsBatching
        /// checks only this field.
        /// </summary>
        private GaugeMTGBuilds _build = GaugeMTGBuilds.Unknown;
        private IBluetoothDeviceInfo _device;
        private IGaugeType _gaugeType;
        /// <summary>
        /// Grid rows and columns per gauge slot, refilled by each GetBatches call and read by
        /// DownloadBatchesTo.
        /// </summary>
        private Dictionary<int, Tuple<int, int>> _gridSizes = new Dictionary<int, Tuple<int, int>>();
        private GaugeMTGInterface _interface;
        /// <summary>
        /// The running live task and, with _ts, its cancellation source; EndLiveReading clears
        /// both, and a null pair means no live task.
        /// </summary>
        private Task _liveReadingTask;
        private IModelService _modelService;
        private CancellationTokenSource _ts;

        public GaugeMTG(IModelService modelService, IBluetoothSession session, IBluetoothDeviceInfo device, IGaugeType gaugeType)
        {
            _interface = new GaugeMTGInterface(session);
            _device = device;
            _gaugeType = gaugeType;
            _modelService = modelService;

            // The live task links and reads the build, so SupportsBatching stays false until then.
            StartLiveReading();
        }

        /// <summary>
        /// Calls Dispose(false), which releases nothing, so the live task and interface are stopped
        /// only by an explicit Dispose.
        /// </summary>
        ~GaugeMTG()
        {
            Dispose(false);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IBluetoothDeviceInfo BluetoothDevice
        {
            get { return _device; }
        }

        public IGaugeType GaugeType
        {
            get { return _gaugeType; }
        }

        /// <summary>
        /// The text after the five-character prefix and one separator, so "E-MTG 12345" gives
        /// "12345".
        /// </summary>
        public string SerialNumber
        {
            get
            {
                var description = _device.Description ?? "";

                // Length must exceed 6 so at least one character follows, so "E-MTG 1" gives "1"
                // while "E-MTG " gives "".
                if (description.Length > 6 && DescriptionPrefixes.Any(x => description.StartsWith(x, StringComparison.InvariantCulture)))
                {
                    return description.Substring(6);
                }

                // A null description or an unlisted prefix gives an empty serial.
                return "";
            }
        }

        /// <summary>
        /// Only the data-logging builds keep batches.
        /// </summary>
        public bool SupportsBatching
        {
            get
            {
                return _build == GaugeMTGBuilds.MTG8 || _build == GaugeMTGBuilds.MTG6
                    || _build == GaugeMTGBuilds.PTG8 || _build == GaugeMTGBuilds.PTG6
                    || _build == GaugeMTGBuilds.E304 || _build == GaugeMTGBuilds.E307;
            }
        }

        /// <summary>
        /// True for every build, including Unknown, unlike SupportsBatching.
        /// </summary>
        public bool SupportsLiveReading
        {
            get { return true; }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Expects requests from GetBatches and a link opened by StartBatching. Each request
        /// becomes a new batch under projectRelativePath, named from the gauge batch name with the
        /// model service choosing a free name, then filled slot by slot and saved.
        /// </summary>
        public void DownloadBatchesTo(IReadOnlyList<IGaugeBatch> batchRequest, Project project, string projectRelativePath)
        {
            // Reads the portable assembly's transparent PNG into a byte array once, for every
            // fixed collect added below.
            var assembly = AppDomain.CurrentDomain.GetAssemblies().SingleOrDefault(x => x.GetName().Name == "TalriZa.Portable");
            byte[] transparentImage;

            using (var ms = new MemoryStream())
            using (var stream = assembly.GetManifestResourceStream("TalriZa.Portable.transparent.png"))
            {
                stream.CopyTo(ms);
                transparentImage = ms.ToArray();
            }

            // Each element is cast to GaugeMTGBatch, so the list must hold batches made by
            // GetBatches.
            foreach (GaugeMTGBatch request in batchRequest)
            {
                UltrasonicBatch batch;

                // Velocity requests become MaterialVelocityBatch files; all others become
                // MaterialThicknessBatch.
                if (request.BatchType == GaugeMTGBatchBatchTypes.Velocity)
                {
                    var name = Path.Combine(projectRelativePath, _modelService.GetNextAvailableBatchName<MaterialVelocityBatch>(project, projectRelativePath, request.Name));
                    batch = _modelService.GetBatch<MaterialVelocityBatch>(project, name, BatchSync.Flags.All);
                }
                else
                {
                    var name = Path.Combine(projectRelativePath, _modelService.GetNextAvailableBatchName<MaterialThicknessBatch>(project, projectRelativePath, request.Name));
                    batch = _modelService.GetBatch<MaterialThicknessBatch>(project, name, BatchSync.Flags.All);
                }

                // Records the gauge type description and the serial parsed from the device name;
                // PCB and user ids stay blank.
                batch.GaugeType = GaugeType.Description;
                batch.GaugePCBId = "";
                batch.GaugeId = SerialNumber;
                batch.GaugeUserId = "";
                batch.OriginalId = request.Name;
                batch.HasDateTime = true;
                batch.HasRelativeTime = true;

                // A default date leaves the new batch's own date in place.
                if (request.CreatedDate != default(DateTime))
                {
                    batch.CreatedDate = request.CreatedDate;
                }

                if (request.UpdatedDate != default(DateTime))
                {
                    batch.UpdatedDate = request.UpdatedDate;
                }

                // A chain (slot -1) takes the grid of its first slot.
                var gridSlot = request.HasSubBatches ? request.GetSubBatches()[0].Slot : request.Slot;

                // The grid shape is applied only when the slot has one stored and both rows and
                // columns are positive.
                if (request.IsGrid && _gridSizes.TryGetValue(gridSlot, out var gridSize) && gridSize.Item1 > 0 && gridSize.Item2 > 0)
                {
                    batch.BatchGridRows = gridSize.Item1;
                    batch.BatchGridColumns = gridSize.Item2;
                }

                // A single request reads one slot; a bundled chain reads each linked slot in turn
                // into the same batch.
                if (!request.HasSubBatches)
                {
                    var progress = new GaugeMTGInterface.ReadingProgress();

                    // ProcessEntry is called until it returns false, filling the batch from the
                    // slot with progress carried between calls; Sleep(0) yields the thread each
                    // time.
                    while (_interface.ProcessEntry((ushort)request.Slot, progress, batch))
                    {
                        Thread.Sleep(0);
                    }

                    // Only fixed-size slots with a positive count get a collect, sized to the
                    // expected number of readings.
                    if (request.IsFixed && request.FixedReadings > 0)
                    {
                        batch.AddFixedBatchCollect(transparentImage, request.FixedReadings);
                    }
                }
                else
                {
                    // For a chain, the collect is added once before the links, using the head's
                    // fixed count, with no IsFixed check.
                    if (request.FixedReadings > 0)
                    {
                        batch.AddFixedBatchCollect(transparentImage, request.FixedReadings);
                    }

                    var subBatches = request.GetSubBatches();

                    for (var i = 0; i < subBatches.Count; i++)
                    {
                        // Each sub-batch covers the rows its slot added; a slot that adds none is
                        // not recorded.
                        var start = batch.RowCount;
                        // A fresh progress object for each slot, as in the single-slot path.
                        var progress = new GaugeMTGInterface.ReadingProgress();

                        while (_interface.ProcessEntry((ushort)subBatches[i].Slot, progress, batch))
                        {
                            Thread.Sleep(0);
                        }

                        if (batch.RowCount - start > 0)
                        {
                            batch.AddSubBatch(subBatches[i].Name, start, batch.RowCount - start);
                        }
                    }
                }

                // With no included rows the batch keeps its default columns; otherwise only the
                // columns that hold data are shown.
                if (batch.IncludedCount == 0)
                {
                    batch.VisibleColumns = batch.DefaultVisibleColumns;
                }
                else
                {
                    batch.ShowColumnsThatHaveData();
                }

                // Each batch is saved as soon as it is filled, so earlier batches stay saved if a
                // later one throws.
                _modelService.SyncBatch(batch, BatchSync.Flags.All);
            }
        }

        /// <summary>
        /// Undoes StartBatching in reverse order: batching off, link closed, then live reading
        /// started again.
        /// </summary>
        public void EndBatching()
        {
            _interface.DisableBatching();
            _interface.CloseLink();

            // The live task links again on its own.
            StartLiveReading();
        }

        /// <summary>
        /// Needs the link from StartBatching. Turns each descriptor into a GaugeMTGBatch, clears
        /// and refills the grid sizes, then groups auto-batch chains.
        /// </summary>
        public List<IGaugeBatch> GetBatches()
        {
            var result = new List<GaugeMTGBatch>();
            // Descriptor times count seconds from the Unix epoch, taken as local time rather than
            // UTC.
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local);
            var descriptors = _interface.GetBatchList();

            // Cleared first so slots from an earlier listing leave no stale grid shapes.
            _gridSizes.Clear();

            var batches = descriptors.Select(x =>
            {
                // Masks the data type with the category bits; only an exact MaterialVelocity match
                // counts as velocity, and anything else is thickness.
                var isVelocity = (x.BatchDataType & (int)MablethorpeBatchDescriptorBatchDataTypes.Categories) == (int)MablethorpeBatchDescriptorBatchDataTypes.MaterialVelocity;
                // Grid and fixed are separate bits of BatchType, so a batch can be both.
                var isGrid = (x.BatchType & (int)MablethorpeBatchDescriptorBatchTypes.Grid) != 0;

                if (isGrid)
                {
                    // The high byte of the parameter is rows and the low byte is columns, so
                    // 0x0A05 gives 10 rows and 5 columns.
                    _gridSizes[x.Batch] = Tuple.Create(x.BatchTypeParam >> 8, x.BatchTypeParam & 0xFF);
                }

                // The name rebuilds a string from the descriptor's UTF-16 code units and trims NUL
                // padding from both ends, so units 'A', '1', 0, 0 give "A1".
                return new GaugeMTGBatch
                {
                    Name = Encoding.Unicode.GetString(x.Name.SelectMany(y => BitConverter.GetBytes(y)).ToArray()).Trim('\0'),
                    BatchType = isVelocity ? GaugeMTGBatchBatchTypes.Velocity : GaugeMTGBatchBatchTypes.Thickness,
                    IndexedType = isVelocity ? IndexedType.MaterialVelocityBatchFile : IndexedType.MaterialThicknessBatchFile,
                    Icon = isVelocity ? IndexedType.MaterialVelocityBatchFile.GetInfo().Icon : IndexedType.MaterialThicknessBatchFile.GetInfo().Icon,
                    FixedReadings = x.FixedBatchSize,
                    IsFixed = (x.BatchType & (int)MablethorpeBatchDescriptorBatchTypes.Fixed) != 0,
                    IsGrid = isGrid,
                    Slot = x.Batch,
                    AutoBatchPreviousSlot = x.FixedBatchPrev,
                    CreatedDate = epoch.AddSeconds(x.Created),
                    UpdatedDate = epoch.AddSeconds(x.Touched)
                };
            }).ToList();

            // A batch whose previous slot is 0xFFFF starts a chain; if another batch names it as
            // previous, the chain is bundled into one batch with slot -1. Batches with any other
            // previous slot appear only as links of a chain.
            for (var i = 0; i < batches.Count; i++)
            {
                // Links are skipped here and reached only by walking from their head, so a batch
                // whose previous slot names no listed head is not returned.
                if (batches[i].AutoBatchPreviousSlot != GaugeMTGBatch.EmptySlot)
                {
                    continue;
                }

                var head = batches[i];

                // A head that nothing points back to is returned unchanged, with its own slot.
                if (batches.Find(x => x.AutoBatchPreviousSlot == head.Slot) == null)
                {
                    result.Add(head);
                    continue;
                }

                // The bundle copies type, fixed count, icon, grid flag and dates from the head,
                // and its name drops the head's last two characters, so "Wall-1" becomes "Wall".
                var chain = new GaugeMTGBatch
                {
                    BatchType = head.BatchType,
                    FixedReadings = head.FixedReadings,
                    Icon = head.Icon,
                    IndexedType = head.IndexedType,
                    IsGrid = head.IsGrid,
                    Slot = -1,
                    Name = head.Name.SafeSubstring(0, head.Name.Length - 2),
                    CreatedDate = head.CreatedDate,
                    UpdatedDate = head.UpdatedDate
                };

                chain.AddSubBatch(head);

                var previous = head;
                GaugeMTGBatch next;

                // Follows previous-slot links from the head, adding each next batch in order; when
                // several batches name the same slot, Find takes the first.
                while ((next = batches.Find(x => x.AutoBatchPreviousSlot == previous.Slot)) != null)
                {
                    chain.AddSubBatch(next);
                    previous = next;
                }

                result.Add(chain);
            }

            return result.Cast<IGaugeBatch>().ToList();
        }

        public void StartBatching()
        {
            // The live task closes the link when it ends, so it must have ended before the link
            // is opened for batching.
            EndLiveReading(Timeout.Infinite);
            _interface.Link();
            _interface.EnableBatching();
        }

        /// <summary>
        /// The live task raises this through BeginInvokeOnMainThread, so handlers run on the main
        /// thread.
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Only disposing=true does work; a second call finds _ts and _interface already null and
        /// does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Stops live reading first, waiting up to the default timeout, before the
                // interface that reading uses is disposed.
                EndLiveReading();

                if (_interface != null)
                {
                    _interface.Dispose();
                    _interface = null;
                }
            }
        }

        private void EndLiveReading(int timeout = CancelLiveReadingTimeout)
        {
            if (_ts != null && _liveReadingTask != null)
            {
                // Cancel only sets the token; the loop sees it at its next check, and its finally
                // block then closes the link.
                _ts.Cancel();

                try
                {
                    // Wait returns after the timeout without stopping the task, and any exception
                    // the wait throws is ignored.
                    _liveReadingTask.Wait(timeout);
                }
                catch
                {
                }

                // The fields are cleared even after a timeout, so the next StartLiveReading
                // creates a new task and source.
                _liveReadingTask = null;
                _ts = null;
            }
        }

        private void StartLiveReading()
        {
            // A new token source for each task, so a restart does not inherit a cancelled token.
            _ts = new CancellationTokenSource();
            var ct = _ts.Token;

            // LongRunning hints at a dedicated thread, since the loop holds the link for the whole
            // life of the task.
            _liveReadingTask = Task.Factory.StartNew(() =>
            {
                try
                {
                    // If Link throws, the inner finally is never entered and the exception goes
                    // straight to the log.
                    _interface.Link();

                    try
                    {
                        // Turns batching off, then stores the build that SupportsBatching reads.
                        _interface.DisableBatching();
                        _build = _interface.GetBuild();

                        // Both properties are raised because the build has just changed
                        // SupportsBatching.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            RaisePropertyChanged(nameof(SupportsBatching));
                            RaisePropertyChanged(nameof(SupportsLiveReading));
                        });

                        // The probe details go with every reading; the first reading of a batch
                        // records them.
                        var gaugeInfo = _interface.GetGaugeInfo();

                        // Polls until cancelled; an empty poll sleeps 100 ms so the loop does not
                        // spin.
                        while (!ct.IsCancellationRequested)
                        {
                            if (_interface.GetLiveReading(out var readings))
                            {
                                foreach (var record in readings)
                                {
                                    // Each record becomes a one-value reading, NaN where the
                                    // record has none, stamped with the device clock when it
                                    // arrives.
                                    var liveReading = new GaugeMTGLiveReading(record.MeasurementMode, DateTime.Now, new[] { record.ValueOrNaN }, record.IsPreview, gaugeInfo);

                                    // Each pass of the loop gets its own liveReading variable, so
                                    // every queued message sends its own reading.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        MessagingCenterHelper.Send<ILiveReadingMessageParams>(this, "LiveReadingMessage", liveReading);
                                    });
                                }
                            }
                            else
                            {
                                Thread.Sleep(100);
                            }
                        }
                    }
                    finally
                    {
                        // The link is closed however the loop ends, including on cancellation or
                        // an exception.
                        _interface.CloseLink();
                    }
                }
                catch (Exception e)
                {
                    // The exception is logged and caught here, so the task completes normally and
                    // EndLiveReading's Wait never sees it.
                    LogHelper.Log(e.ToString());
                }
            }, ct, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }
    }
}
