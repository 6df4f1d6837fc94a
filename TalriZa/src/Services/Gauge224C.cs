/*
 * Connects to a 224 gauge through a GaugeSTM456Interface, streams its live readings to the app as
 * messages and copies its stored batches into SurfaceProfileBatch objects of a project. The
 * constructor starts a background loop that polls for readings and posts them on the main thread;
 * on a pass where the build is still Unknown it first switches the gauge to batch mode and back to
 * learn it. StartBatching cancels that loop and puts the gauge in batch mode, so GetBatches and
 * DownloadBatchesTo talk to the gauge alone. EndBatching returns the gauge to reading mode and
 * restarts the loop. Dispose stops the loop and then releases the interface.
 */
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

namespace TalriZa.Services
{
    /// <summary>
    /// Drives a 224 surface profile gauge over the STM456 protocol. Live readings start on a
    /// background task as soon as the object is built and run until StartBatching or Dispose stops
    /// them, as for the 324C and 456C.
    /// </summary>
    public class Gauge224C : IGauge, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Milliseconds EndLiveReading waits for the loop to finish after cancelling it; if the
        /// loop has not finished by then, its references are dropped anyway.
        /// </summary>
        private const int CancelLiveReadingTimeout = 3000;

        /// <summary>
        /// Written by the live loop; while it equals Unknown, each pass of the loop repeats the
        /// batch-mode round trip to read it.
        /// </summary>
        private GaugeSTM456Builds _build;
        private IBluetoothDeviceInfo _device;
        private IGaugeType _gaugeType;
        private GaugeSTM456Interface _interface;
        private Task _liveReadingTask;
        private IModelService _modelService;
        /// <summary>
        /// Scan results arrive as three separate readings; each is held here until all three are
        /// set, then all are cleared after sending.
        /// </summary>
        private double? _scanMax;
        private double? _scanMean;
        private double? _scanMin;
        /// <summary>
        /// Cancellation source of the running live loop; EndLiveReading sets it back to null.
        /// </summary>
        private CancellationTokenSource _ts;

        public Gauge224C(IModelService modelService, IBluetoothSession session, IBluetoothDeviceInfo device, IGaugeType gaugeType)
        {
            // Owned by this object: Dispose(true) disposes it and sets it to null.
            _interface = new GaugeSTM456Interface(session);
            _device = device;
            _gaugeType = gaugeType;
            _modelService = modelService;

            // The live loop also finds the build, so SupportsBatching stays false until then.
            StartLiveReading();
        }

        /// <summary>
        /// Dispose(false) changes nothing, because the loop and the interface are only touched when
        /// disposing is true.
        /// </summary>
        ~Gauge224C()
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

        public string SerialNumber
        {
            get
            {
                // Each prefix is cut off with the separator after it: "E-224/2 12345" gives
                // "12345", "Galtadex-224/2  12345" the same.
                var description = _device.Description ?? "";

                // The length check keeps Substring from throwing. A description that is only a
                // prefix plus one separator, such as "E-224/2 ", has length 8, so it falls through
                // to "".
                if (description.StartsWith("E-224/2", StringComparison.OrdinalIgnoreCase) && description.Length > 8)
                {
                    return description.Substring(8);
                }

                // "Galtadex-224/2" has 14 characters, so cutting at 16 skips two separator
                // characters.
                if (description.StartsWith("Galtadex-224/2", StringComparison.OrdinalIgnoreCase) && description.Length > 16)
                {
                    return description.Substring(16);
                }

                return "";
            }
        }

        public bool SupportsBatching
        {
            get
            {
                // False until the live loop has read the build, and also false for any build that
                // is not one of these three.
                return _build == GaugeSTM456Builds.Basic224 || _build == GaugeSTM456Builds.Standard224 || _build == GaugeSTM456Builds.Top224;
            }
        }

