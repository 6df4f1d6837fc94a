/*
 * Connects a Bluetooth gauge to the app in two exclusive modes: live reading and batch download.
 * On construction a long-running background task links to the device, turns batching off, reads
 * the firmware build, and then polls for live readings, posting each one to the main thread as a
 * message until cancelled. StartBatching cancels and waits for that task, then relinks with
 * batching on. GetBatches and DownloadBatchesTo then read the device's batch list into model
 * batches. EndBatching turns batching off, closes the link and starts a fresh live task. Both
 * modes share the single _interface, so this order of calls keeps them from driving the link at
 * the same time.
 */
using TalriZa.Extensions;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.PageModels;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Runtime.CompilerServices;

namespace TalriZa.Services
{
    public class Gauge480 : IGauge, INotifyPropertyChanged, IDisposable
    {
        #region BoilerPlateCode

        // Boiler Plate Code
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Milliseconds to wait for the live task after cancelling it; Dispose uses this default,
        /// while StartBatching waits without limit.
        /// </summary>
        private const int CancelLiveReadingTimeout = 3000;

        /// <summary>
        /// Stays Unknown until the live task has read the build from the device, so
        /// SupportsBatching reports false until then.
        /// </summary>
        Gauge480Builds _build = Gauge480Builds.Unknown;
        private IBluetoothDeviceInfo _device;

        private IGaugeType _gaugeType;

        private Gauge480Interface _interface;

        /// <summary>
        /// The live task and its cancellation source are set together by StartLiveReading and
        /// cleared together by EndLiveReading; both are null while no live reading runs.
        /// </summary>
        private Task _liveReadingTask;

        private IModelService _modelService;

        private CancellationTokenSource _ts;

        public Gauge480(
            IModelService modelService, IBluetoothSession session,
            IBluetoothDeviceInfo device, IGaugeType gaugeType)
        {
            _interface = new Gauge480Interface(session);
            _device = device;
            _gaugeType = gaugeType;
            _modelService = modelService;

            // The device link is opened on a background thread as soon as the object exists.
            StartLiveReading();
        }

        ~Gauge480()
        {
            // Passing false makes Dispose(bool) release nothing, since it acts only when disposing
            // is true.
            Dispose(false);
        }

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
                // The serial number is whatever follows the first six characters; for example
                // "E-480 12345" gives "12345", and any other description gives an empty string.
                if (_device.Description.StartsWith("E-480", StringComparison.InvariantCulture))
                {
                    return _device.Description.Substring(6);
                }

