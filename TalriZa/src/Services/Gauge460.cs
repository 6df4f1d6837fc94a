/*
 * Drives a 460 gauge over a Bluetooth session in one of two modes: it streams live readings to the
 * UI, or it downloads stored batches into appearance batches of a project. The constructor starts
 * a background task that first reads the gauge identity, which decides SupportsBatching, and then
 * polls live readings. StartBatching stops that task and enters batching, and EndBatching leaves
 * batching and restarts it, so batch listing and download belong between those calls. Batch names
 * arrive as character arrays that are decoded, trimmed of NUL characters and given a prefix
 * replacement from the gauge identity.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TalriZa.Extensions;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.PageModels;
using Galtadex.Mobile;
using System.ComponentModel;
using static TalriZa.Services.Gauge460Interface;

namespace TalriZa.Services
{
    public class Gauge460 : IGauge, INotifyPropertyChanged, IDisposable
    {
        private const int CancelLiveReadingTimeout = 3000;

        /// <summary>
        /// Gauge identity stored by the polling task; null until the first successful read.
        /// </summary>
        private Galtadex460GaugeIdentify _details;

        private IBluetoothDeviceInfo _device;

        private IGaugeType _gaugeType;

        private Gauge460Interface _interface;

        private Task _liveReadingTask;

        private IModelService _modelService;

        private CancellationTokenSource _ts;

        public event PropertyChangedEventHandler PropertyChanged;

        public Gauge460(IModelService modelService, IBluetoothSession session, IBluetoothDeviceInfo device, IGaugeType gaugeType)
        {
            _interface = new Gauge460Interface(session);
            _device = device;
            _gaugeType = gaugeType;
            _modelService = modelService;

            StartLiveReading();
        }

        ~Gauge460()
        {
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
                // Substring(6) drops the first six characters, so a 10-character description
                // yields its last four characters. Any other description gives an empty serial.
                if (_device.Description.StartsWith("E-460", StringComparison.OrdinalIgnoreCase))
                {
                    return _device.Description.Substring(6);
                }
                return "";
            }
        }

        public bool SupportsBatching
        {
            get
            {
                // False until the polling task has read the identity; afterwards only the J460T
                // model supports batching.
                if (_details == null)
                {
                    return false;
                }
                return _details.Model == "J460T";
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
        /// Every item is cast to Gauge460Batch by the foreach. For each one, an appearance batch is
        /// created under a free name, filled with metadata, given a fixed collect when a size is
        /// set, filled from the gauge by id, and synced.
        /// </summary>
        public void DownloadBatchesTo(IReadOnlyList<IGaugeBatch> batchRequest, Project project, string projectRelativePath)
        {
            // The TalriZa.Portable assembly must be loaded exactly once, or the lookup yields null
            // or throws.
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
            foreach (Gauge460Batch batch in batchRequest)
            {
                string text = Path.Combine(projectRelativePath, _modelService.GetNextAvailableBatchName<AppearanceBatch>(project, projectRelativePath, batch.Name));
                AppearanceBatch batch2 = _modelService.GetBatch<AppearanceBatch>(project, text, BatchSync.Flags.All);
                batch2.GaugeType = GaugeType.Description;
                batch2.GaugePCBId = "";
                batch2.GaugeId = SerialNumber;
                batch2.GaugeUserId = "";
                batch2.OriginalId = batch.Name;
                batch2.HasDateTime = true;
                batch2.HasRelativeTime = true;

                // Unlike the readings, the fixed collect is added first, before the gauge data is
                // read into the batch.
                if (batch.FixedReadings > 0)
                {
                    batch2.AddFixedBatchCollect(array, batch.FixedReadings);
                }
                // The Id copied from the gauge's batch list in GetBatches selects which batch is
                // read.
                _interface.GetBatch(batch.Id, batch2);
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
            _interface.LeaveBatching();
            StartLiveReading();
        }

        /// <summary>
        /// The identity is fetched on every call, because its prefix and replacement text are
        /// needed to rename batches. Each name character is turned into bytes with BitConverter and
        /// decoded as UTF-16 with Encoding.Unicode; on a little-endian machine this gives back the
        /// same characters. NUL padding is then trimmed from both ends.
        /// </summary>
        public List<IGaugeBatch> GetBatches()
        {
            Galtadex460GaugeIdentify info = _interface.GetGaugeInfo();
            List<Gauge460Batch> list = new List<Gauge460Batch>();
            List<Gauge460Batch> list2 = (from x in _interface.GetBatchList()
                                         select new Gauge460Batch()
                                         {
                                             Name = SwapPrefix(Encoding.Unicode.GetString(x.Name.SelectMany((char y) => BitConverter.GetBytes(y)).ToArray()).Trim(new char[] { '\0' }), info.PrefixForBatch, info.DecodedUnicodeForBatch),
                                             Icon = IndexedType.AppearanceBatchFile.GetInfo().Icon,
                                             IndexedType = IndexedType.AppearanceBatchFile,
                                             FixedReadings = x.FixedSize,
                                             Id = x.Id
                                         }).ToList<Gauge460Batch>();
            for (int i = 0; i < list2.Count; i++)
            {
                list.Add(list2[i]);
            }
            return list.Cast<IGaugeBatch>().ToList();
        }

        public void StartBatching()
        {
            EndLiveReading();
            _interface.EnterBatching();
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        

        /// <summary>
        /// Replaces a leading prefix, matched case-insensitively, with the given text, but only
        /// when the name, prefix and text are all non-empty. For example, name "ab12", prefix "AB"
        /// and text "X" give "X12"; otherwise the name is returned unchanged.
        /// </summary>
        private string SwapPrefix(string name, string prefix, string unicode)
        {
            if (!string.IsNullOrEmpty(prefix) && !string.IsNullOrEmpty(unicode) && !string.IsNullOrEmpty(name) && name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                return unicode + name.SafeSubstring(prefix.Length, int.MaxValue);
            }
            return name;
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
        /// Cancels, waits up to CancelLiveReadingTimeout, and ignores any exception from the wait,
        /// then clears both fields so a later StartLiveReading begins fresh.
        /// </summary>
        private void EndLiveReading()
        {
            if (_ts != null && _liveReadingTask != null)
            {
                _ts.Cancel();
                try
                {
                    _liveReadingTask.Wait(Gauge460.CancelLiveReadingTimeout);
                }
                catch
                {
                }
                _liveReadingTask = null;
                _ts = null;
            }
        }

        /// <summary>
        /// The outer loop reads the identity and raises the support properties. The inner loop then
        /// polls a live reading every 100 ms until cancelled. An exception is logged and sends
        /// control back to the outer loop, which reads the identity again without any delay.
        /// </summary>
        private void StartLiveReading()
        {
            _ts = new CancellationTokenSource();
            CancellationToken ct = _ts.Token;

            _liveReadingTask = Task.Factory.StartNew(() =>
            {
                while (!ct.IsCancellationRequested)
                {
                    try
                    {
                        _details = _interface.GetGaugeInfo();
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
                            RaisePropertyChanged("SupportsBatching");
                            RaisePropertyChanged("SupportsLiveReading");
                        });
                        while (!ct.IsCancellationRequested)
                        {

                            var lr = _interface.GetLiveReading();


                            var readings = lr.Readings;

                            foreach(var reading in readings)
                            {
                                // Each reading gets its own message object, created before queuing
                                // so every main-thread call sends its own reading.
                                var scanReading = new Gauge460LiveReading(DateTime.Now, reading);
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                {
                                    MessagingCenterHelper.Send<ILiveReadingMessageParams>(this, "LiveReadingMessage", scanReading);
                                });
                            }
                            Thread.Sleep(100);


                        }
                    }
                    catch(Exception e)
                    {
                        LogHelper.Log(e.ToString());
                    }
                }
            }, ct, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }
    }
}
