/*
 * Wraps a Bluetooth gauge session in the IGauge contract. It polls the gauge for live readings on
 * a background task and posts each reading to the UI thread. It can also list the batches stored
 * on the gauge and copy them into project batch files. A single cancellation source and task run
 * the polling, which is why StartBatching stops it before batch mode is entered and EndBatching
 * starts it again. The most recent identify result is cached in _details, and SupportsBatching
 * reads from that cache.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using TalriZa.Extensions;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.PageModels;
using Galtadex.Mobile;
using Xamarin.Forms;

namespace TalriZa.Services
{
    public class GaugeBristol : IGauge
    {
        /// <summary>
        /// Milliseconds that EndLiveReading waits for the polling task to stop before it gives up
        /// and lets the task go.
        /// </summary>
        const int CancelLiveReadingTimeout = 3000;

        /// <summary>
        /// Polling starts from the constructor, so readings may arrive before the caller has done
        /// anything else.
        /// </summary>
        public GaugeBristol(IModelService modelService, IBluetoothSession session, IBluetoothDeviceInfo device, IGaugeType gaugeType, ICollectTemplateService collectTemplateService)
        {
            _interface = new GaugeBristolInterface(session, collectTemplateService);
            _device = device;
            _gaugeType = gaugeType;
            _modelService = modelService;
            StartLiveReading();
        }

        /// <summary>
        /// The finalizer passes false, so polling is stopped and the interface is disposed only
        /// through Dispose().
        /// </summary>
        ~GaugeBristol()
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
                // For a description that starts with the prefix, everything from index 8 onward is
                // returned; any other description gives an empty string.
                if(_device.Description.StartsWith("A456-", StringComparison.OrdinalIgnoreCase))
                    return _device.Description.Substring(8);
                return "";
            }
        }

        public bool SupportsBatching
        {
            // _details is null until the polling task has completed its first successful
            // GetGaugeInfo, so this returns false before then.
            get { return _details?.Model == "A456-TV" || _details?.Model == "A456-SV"; }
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

        public void DownloadBatchesTo(IReadOnlyList<IGaugeBatch> batchRequest, Project project, String projectRelativePath)
        {
            byte[] blank;

            // The transparent PNG is loaded once for each call and shared as the image for every
            // fixed-size placeholder reading in every batch.
            var asm = AppDomain.CurrentDomain.GetAssemblies().SingleOrDefault(x => x.GetName().Name == "TalriZa.Portable");
            using (var ms = new MemoryStream())
            using (var stream = asm.GetManifestResourceStream("TalriZa.Portable.transparent.png"))
            {
                stream.CopyTo(ms);
                blank = ms.ToArray();
            }

            // The foreach casts each request item, so every item must be a GaugeBristolBatch or an
            // InvalidCastException is thrown.
            foreach(GaugeBristolBatch gaugeBristolBatch in batchRequest)
            {
                if(gaugeBristolBatch.IndexedType == IndexedType.DuplexBatchFile)
                {
                    // The batch name is turned into a free file name under projectRelativePath, so
                    // downloading the same batch twice does not overwrite the first copy.
                    String fileName = Path.Combine(projectRelativePath, _modelService.GetNextAvailableBatchName<DuplexBatch>(project, projectRelativePath, gaugeBristolBatch.Name));
                    DuplexBatch batch = _modelService.GetBatch<DuplexBatch>(project, fileName, BatchSync.Flags.All);
                    batch.GaugeType = GaugeType.Description;
                    batch.GaugePCBId = "";
                    batch.GaugeId = SerialNumber;
                    batch.GaugeUserId = "";
                    batch.OriginalId = gaugeBristolBatch.Name;
                    batch.HasDateTime = true;
                    batch.HasRelativeTime = true;
                    // Placeholder readings are reserved before the gauge data is read, so a
                    // fixed-size batch starts with its declared number of slots.
                    if(gaugeBristolBatch.FixedReadings > 0)
                        batch.AddFixedBatchCollect(blank, gaugeBristolBatch.FixedReadings);

                    _interface.GetDuplexBatch(gaugeBristolBatch.Id, batch);

                    // A batch with no included readings falls back to the default columns;
                    // otherwise only columns holding data are shown.
                    if(batch.IncludedCount==0)
                        batch.VisibleColumns = batch.DefaultVisibleColumns;
                    else
                        batch.ShowColumnsThatHaveData();

                    // The batch is written back with all sync flags once it has been filled.
                    _modelService.SyncBatch(batch, BatchSync.Flags.All);
                }

                else if(gaugeBristolBatch.IndexedType == IndexedType.DryFilmThicknessBatchFile)
                {
                    // Follows the same steps as the duplex branch, using the dry film thickness
                    // batch type and reader.
                    String fileName = Path.Combine(projectRelativePath, _modelService.GetNextAvailableBatchName<DryFilmThicknessBatch>(project, projectRelativePath, gaugeBristolBatch.Name));
                    DryFilmThicknessBatch batch = _modelService.GetBatch<DryFilmThicknessBatch>(project, fileName, BatchSync.Flags.All);
                    batch.GaugeType = GaugeType.Description;
                    batch.GaugePCBId = "";
                    batch.GaugeId = SerialNumber;
                    batch.GaugeUserId = "";
                    batch.OriginalId = gaugeBristolBatch.Name;
                    batch.HasDateTime = true;
                    batch.HasRelativeTime = true;
                    if(gaugeBristolBatch.FixedReadings > 0)
                        batch.AddFixedBatchCollect(blank, gaugeBristolBatch.FixedReadings);

                    _interface.GetDryFilmThicknessBatch(gaugeBristolBatch.Id, batch);

                    if(batch.IncludedCount==0)
                        batch.VisibleColumns = batch.DefaultVisibleColumns;
                    else
                        batch.ShowColumnsThatHaveData();

                    _modelService.SyncBatch(batch, BatchSync.Flags.All);
                }
            }
        }

        /// <summary>
        /// Batch mode is left before polling restarts, because reading gauge info fails while the
        /// gauge is still batching.
        /// </summary>
        public void EndBatching()
        {
            _interface.LeaveBatching();
            StartLiveReading();
        }

        public List<IGaugeBatch> GetBatches()
        {
            GaugeBristolInterface.GaltadexBristolGaugeIdentify info = _interface.GetGaugeInfo();
            List<GaugeBristolBatch> batches = new List<GaugeBristolBatch>();
            // The bytes of each raw name element are read as UTF-16, NUL padding is trimmed from
            // both ends, and the gauge's prefix is then replaced with its decoded text.
            List<GaugeBristolBatch> unicodeBatches = _interface.GetBatchList().Select(x => new GaugeBristolBatch
            {
                Name = SwapPrefix(Encoding.Unicode.GetString(x.Name.SelectMany(y => BitConverter.GetBytes(y)).ToArray()).Trim('\0'), info.PrefixForBatch, info.DecodedUnicodeForBatch),
                Icon = x.Duplex ? IndexedType.DuplexBatchFile.GetInfo().Icon : IndexedType.DryFilmThicknessBatchFile.GetInfo().Icon,
                IndexedType = x.Duplex ? IndexedType.DuplexBatchFile : IndexedType.DryFilmThicknessBatchFile,
                FixedReadings = x.FixedSize,
                Id = x.Id
            }).ToList();
            for (int i = 0; i < unicodeBatches.Count; i++)
            {
                batches.Add(unicodeBatches[i]);
            }
            return batches.Cast<IGaugeBatch>().ToList();
        }

        /// <summary>
        /// Polling must be stopped before batch mode is entered, or the polling task would keep
        /// sending commands to a gauge that is batching.
        /// </summary>
        public void StartBatching()
        {
            EndLiveReading();
            _interface.EnterBatching();
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            var handler = PropertyChanged;
            if(handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The prefix match ignores case. For example, with prefix "AB" and replacement "Ω", the
        /// name "abCoat" becomes "ΩCoat". If any of the three strings is null or empty, the name is
        /// returned unchanged.
        /// </summary>
        private string SwapPrefix(string name,string prefix,string unicode)
        {
            // check the name we have begins with the bristol special characters (entered in hex)
            if(!String.IsNullOrEmpty(prefix) && !String.IsNullOrEmpty(unicode) && !String.IsNullOrEmpty(name) && name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) )
                return unicode + name.SafeSubstring(prefix.Length);
            else
                return name;
        }
        
        /// <summary>
        /// Only the disposing path does any work: it stops polling first, so the task cannot use
        /// the interface after it has been disposed and set to null.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if(disposing)
            {
                EndLiveReading();
                if(_interface != null)
                {
                    _interface.Dispose();
                    _interface = null;
                }
            }
        }

        /// <summary>
        /// Does nothing unless both the source and the task exist, so calling it twice or before
        /// polling has started is harmless.
        /// </summary>
        private void EndLiveReading()
        {
            if(_ts != null && _liveReadingTask != null)
            {
                _ts.Cancel();
                try
                {
                    // Wait can throw if the task ends canceled or faulted, and the empty catch
                    // swallows that. If the timeout passes, the task is abandoned but stays
                    // canceled.
                    _liveReadingTask.Wait(CancelLiveReadingTimeout);
                }
                catch
                {
                }
                // The fields are cleared so that a later StartLiveReading creates a fresh source
                // and task.
                _liveReadingTask = null;
                _ts = null;
            }
        }

        /// <summary>
        /// The outer loop retries the whole session after any error. The inner loop polls about
        /// every 100 ms, and each loop checks the token before it runs again.
        /// </summary>
        private void StartLiveReading()
        {
            _ts = new CancellationTokenSource();
            CancellationToken ct = _ts.Token;
            _liveReadingTask = System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                while(!ct.IsCancellationRequested)
                {
                    try
                    {
                        // get the details from the gauge (this will give errors if we are already batching)
                        _details = _interface.GetGaugeInfo();

                        // complete our property request to start batching
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Raised on the main thread so that bindings to SupportsBatching see
                            // the newly cached _details.
                            RaisePropertyChanged("SupportsBatching");
                            RaisePropertyChanged("SupportsLiveReading");
                        });
                        
                        // got details, so now we can start the live display
                        while(!ct.IsCancellationRequested)
                        {
                            // issue command to take a new reading
                            GaugeBristolInterface.GaltadexBristolGaugeLiveReadingResult result = _interface.GetLiveReading();

                            // iterate through the live result batch and return any readings (should normally contain just a single reading on first time)
                            foreach(GaugeBristolInterface.GaltadexBristolGaugeLiveReadingItem reading in result.Readings)
                            {
                                // A new variable is created on each pass, so each queued
                                // main-thread callback sends its own reading rather than the last
                                // one.
                                GaugeBristolLiveReading scanReading = new GaugeBristolLiveReading(DateTime.Now, reading);
                                Device.BeginInvokeOnMainThread(()=>
                                {
                                    MessagingCenterHelper.Send<ILiveReadingMessageParams>(this, "LiveReadingMessage", scanReading);
                                });
                            }

                            // wait for a little bit before loop back for next reading
                            Thread.Sleep(100);
                        }
                    }
                    catch(Exception e)
                    {
                        // The error is logged and the loop pauses 250 ms before it tries to
                        // identify the gauge again, which keeps a failing connection from
                        // spinning.
                        LogHelper.Log(e.ToString());
                        Thread.Sleep(250);
                    }
                }
            }, ct, System.Threading.Tasks.TaskCreationOptions.LongRunning, System.Threading.Tasks.TaskScheduler.Default);
        }

        /// <summary>
        /// Written by the polling task and read by SupportsBatching on other threads; it holds the
        /// latest successful identify result.
        /// </summary>
        GaugeBristolInterface.GaltadexBristolGaugeIdentify _details;
        IBluetoothDeviceInfo _device;
        IGaugeType _gaugeType;
        GaugeBristolInterface _interface;
        System.Threading.Tasks.Task _liveReadingTask;
        IModelService _modelService;
        CancellationTokenSource _ts;
    }
}