                return "";
            }
        }

        public bool SupportsBatching
        {
            // Only three builds report batching support; Unknown, the value before the live task
            // reads the build, gives false.
            get { return _build == Gauge480Builds.Top268 || _build == Gauge480Builds.Top26 || _build == Gauge480Builds.Top6; }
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
            // The transparent image is read once from the assembly's embedded resource and its
            // bytes are reused for every fixed batch collect below.
            Assembly coreLibrary =
                AppDomain.CurrentDomain.GetAssemblies()
                        .SingleOrDefault(x => x.GetName().Name == "TalriZa.Portable");

            byte[] batchFixedCollectFrameImageBytes;
            using (var ms = new MemoryStream())
            using (var batchFixedCollectFrameImage = coreLibrary.GetManifestResourceStream("TalriZa.Portable.transparent.png"))
            {
                batchFixedCollectFrameImage.CopyTo(ms);
                batchFixedCollectFrameImageBytes = ms.ToArray();
            }


            // Each requested batch is cast to Gauge480Batch, so any other IGaugeBatch
            // implementation throws InvalidCastException here.
            foreach (Gauge480Batch new_batch_parent1 in batchRequest)
            {
                var batchName = Path.Combine(projectRelativePath, _modelService.GetNextAvailableBatchName<AppearanceBatch>(project, projectRelativePath, new_batch_parent1.Name));
                var batch = _modelService.GetBatch<AppearanceBatch>(project, batchName, BatchSync.Flags.All);

                // Set header data
                batch.GaugeType = GaugeType.Description;
                batch.GaugePCBId = "";
                batch.GaugeId = SerialNumber;
                batch.GaugeUserId = "";
                batch.OriginalId = $"{new_batch_parent1.Name}";
                batch.HasDateTime = true;
                batch.HasRelativeTime = true;
                batch.CreatedDate = new_batch_parent1.CreatedDate;
                batch.UpdatedDate = new_batch_parent1.UpdatedDate;

                // Batch can contain subBatch 
                // or be subBatch itself
                if (!new_batch_parent1.HasSubBatches)
                {
                    // A batch with no sub-batches
                    var progress = new Gauge480Interface.ReadingProgress();
                    // ProcessEntry is called again and again for the slot with the same progress
                    // object and target batch until it returns false; Thread.Sleep(0) yields
                    // between calls.
                    while (_interface.ProcessEntry((ushort)new_batch_parent1.Slot, progress, batch)) { Thread.Sleep(0); }

                    // A plain batch gets a fixed collect only when it is flagged fixed. The parent
                    // branch below checks just the count, because parents built by GetBatches
                    // never set IsFixed.
                    if (new_batch_parent1.IsFixed && new_batch_parent1.FixedReadings > 0)
                    {
                        batch.AddFixedBatchCollect(batchFixedCollectFrameImageBytes, new_batch_parent1.FixedReadings);
                    }

                }
                else
                {
                    // A batch that contains sub-batches
                    if (new_batch_parent1.FixedReadings > 0)
                    {
                        batch.AddFixedBatchCollect(batchFixedCollectFrameImageBytes, new_batch_parent1.FixedReadings);
                    }

                    // Every sub-batch is read into the same model batch. Parents have Slot -1, so
                    // only their sub-batch slots are read from the device.
                    var new_subBatch = new_batch_parent1.GetSubBatches();
                    for (var i = 0; i < new_subBatch.Count; i++)
                    {
                        int previousRows = batch.RowCount;
                        var progress = new Gauge480Interface.ReadingProgress();
                        while (_interface.ProcessEntry((ushort)new_subBatch[i].Slot, progress, batch)) { Thread.Sleep(0); }

                        // Rows added are measured from RowCount before and after the read. For
                        // example, 10 rows before and 25 after records a sub-batch at offset 10
                        // with 15 rows; a sub-batch that added no rows is not recorded.
                        if ((batch.RowCount - previousRows) > 0)
                        {
                            batch.AddSubBatch(new_subBatch[i].Name, previousRows, (batch.RowCount - previousRows));
                        }
                    }

                }

                // Append and update column information
                if (batch.IncludedCount == 0)
                    batch.VisibleColumns = batch.DefaultVisibleColumns;
                else
                    batch.ShowColumnsThatHaveData();


                // Synced only after the header, readings and column choice are all set on the
                // batch.
                _modelService.SyncBatch(batch, BatchSync.Flags.All);

            }
        }

        public void EndBatching()
        {
            _interface.DisableBatching();
            _interface.CloseLink();

            // The new live task links again by itself, so the link must be closed first.
            StartLiveReading();
        }

        public List<IGaugeBatch> GetBatches()
        {
            var new_subBatches = new List<Gauge480Batch>();
            // Device timestamps count seconds from 1970-01-01 local time; for example Created =
            // 86400 becomes 1970-01-02 00:00 local.
            DateTime new_reference = new(1970, 1, 1, 0, 0, 0, DateTimeKind.Local);

            var new_batches = _interface.GetBatchList().Select(x => new Gauge480Batch
            {
                Name = Encoding.Unicode.GetString(x.Name.SelectMany(y => BitConverter.GetBytes(y)).ToArray()).Trim(new[] { '\0' }),
                Icon = IndexedType.AppearanceBatchFile.GetInfo().Icon,
                IndexedType = IndexedType.AppearanceBatchFile, 
                FixedReadings = x.FixedBatchSize,
                IsFixed = (x.BatchType & 0x1) != 0,
                Slot = x.Batch,
                AutoBatchPreviousSlot = x.FixedBatchPrev,
                CreatedDate = new_reference.AddSeconds(x.Created),
                UpdatedDate = new_reference.AddSeconds(x.Touched)
            }).ToList();

            // A batch whose previous slot is empty but which another batch points back to heads a
            // chain. The chain becomes one parent holding every linked batch. For example, slot 3
            // "Run_1" (no previous), slot 5 (previous 3) and slot 8 (previous 5) become parent
            // "Run" with subs 3, 5 and 8. A batch that has a previous slot is reached only through
            // such a chain and is never listed on its own.
            for ( var i = 0; i < new_batches.Count; i++ )
            {
                if ( new_batches[i].AutoBatchPreviousSlot == Gauge480Batch.EmptySlot && new_batches.Find(x => x.AutoBatchPreviousSlot == new_batches[i].Slot) != null )
                {
                    var new_batch_parent = new Gauge480Batch
                    {
                        FixedReadings = new_batches[i].FixedReadings,
                        Icon = new_batches[i].Icon,
                        IndexedType = new_batches[i].IndexedType,
                        Slot = -1,
                        CreatedDate = new_batches[i].CreatedDate,
                        UpdatedDate = new_batches[i].UpdatedDate,
                        Name = new_batches[i].Name.SafeSubstring(0, new_batches[i].Name.Length - 2)
                    };

                    new_batch_parent.AddSubBatch(new_batches[i]);

                    var prev_batch = new_batches[i];
                    Gauge480Batch next_batch;
                    do
                    {
                        // Find returns the first match, so if two batches name the same previous
                        // slot, only the first is followed.
                        next_batch = new_batches.Find( x => x.AutoBatchPreviousSlot == prev_batch.Slot );
                        if (next_batch != null)
                        {
                            new_batch_parent.AddSubBatch(next_batch);
                            prev_batch = next_batch;
                        }
                    } while ( next_batch != null );

                    new_subBatches.Add(new_batch_parent);
                }
                else if (new_batches[i].AutoBatchPreviousSlot == Gauge480Batch.EmptySlot)
                {
                    // A standalone batch, with no previous slot and no successor, is listed as it
                    // is.
                    new_subBatches.Add(new_batches[i]);
                }
            }

            return new_subBatches.Cast<IGaugeBatch>().ToList();
        }

        public void StartBatching()
        {
            // Waits for as long as it takes, so the live task has closed its link before this
            // thread links again.
            EndLiveReading(Timeout.Infinite);
            _interface.Link();
            _interface.EnableBatching();
        }

        protected void RaisePropertyChanged(
            [CallerMemberName] string propertyName = null)
        {
            var args = new PropertyChangedEventArgs(propertyName);
            PropertyChanged?.Invoke(this, args);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The live task is stopped before the interface it uses is disposed.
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
                _ts.Cancel();
                // Waits at most timeout (3 s unless told otherwise); any fault from the task is
                // ignored. The fields are cleared even if the task has not yet ended.
                try { _liveReadingTask.Wait(timeout); }
                catch { }
                _liveReadingTask = null;
                _ts = null;
            }
        }

        private void StartLiveReading()
        {
            // A new source is made on each start. Its token is also passed to StartNew, so a
            // cancel that arrives before the task begins prevents it from running at all.
            _ts = new CancellationTokenSource();

            var ct = _ts.Token;
            _liveReadingTask = Task.Factory.StartNew(() =>
            {
                try
                {
                    // Any exception from linking or reading ends the task and is only logged. Live
                    // reading does not restart by itself; only EndBatching starts it again.
                    _interface.Link();

                    try
                    {
                        _interface.DisableBatching();
                        _build = _interface.GetBuild();
                        // The build is read on the background thread, but change notifications are
                        // raised on the main thread so bindings to SupportsBatching refresh there.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            RaisePropertyChanged(nameof(SupportsBatching));
                            RaisePropertyChanged(nameof(SupportsLiveReading));
                        });

                        // Cancellation is checked only between polls, so a slow GetLiveReading
                        // call delays the task's end.
                        while (!ct.IsCancellationRequested)
                        {
                            List<double[]> readings;
                            if (_interface.GetLiveReading(out readings))
                            {
                                foreach (var reading in readings)
                                {
                                    var scanReading = new Gauge480LiveReading(DateTime.Now, reading, false);
                                    // Each reading is sent as its own message on the main thread.
                                    // scanReading is declared inside the loop, so each callback
                                    // captures its own reading.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        MessagingCenterHelper.Send(this, "LiveReadingMessage",
                                            (ILiveReadingMessageParams)scanReading);
                                    });
                                }
                            }
                            else
                            {
                                // When no reading is ready, the loop sleeps 100 ms instead of
                                // polling continuously.
                                Thread.Sleep(100);
                            }
                        }
                    }
                    finally
                    {
                        // The link is closed whether the loop ends by cancellation or by an
                        // exception.
                        _interface.CloseLink();
                    }
                }
                catch (Exception ex)
                {
                    Galtadex.Mobile.LogHelper.Log(ex.ToString());
                }
            }, ct, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }
    }
}