        public bool SupportsLiveReading
        {
            get { return true; }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void DownloadBatchesTo(IReadOnlyList<IGaugeBatch> batchRequest, Project project, string projectRelativePath)
        {
            // Loads transparent.png from the TalriZa.Portable assembly once per call; its bytes
            // are passed to AddFixedBatchCollect for fixed batches. SingleOrDefault throws if more
            // than one loaded assembly has that name.
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().SingleOrDefault(x => x.GetName().Name == "TalriZa.Portable");
            byte[] transparentImage;

            using (var ms = new MemoryStream())
            using (var stream = assembly.GetManifestResourceStream("TalriZa.Portable.transparent.png"))
            {
                stream.CopyTo(ms);
                transparentImage = ms.ToArray();
            }

            foreach (GaugeSTM456Batch request in batchRequest)
            {
                // The gauge's batch name is made unique within the target folder before GetBatch
                // opens a batch under that path.
                var name = Path.Combine(projectRelativePath, _modelService.GetNextAvailableBatchName<SurfaceProfileBatch>(project, projectRelativePath, request.Name));
                var batch = _modelService.GetBatch<SurfaceProfileBatch>(project, name, BatchSync.Flags.All);

                batch.GaugeType = GaugeType.Description;
                batch.GaugePCBId = "";
                batch.GaugeId = SerialNumber;
                batch.GaugeUserId = "";
                batch.OriginalId = request.Name;
                batch.HasDateTime = true;
                batch.HasRelativeTime = true;

                // Side counts build up over every slot of the request; the columns come from the
                // (first) header.
                var side0Count = 0;
                var side1Count = 0;
                var valueColumn = -1;
                var minColumn = -1;
                var maxColumn = -1;

                // A plain batch: its header sets the columns, then its reading packets are read
                // into the batch.
                if (!request.HasSubBatches)
                {
                    _interface.ReadBatchHeader324(request.Slot, batch, out valueColumn, out minColumn, out maxColumn);
                    _interface.RequestBatchReadings(request.Slot);

                    var builder = new GaugeSTM456PacketBuilder();

                    // The body is empty because ReadReadingPacket adds the rows itself and returns
                    // false after the last packet.
                    while (_interface.ReadReadingPacket(builder, batch, ref side0Count, ref side1Count, valueColumn, minColumn, maxColumn))
                    {
                    }

                    if (request.IsFixed && request.FixedReadings > 0)
                    {
                        batch.AddFixedBatchCollect(transparentImage, request.FixedReadings);
                    }
                }
                else
                {
                    // For a chain, FixedReadings is the largest reading count among its batches,
                    // as set by GetBatches, and the fixed collect is added before any reading is
                    // read.
                    if (request.FixedReadings > 0)
                    {
                        batch.AddFixedBatchCollect(transparentImage, request.FixedReadings);
                    }

                    var subBatches = request.GetSubBatches();

                    for (var i = 0; i < subBatches.Count; i++)
                    {
                        // Only the first batch in the chain supplies the header, so the batch
                        // settings and column indexes come from the head of the chain.
                        if (i == 0)
                        {
                            _interface.ReadBatchHeader324(subBatches[i].Slot, batch, out valueColumn, out minColumn, out maxColumn);
                        }

                        _interface.RequestBatchReadings(subBatches[i].Slot);

                        // Row count before this slot's readings. For example, start 10 and a
                        // RowCount of 25 afterwards give AddSubBatch(name, 10, 15). A slot that
                        // adds no rows gets no sub-batch.
                        var start = batch.RowCount;
                        var builder = new GaugeSTM456PacketBuilder();

                        while (_interface.ReadReadingPacket(builder, batch, ref side0Count, ref side1Count, valueColumn, minColumn, maxColumn))
                        {
                        }

                        if (batch.RowCount - start > 0)
                        {
                            batch.AddSubBatch(subBatches[i].Name, start, batch.RowCount - start);
                        }
                    }
                }

                // A side that no reading used is not shown as calibrated.
                if (side0Count == 0 && side1Count != 0)
                {
                    // The calibration is read, changed and assigned back through the property, so
                    // the batch's setter receives the change.
                    var calibration = batch.CalibrationInfoSide0;
                    calibration.Enabled = false;
                    batch.CalibrationInfoSide0 = calibration;
                }

                if (side1Count == 0 && side0Count != 0)
                {
                    var calibration = batch.CalibrationInfoSide1;
                    calibration.Enabled = false;
                    batch.CalibrationInfoSide1 = calibration;
                }

                // An empty batch shows its default columns; otherwise only the columns that
                // received data are shown.
                if (batch.IncludedCount == 0)
                {
                    batch.VisibleColumns = batch.DefaultVisibleColumns;
                }
                else
                {
                    batch.ShowColumnsThatHaveData();
                }

                _modelService.SyncBatch(batch, BatchSync.Flags.All);
            }
        }

        public void EndBatching()
        {
            // The gauge is put back in reading mode before the loop restarts, so the loop's first
            // poll finds it in that mode.
            _interface.SwitchToReadingMode();
            StartLiveReading();
        }

        public List<IGaugeBatch> GetBatches()
        {
            var list = new List<GaugeSTM456Batch>();

            // The list is read item by item after this request until ReadBatchItem returns false.
            _interface.RequestBatchList();

            while (true)
            {
                var batch = new GaugeSTM456Batch();

                if (!_interface.ReadBatchItem(batch))
                {
                    break;
                }

                batch.Icon = IndexedType.SurfaceProfileBatchFile.GetInfo().Icon;
                batch.IndexedType = IndexedType.SurfaceProfileBatchFile;
                list.Add(batch);
            }

            var result = new List<GaugeSTM456Batch>();

            // A batch with no previous slot heads a chain; if others follow it, the chain becomes
            // one batch (slot -1) whose fixed size is the largest reading count in it.
            foreach (var head in list.Where(x => x.AutoBatchPreviousSlot == GaugeSTM456Batch.EmptySlot))
            {
                // A head that no other batch points back to is returned on its own.
                if (list.Find(x => x.AutoBatchPreviousSlot == head.Slot) == null)
                {
                    result.Add(head);
                    continue;
                }

                // The chain's name is the head's name without its last two characters, so "Deck01"
                // becomes "Deck".
                var chain = new GaugeSTM456Batch
                {
                    Icon = head.Icon,
                    IndexedType = head.IndexedType,
                    Slot = -1,
                    Name = head.Name.SafeSubstring(0, head.Name.Length - 2)
                };

                chain.AddSubBatch(head);

                var previous = head;
                var max = head.Readings;
                GaugeSTM456Batch next;

                // Follows the AutoBatchPreviousSlot links. For example, head slot 3 with 20
                // readings, slot 5 (previous 3) with 30 and slot 8 (previous 5) with 10 give a
                // chain of 3, 5 and 8 with FixedReadings 30.
                while ((next = list.Find(x => x.AutoBatchPreviousSlot == previous.Slot)) != null)
                {
                    max = Math.Max(max, next.Readings);
                    chain.AddSubBatch(next);
                    previous = next;
                }

                chain.FixedReadings = max;
                result.Add(chain);
            }

            return result.Cast<IGaugeBatch>().ToList();
        }

        public void StartBatching()
        {
            // The loop is stopped first, so its polls do not run alongside the mode switch.
            EndLiveReading();
            _interface.SwitchToBatchMode();
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The loop is ended before the interface is disposed, because the loop uses that
                // interface.
                EndLiveReading();

                if (_interface != null)
                {
                    _interface.Dispose();
                    _interface = null;
                }
            }
        }

