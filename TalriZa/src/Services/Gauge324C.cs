/*
 * Drives a 324-series gauge over a Bluetooth session in one of two modes: it streams live readings
 * to the UI, or it downloads stored batches into surface profile batches of a project. The
 * constructor starts a background polling task. StartBatching cancels that task and switches the
 * gauge to batch mode, and EndBatching switches back and restarts polling, so GetBatches and
 * DownloadBatchesTo belong between those two calls. The first polling pass learns the build type,
 * which decides SupportsBatching and is announced through PropertyChanged on the main thread. Scan
 * readings arrive as separate maximum, minimum and mean parts, which are held in fields until all
 * three are present and then sent as one reading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using TalriZa.Extensions;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.PageModels;
using Galtadex.Mobile;
using System.ComponentModel;

namespace TalriZa.Services
{
    public class Gauge324C : IGauge, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Milliseconds EndLiveReading waits for the polling task to stop after cancelling it.
        /// </summary>
        private const int CancelLiveReadingTimeout = 3000;

        /// <summary>
        /// While this equals Unknown, the polling loop queries the build by switching to batch mode
        /// and back. It is written on the background task and read by SupportsBatching.
        /// </summary>
        private GaugeSTM456Builds _build;

        private IBluetoothDeviceInfo _device;

        private IGaugeType _gaugeType;

        private GaugeSTM456Interface _interface;

        private Task _liveReadingTask;

        private IModelService _modelService;

        /// <summary>
        /// The latest scan mean, maximum and minimum arrays. The polling loop fills them one per
        /// message and clears all three together once each has arrived.
        /// </summary>
        private double[] _scanMean;

        private double[] _scanMax;

        private double[] _scanMin;

        /// <summary>
        /// Token source of the running polling task; null whenever no task has been started or it
        /// has been ended.
        /// </summary>
        private CancellationTokenSource _ts;

        public event PropertyChangedEventHandler PropertyChanged;

        public Gauge324C(IModelService modelService, IBluetoothSession session, IBluetoothDeviceInfo device, IGaugeType gaugeType)
        {
            _interface = new GaugeSTM456Interface(session);
            _device = device;
            _gaugeType = gaugeType;
            _modelService = modelService;

            // Polling begins at once, so the gauge is read continuously from the moment the object
            // exists until StartBatching or Dispose.
            StartLiveReading();
        }

        ~Gauge324C()
        {
            // Passing false makes Dispose do nothing here, because the polling task and interface
            // are only released on the disposing path.
            Dispose(false);
        }

        public IBluetoothDeviceInfo BluetoothDevice
        {
            get
            {
                return _device;
            }
        }

        public IGaugeType GaugeType
        {
            get
            {
                return _gaugeType;
            }
        }

        public string SerialNumber
        {
            get
            {
                // Substring(8) drops the first eight characters of the description, whatever
                // follows the matched prefix, so a 12-character description yields its last four
                // characters. A matching description shorter than eight characters throws.
                if (_device.Description.StartsWith("E-324", StringComparison.OrdinalIgnoreCase))
                {
                    return _device.Description.Substring(8);
                }
                // For this prefix the first sixteen characters are dropped in the same way.
                if (_device.Description.StartsWith("Galtadex-324", StringComparison.OrdinalIgnoreCase))
                {
                    return _device.Description.Substring(16);
                }
                // Any other description gives an empty serial, which DownloadBatchesTo stores as
                // the gauge id.
                return "";
            }
        }

        public bool SupportsBatching
        {
            get
            {
                // Stays false until the polling loop has read the build, after which
                // PropertyChanged tells bindings to re-read it.
                return _build == GaugeSTM456Builds.Top324;
            }
        }

        public bool SupportsLiveReading
        {
            get
            {
                return true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// For each requested batch this creates a uniquely named surface profile batch, copies
        /// gauge metadata into it, and pulls its readings from one slot or from a chain of
        /// sub-batch slots. It then adjusts side calibration and visible columns and syncs the
        /// batch. The gauge must be in batch mode. Every item is cast to GaugeSTM456Batch by the
        /// foreach, so any other IGaugeBatch type throws.
        /// </summary>
        public void DownloadBatchesTo(IReadOnlyList<IGaugeBatch> batchRequest, Project project, string projectRelativePath)
        {
            // The TalriZa.Portable assembly must be loaded exactly once, or the lookup yields null
            // or throws. The same image bytes are passed to every fixed collect below.
            Assembly assembly = (from x in AppDomain.CurrentDomain.GetAssemblies()
                                 where x.GetName().Name == "TalriZa.Portable"
                                 select x).SingleOrDefault();
            byte[] array;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (Stream manifestResourceStream = assembly.GetManifestResourceStream("TalriZa.Portable.transparent.png"))
                {
                    manifestResourceStream.CopyTo(memoryStream);
                    array = memoryStream.ToArray();
                }
            }
            foreach (GaugeSTM456Batch batch in batchRequest)
            {
                // The name is derived from the gauge's batch name but made free within the target
                // folder, so repeated downloads do not overwrite earlier batches.
                string text = Path.Combine(projectRelativePath, _modelService.GetNextAvailableBatchName<SurfaceProfileBatch>(project, projectRelativePath, batch.Name));
                SurfaceProfileBatch batch2 = _modelService.GetBatch<SurfaceProfileBatch>(project, text, BatchSync.Flags.All);
                batch2.GaugeType = GaugeType.Description;
                batch2.GaugePCBId = "";
                batch2.GaugeId = SerialNumber;
                batch2.GaugeUserId = "";
                batch2.OriginalId = batch.Name;
                batch2.HasDateTime = true;
                batch2.HasRelativeTime = true;
                // num and num2 are passed by ref to every packet read across all slots of this
                // batch. The calibration checks below use them as side 0 and side 1 counts. num3
                // to num5 stay -1 until a header read fills them.
                int num = 0;
                int num2 = 0;
                int num3 = -1;
                int num4 = -1;
                int num5 = -1;
                if (!batch.HasSubBatches)
                {
                    // The three values from the header are handed to every packet read of this
                    // slot.
                    _interface.ReadBatchHeader324(batch.Slot, batch2, out num3, out num4, out num5);
                    _interface.RequestBatchReadings(batch.Slot);
                    GaugeSTM456PacketBuilder builder = new GaugeSTM456PacketBuilder();
                    // The body is empty because ReadReadingPacket appends readings to the batch
                    // itself; the loop repeats with the same builder until that call returns
                    // false.
                    do
                    {
                    } while (_interface.ReadReadingPacket(builder, batch2, ref num, ref num2, num3, num4, num5));
                    // A fixed collect is added only for batches marked fixed with a positive
                    // count, and only after the readings are read.
                    if (batch.IsFixed && batch.FixedReadings > 0)
                    {
                        batch2.AddFixedBatchCollect(array, batch.FixedReadings);
                    }
                }
                else
                {
                    // Aggregates built by GetBatches carry the largest sub-batch reading count in
                    // FixedReadings without setting IsFixed, so only the count is tested here, and
                    // the collect is added before any readings.
                    if (batch.FixedReadings > 0)
                    {
                        batch2.AddFixedBatchCollect(array, batch.FixedReadings);
                    }
                    List<GaugeSTM456Batch> subBatches = batch.GetSubBatches();
                    for (int i = 0; i < subBatches.Count; i++)
                    {
                        // Only the first sub-batch header is read, and its three values are reused
                        // for every later slot in the chain.
                        if (i == 0)
                        {
                            _interface.ReadBatchHeader324(subBatches[i].Slot, batch2, out num3, out num4, out num5);
                        }
                        _interface.RequestBatchReadings(subBatches[i].Slot);
                        // The row count before this slot's readings is kept so the slot's share
                        // can be recorded: for example, 10 rows before and 25 after give a
                        // sub-batch starting at row 10 with 15 rows. A slot that adds no rows gets
                        // no sub-batch entry.
                        int rowCount = batch2.RowCount;
                        GaugeSTM456PacketBuilder builder2 = new GaugeSTM456PacketBuilder();
                        do
                        {
                        }
                        while (_interface.ReadReadingPacket(builder2, batch2, ref num, ref num2, num3, num4, num5));
                        if (batch2.RowCount - rowCount > 0)
                        {
                            batch2.AddSubBatch(subBatches[i].Name, rowCount, batch2.RowCount - rowCount);
                        }
                    }

                }
                // When readings arrived for only one side, calibration on the other side is turned
                // off. If both counts are zero or both are non-zero, calibration is left as it is.
                // The info is read, changed and assigned back so the change goes through the
                // property setter.
                if (num == 0 && num2 != 0)
                {
                    ThicknessBatch.CalibrationInfo calibrationInfoSide = batch2.CalibrationInfoSide0;
                    calibrationInfoSide.Enabled = false;
                    batch2.CalibrationInfoSide0 = calibrationInfoSide;
                }
                if (num2 == 0 && num != 0)
                {
                    ThicknessBatch.CalibrationInfo calibrationInfoSide2 = batch2.CalibrationInfoSide1;
                    calibrationInfoSide2.Enabled = false;
                    batch2.CalibrationInfoSide1 = calibrationInfoSide2;
                }
                // With no included readings the default columns are shown; otherwise only the
                // columns that hold data are shown.
                if (batch2.IncludedCount == 0)
                {
                    batch2.VisibleColumns = batch2.DefaultVisibleColumns;
                }
                else
                {
                    batch2.ShowColumnsThatHaveData();
                }
                _modelService.SyncBatch(batch2, BatchSync.Flags.All);
            }
        }

        public void EndBatching()
        {
            // The gauge is returned to reading mode before polling restarts, because the loop
            // expects reading mode.
            _interface.SwitchToReadingMode();
            StartLiveReading();
        }

        /// <summary>
        /// Reads batch items until ReadBatchItem returns false, then groups auto-batch chains. A
        /// batch whose previous slot is EmptySlot heads a chain, and each following link is the
        /// batch naming the current one as its previous slot. For example, slots 3, 5 and 7 with
        /// previous slots empty, 3 and 5 become one aggregate with Slot -1 and those three as
        /// sub-batches. Batches that have a previous slot are returned only inside an aggregate.
        /// </summary>
        public List<IGaugeBatch> GetBatches()
        {
            List<GaugeSTM456Batch> list = new List<GaugeSTM456Batch>();
            _interface.RequestBatchList();
            while (true)
            {
                GaugeSTM456Batch newBatch = new GaugeSTM456Batch();
                if (!_interface.ReadBatchItem(newBatch))
                {
                    break;
                }
                newBatch.Icon = IndexedType.SurfaceProfileBatchFile.GetInfo().Icon;
                newBatch.IndexedType = IndexedType.SurfaceProfileBatchFile;
                list.Add(newBatch);
            }
            List<GaugeSTM456Batch> list2 = new List<GaugeSTM456Batch>();
            for (int i = 0; i < list.Count;i++)
            {
                if (list[i].AutoBatchPreviousSlot == GaugeSTM456Batch.EmptySlot)
                {
                    // This match is used only to test whether the head has a successor; the chain
                    // itself is walked below.
                    GaugeSTM456Batch first2 = list.Find((x) => { return x.AutoBatchPreviousSlot == list[i].Slot; });
                    if (first2 != null)
                    {
                        GaugeSTM456Batch aggregateBatch = new GaugeSTM456Batch()
                        {
                            Icon = list[i].Icon,
                            IndexedType = list[i].IndexedType,
                            Slot = -1,
                            Name = list[i].Name.SafeSubstring(0, list[i].Name.Length - 2)
                        };
                        aggregateBatch.AddSubBatch(list[i]);
                        GaugeSTM456Batch currBatch = list[i];
                        GaugeSTM456Batch item;
                        // FixedReadings of the aggregate becomes the largest reading count in the
                        // chain, for example 35 for counts 20, 35 and 30.
                        int maxCount = list[i].Readings;
                        // Find returns the first match, so if two batches name the same previous
                        // slot, only the first one is followed.
                        while ((item = list.Find((x) => { return x.AutoBatchPreviousSlot == currBatch.Slot; })) != null)
                        {
                            maxCount = Math.Max(maxCount, item.Readings);
                            aggregateBatch.AddSubBatch(item);
                            currBatch = item;
                        }
                        aggregateBatch.FixedReadings = maxCount;
                        list2.Add(aggregateBatch);
                        continue;
                    }
                }
                // A head without successors is returned as it is. Non-head batches are skipped
                // here, including any whose previous slot matches no listed batch.
                if (list[i].AutoBatchPreviousSlot == GaugeSTM456Batch.EmptySlot)
                {
                    list2.Add(list[i]);
                }
            }
            return list2.Cast<IGaugeBatch>().ToList();
        }

        public void StartBatching()
        {
            // Polling is stopped before the mode switch so the loop does not talk to the gauge
            // while it changes mode.
            EndLiveReading();
            _interface.SwitchToBatchMode();
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copying the handler to a local keeps an unsubscription between the null check and
            // the call from causing a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Polling is ended before the interface is disposed and nulled, so the loop is
                // asked to stop before its interface goes away.
                EndLiveReading();
                if (_interface != null)
                {
                    _interface.Dispose();
                    _interface = null;
                }
            }
        }

        /// <summary>
        /// Cancels the token, waits up to CancelLiveReadingTimeout for the task, and ignores any
        /// exception from the wait. Clearing both fields lets a later StartLiveReading begin fresh
        /// and makes a second call a no-op. If the loop is still inside a gauge call when the wait
        /// ends, this method returns anyway.
        /// </summary>
        private void EndLiveReading()
        {
            if (_ts != null && _liveReadingTask != null)
            {
                _ts.Cancel();
                try
                {
                    _liveReadingTask.Wait(Gauge324C.CancelLiveReadingTimeout);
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
            CancellationToken ct = _ts.Token;
            // Set when a pass throws, so the next pass first switches the gauge back to reading
            // mode.
            bool hadException = false;

            _liveReadingTask = Task.Factory.StartNew(() =>
            {
                while (!ct.IsCancellationRequested)
                {
                    try
                    {
                        if (hadException)
                        {
                            hadException = false;
                            _interface.SwitchToReadingMode();
                        }
                        double[] values;
                        string side;
                        BaseUnit unit;
                        GaugeSTM456ScanModeLiveReadingType readingType;
                        // The build is discovered once: after a one-second pause the gauge is
                        // switched to batch mode to obtain its details, then put back into reading
                        // mode.
                        if (_build == GaugeSTM456Builds.Unknown)
                        {
                            Thread.Sleep(1000);
                            var details = _interface.SwitchToBatchMode();
                            _interface.SwitchToReadingMode();
                            _build = details.BuildType;
                            // PropertyChanged is raised on the main thread because the values were
                            // found on the background task and UI bindings listen for it.
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
                                RaisePropertyChanged("SupportsBatching");
                                RaisePropertyChanged("SupportsLiveReading");
                            });
                        }
                        if (_interface.ReadReading324(out values, out side, out unit, out readingType))
                        {
                            // A throwaway batch is built only to find the index of the
                            // EST_THICKNESS column among the surface profile data columns. That
                            // many NaN values are put first so the gauge values line up with the
                            // columns from there on. If the column is absent, IndexOf gives -1 and
                            // no padding is added.
                            var b = new SurfaceProfileBatch(new Model.Project("", "", true), "", _modelService.Units);
                            int i = b.DataColumns.Select(x => x.Id).ToList().IndexOf("EST_THICKNESS");

                            // After each EST_THICKNESS or EST_THICKNESS_TESTEX value, two NaN
                            // slots are added; the scan path fills those slots with minimum and
                            // maximum. For example, with i = 2 and values [a, b], where a is a
                            // thickness column, the result is [NaN, NaN, a, NaN, NaN, b].
                            if (readingType == GaugeSTM456ScanModeLiveReadingType.LiveScan)
                            {
                                var v = new List<double>();
                                for (int j = 0; j < i; j++)
                                {
                                    v.Add(Double.NaN);
                                }
                                for (int j = 0; j < values.Length; j++)
                                {
                                    if (GaugeSTM456Interface.LiveReadingColumns324[j] == "EST_THICKNESS" || GaugeSTM456Interface.LiveReadingColumns324[j] == "EST_THICKNESS_TESTEX")
                                    {
                                        v.Add(values[j]);
                                        v.Add(Double.NaN);
                                        v.Add(Double.NaN);
                                    }
                                    else
                                    {
                                        v.Add(values[j]);
                                    }
                                }
                                // LiveScan readings are sent with the flag true, and the probe and
                                // combined scan readings with false.
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                {
                                    MessagingCenterHelper.Send<ILiveReadingMessageParams>(this, "LiveReadingMessage",
                                        new GaugeSTM456LiveReading<SurfaceProfileBatch>(DateTime.Now, v.ToArray(), side, unit, true, null));
                                });
                            }
                            else if (readingType == GaugeSTM456ScanModeLiveReadingType.Probe)
                            {
                                var v = new List<double>();
                                for (int j = 0; j < i; j++)
                                {
                                    v.Add(Double.NaN);
                                }
                                for (int j = 0; j < values.Length; j++)
                                {
                                    if (GaugeSTM456Interface.LiveReadingColumns324[j] == "EST_THICKNESS" || GaugeSTM456Interface.LiveReadingColumns324[j] == "EST_THICKNESS_TESTEX")
                                    {
                                        v.Add(values[j]);
                                        v.Add(Double.NaN);
                                        v.Add(Double.NaN);
                                    }
                                    else
                                    {
                                        v.Add(values[j]);
                                    }
                                }
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                {
                                    MessagingCenterHelper.Send<ILiveReadingMessageParams>(this, "LiveReadingMessage",
                                        new GaugeSTM456LiveReading<SurfaceProfileBatch>(DateTime.Now, v.ToArray(), side, unit, false, null));
                                });
                            }
                            else
                            {
                                // Any other type is one part of a scan. A part that arrives twice
                                // before the triple is complete overwrites the earlier one.
                                switch (readingType)
                                {
                                    case GaugeSTM456ScanModeLiveReadingType.ScanMaximum:
                                        _scanMax = values;
                                        break;
                                    case GaugeSTM456ScanModeLiveReadingType.ScanMinimum:
                                        _scanMin = values;
                                        break;
                                    case GaugeSTM456ScanModeLiveReadingType.ScanMean:
                                        _scanMean = values;
                                        break;
                                }

                                if (_scanMax != null && _scanMin != null && _scanMean != null)
                                {
                                    var v = new List<double>();
                                    for (int j = 0; j < i; j++)
                                    {
                                        v.Add(Double.NaN);
                                    }
                                    // The length comes from the mean array, and minimum and
                                    // maximum are indexed at the same positions.
                                    for (int j = 0; j < _scanMean.Length; j++)
                                    {
                                        if (GaugeSTM456Interface.LiveReadingColumns324[j] == "EST_THICKNESS" || GaugeSTM456Interface.LiveReadingColumns324[j] == "EST_THICKNESS_TESTEX")
                                        {
                                            v.Add(_scanMean[j]);
                                            v.Add(_scanMin[j]);
                                            v.Add(_scanMax[j]);
                                        }
                                        else
                                        {
                                            v.Add(_scanMean[j]);
                                        }
                                    }
                                    var scanReading = new GaugeSTM456LiveReading<SurfaceProfileBatch>(DateTime.Now, v.ToArray(), side, unit, false, null);
                                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                    {
                                        MessagingCenterHelper.Send<ILiveReadingMessageParams>(this, "LiveReadingMessage", scanReading);
                                    });
                                    // The parts are cleared after the message is queued, so the
                                    // next scan starts from an empty set of three.
                                    _scanMax = null;
                                    _scanMin = null;
                                    _scanMean = null;
                                }

                            }
                        }
                        else
                        {
                            // When no reading is available, the loop waits 100 ms before polling
                            // again.
                            Thread.Sleep(100);
                        }
                    }
                    catch (Exception ee)
                    {
                        // The exception is logged and the loop keeps running until cancelled, with
                        // the reading-mode switch queued for the next pass.
                        LogHelper.Log(ee.ToString());
                        hadException = true;
                    }
                }
            }, ct, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }
    }
}
