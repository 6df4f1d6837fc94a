/*
 * Connects one Bluetooth gauge to the app in two modes: live reading and batch download. Building
 * the object starts a long-running background loop that polls the gauge interface and posts each
 * reading on the main thread as a "LiveReadingMessage". StartBatching stops that loop, then
 * switches the gauge to batch mode. GetBatches lists the gauge's batches, and DownloadBatchesTo
 * copies each one into a new project batch. EndBatching switches the gauge back and restarts the
 * loop, so batch calls belong between StartBatching and EndBatching, when the loop is not using
 * the same interface.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.PageModels;
using Xamarin.Forms;

namespace TalriZa.Services
{
    public class Gauge456MK3 : IGauge, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Milliseconds EndLiveReading waits for the loop to stop; if it is still running after
        /// that, its references are dropped anyway.
        /// </summary>
        const int CancelLiveReadingTimeout = 3000;

        IBluetoothDeviceInfo _device;
        IGaugeType _gaugeType;
        Gauge456MK3Interface _interface;
        Task _liveReadingTask;
        IModelService _modelService;
        CancellationTokenSource _ts;

        public Gauge456MK3(IModelService modelService, IBluetoothSession session, IBluetoothDeviceInfo device, IGaugeType gaugeType)
        {
            _interface = new Gauge456MK3Interface(session);
            _device = device;
            _gaugeType = gaugeType;
            _modelService = modelService;

            // Readings start flowing as soon as the gauge object exists.
            StartLiveReading();
        }

        /// <summary>
        /// Passes false, so the finalizer neither stops the loop nor disposes the interface; only
        /// Dispose() does that.
        /// </summary>
        ~Gauge456MK3()
        {
            Dispose(false);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IBluetoothDeviceInfo BluetoothDevice => _device;

        public IGaugeType GaugeType => _gaugeType;

        /// <summary>
        /// Empty unless the description starts with "Galtadex 456"; otherwise everything after the
        /// first 14 characters.
        /// </summary>
        public string SerialNumber { get => _device.Description.StartsWith("Galtadex 456", StringComparison.InvariantCulture) ? _device.Description.Substring(14) : ""; }

        public bool SupportsBatching => true;

        public bool SupportsLiveReading => true;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Each request item is cast to Gauge456MK3Batch, so any other IGaugeBatch type throws
        /// InvalidCastException here.
        /// </summary>
        public void DownloadBatchesTo(IReadOnlyList<IGaugeBatch> batchRequest, Project project, string projectRelativePath)
        {
            foreach (Gauge456MK3Batch batchItem in batchRequest)
            {
                // Asks the model service for a batch name not yet used under projectRelativePath,
                // starting from the gauge's batch name.
                string batchRelativePath = Path.Combine(projectRelativePath, _modelService.GetNextAvailableBatchName<DryFilmThicknessBatch>(project, projectRelativePath, batchItem.Name));
                DryFilmThicknessBatch batch = _modelService.GetBatch<DryFilmThicknessBatch>(project, batchRelativePath, BatchSync.Flags.All);

                // Populate the batch details
                batch.GaugeType = this.GaugeType.Description;
                batch.GaugePCBId = this.SerialNumber;
                batch.GaugeId = "";
                batch.GaugeUserId = "";
                batch.OriginalId = batchItem.Name;
                batch.HasDateTime = true;
                batch.HasRelativeTime = true;

                // Now read the batch header
                int col = 0, row = 0;
                // The header is read before readings are requested; col and row start at zero and
                // are passed by ref so the position carries across packets.
                _interface.ReadBatchHeader(batchItem.Slot, batch);

                // Get all the readings
                _interface.RequestBatchReadings(batchItem.Slot);
                Gauge456MK3PacketBuilder builder = new Gauge456MK3PacketBuilder();
                // All work happens in ReadReadingPacket; the loop repeats it with one shared
                // builder until it returns false.
                do
                {
                }
                while (this._interface.ReadReadingPacket(builder, batch, ref col, ref row));

                // With no included readings there is no data to pick columns from, so the default
                // columns are shown.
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
            _interface.SwitchToReadingMode();
            StartLiveReading();
        }

        /// <summary>
        /// Requests the list once, then reads items until ReadBatchItem returns false; a gauge with
        /// no batches gives an empty list.
        /// </summary>
        public List<IGaugeBatch> GetBatches()
        {
            List<Gauge456MK3Batch> batches = new List<Gauge456MK3Batch>();
            _interface.RequestBatchList();
            while (true)
            {
                Gauge456MK3Batch batchItem = new Gauge456MK3Batch();
                if (!_interface.ReadBatchItem(batchItem))
                {
                    break;
                }
                batchItem.Icon = IndexedType.DryFilmThicknessBatchFile.GetInfo().Icon;
                batchItem.IndexedType = IndexedType.DryFilmThicknessBatchFile;
                batches.Add(batchItem);
            }
            return batches.Cast<IGaugeBatch>().ToList();
        }

        public void StartBatching()
        {
            // Stopping the loop first keeps it from reading the interface while batch commands are
            // exchanged.
            EndLiveReading();
            _interface.SwitchToBatchMode();
        }

        protected void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Setting _interface to null and EndLiveReading clearing its fields make a second Dispose
        /// call do nothing.
        /// </summary>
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

        private void EndLiveReading()
        {
            // Both fields must be set, so calling this twice, or after the loop was already ended,
            // is a no-op.
            if (_ts != null && _liveReadingTask != null)
            {
                _ts.Cancel();
                try
                {
                    // Any exception from Wait, such as one from a task cancelled before it
                    // started, is swallowed so shutdown continues.
                    _liveReadingTask.Wait(CancelLiveReadingTimeout);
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
            // A fresh source each start; the loop captures its own token, so cancelling it affects
            // only that loop.
            _ts = new CancellationTokenSource();
            CancellationToken ct = _ts.Token;
            _liveReadingTask = Task.Factory.StartNew(() =>
            {
                try
                {
                    while (!ct.IsCancellationRequested)
                    {
                        // When no reading is available the loop sleeps 100 ms instead of spinning.
                        if (_interface.ReadReading(out double reading, out string side, out BaseUnit unit))
                        {
                            // The message carries the single reading in a one-element array, and
                            // DateTime.Now is taken when the main thread runs this, not when the
                            // reading arrived.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                MessagingCenterHelper.Send<ILiveReadingMessageParams>(
                                    this,
                                    "LiveReadingMessage",
                                    new Gauge456MK3LiveReading<DryFilmThicknessBatch>(
                                        DateTime.Now,
                                        new double[] { reading },
                                        side,
                                        unit,
                                        false));
                            });
                        }
                        else
                        {
                            Thread.Sleep(100);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception ends the loop after logging; readings stay stopped until
                    // StartLiveReading runs again, as in EndBatching.
                    Galtadex.Mobile.LogHelper.Log(ex.ToString());
                }
            },
            ct,
            TaskCreationOptions.LongRunning,
            TaskScheduler.Default
            );
        }
    }
}