        private void EndLiveReading()
        {
            // Does nothing when no loop is running, so calling StartBatching twice, or Dispose
            // after StartBatching, has no further effect here.
            if (_ts != null && _liveReadingTask != null)
            {
                _ts.Cancel();

                try
                {
                    // Any exception thrown by Wait, such as one from a cancelled or faulted task,
                    // is swallowed so that shutdown continues.
                    _liveReadingTask.Wait(CancelLiveReadingTimeout);
                }
                catch
                {
                }

                _liveReadingTask = null;
                _ts = null;
            }
        }

        private void Send(double[] values, string side, BaseUnit unit, bool isPreview)
        {
            // For scan results the values are mean, minimum and maximum; isPreview is true only
            // for LiveScan readings.
            var reading = new GaugeSTM456LiveReading<SurfaceProfileBatch>(DateTime.Now, values, side, unit, isPreview, null);

            // The message is posted to the main thread because listeners may update the UI.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                MessagingCenterHelper.Send<ILiveReadingMessageParams>(this, "LiveReadingMessage", reading);
            });
        }

        private void StartLiveReading()
        {
            _ts = new CancellationTokenSource();
            var ct = _ts.Token;
            // Captured by the loop: the catch block sets it, and the next pass resets the gauge to
            // reading mode.
            var hadException = false;

            // LongRunning suits a loop that blocks in Sleep and in gauge calls. The token is
            // passed so that a cancel made before the task starts keeps it from running.
            _liveReadingTask = Task.Factory.StartNew(() =>
            {
                while (!ct.IsCancellationRequested)
                {
                    try
                    {
                        // After a failure the gauge is put back in reading mode first.
                        if (hadException)
                        {
                            hadException = false;
                            _interface.SwitchToReadingMode();
                        }

                        // The build is only reported on entering batch mode, so the gauge goes
                        // there and back once.
                        if (_build == GaugeSTM456Builds.Unknown)
                        {
                            // Waits one second before the mode round trip.
                            Thread.Sleep(1000);
                            var details = _interface.SwitchToBatchMode();
                            _interface.SwitchToReadingMode();
                            _build = details.BuildType;

                            // The change events are posted to the main thread so that bindings see
                            // SupportsBatching become true for a 224 build.
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                            {
                                RaisePropertyChanged(nameof(SupportsBatching));
                                RaisePropertyChanged(nameof(SupportsLiveReading));
                            });
                        }

                        if (_interface.ReadReading(out var reading, out var side, out var unit, out var readingType))
                        {
                            switch (readingType)
                            {
                                case GaugeSTM456ScanModeLiveReadingType.LiveScan:
                                    Send(new[] { reading }, side, unit, true);
                                    break;

                                case GaugeSTM456ScanModeLiveReadingType.Normal:
                                case GaugeSTM456ScanModeLiveReadingType.Probe:
                                    Send(new[] { reading }, side, unit, false);
                                    break;

                                default:
                                    // Scan maximum, minimum and mean come one by one and are sent
                                    // together, mean first, once all three are in.
                                    if (readingType == GaugeSTM456ScanModeLiveReadingType.ScanMaximum)
                                    {
                                        _scanMax = reading;
                                    }
                                    else if (readingType == GaugeSTM456ScanModeLiveReadingType.ScanMinimum)
                                    {
                                        _scanMin = reading;
                                    }
                                    else
                                    {
                                        _scanMean = reading;
                                    }

                                    if (_scanMax.HasValue && _scanMin.HasValue && _scanMean.HasValue)
                                    {
                                        Send(new[] { _scanMean.Value, _scanMin.Value, _scanMax.Value }, side, unit, false);
                                        _scanMax = null;
                                        _scanMin = null;
                                        _scanMean = null;
                                    }

                                    break;
                            }
                        }
                        else
                        {
                            // When there is no new reading, waits 100 ms before polling again,
                            // which gives at most about ten polls a second while idle.
                            Thread.Sleep(100);
                        }
                    }
                    catch (Exception e)
                    {
                        // Only cancellation ends the loop.
                        LogHelper.Log(e.ToString());
                        // The rest of this pass is skipped, and the loop keeps running until it is
                        // cancelled.
                        hadException = true;
                    }
                }
            }, ct, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }
    }
}
