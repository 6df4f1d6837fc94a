/*
 * Keeps a batch open for live recording. Opened subscribes to live-reading and selected-reading
 * messages and requests gauge status. Activated starts a timer whose callback syncs the batch and
 * its project off the UI thread, checks for batch changes and refreshes Title, and it starts GPS
 * when live readings are to be tagged. Live readings from the gauge whose serial number matches
 * the batch are saved under a running reading number that selected-reading messages can also
 * change. Deactivated stops GPS and the timer, and Closed unsubscribes and performs a final sync.
 */
namespace TalriZa.PageModels
{
    using System.Threading.Tasks;
    using TalriZa.Extensions;
    using TalriZa.Helpers;
    using TalriZa.Model;
    using TalriZa.Services;
    using Acr.UserDialogs;
    using Galtadex.Mobile;
    using System;

    /// <summary>
    /// Batch viewer page model.
    /// </summary>
    public class BatchViewerPageModel<T> : BatchPageModel<T>
        where T : Batch
    {
        /// <summary>
        /// Supplies the position stamped onto saved readings when GPSTagLiveReadings is on; it is
        /// started in Activated and stopped in Deactivated.
        /// </summary>
        private ICachedGeoLocator _geoLocator;
        /// <summary>
        /// Reading number passed to SaveToBatch and replaced by its return value;
        /// SelectedReadingMessage can also set it, and it starts at 0.
        /// </summary>
        private int _readingNumber;
        private ISettingsService _settingsService;
        /// <summary>
        /// Set only between Activated and Deactivated, and null otherwise.
        /// </summary>
        private AsyncAwaitTimer _timer;

        private string _title;

        /// <summary>
        /// Initializes a new instance of the <see cref="BatchViewerPageModel{T}"/> class.
        /// </summary>
        /// <param name="modelService">Model service.</param>
        /// <param name="geoLocator">Geo locator.</param>
        /// <param name="settingsService">Settings service.</param>
        public BatchViewerPageModel(IModelService modelService, ICachedGeoLocator geoLocator, ISettingsService settingsService)
            : base(modelService)
        {
            _geoLocator = geoLocator;
            _settingsService = settingsService;
        }

        /// <summary>
        /// Gets the done command.
        /// </summary>
        public IRelayCommand DoneCommand
        {
            get
            {
                return this.AddAsyncCommand(
                    async () =>
                        {
                            await CoreMethods.PopPageModel(true);
                        }, () => this.IsProcessingInput);
            }
        }

        /// <summary>
        /// Gets or sets the title of the page.
        /// </summary>
        /// <value>The title.</value>
        public string Title
        {
            get
            {
                return _title;
            }

            set
            {
                if (string.Equals(_title, value))
                {
                    return;
                }

                _title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// Init the specified parameter.
        /// </summary>
        /// <param name="parameter">Parameter.</param>
        public override void Init(BatchPageModelParameter parameter)
        {
            base.Init(parameter);
            Title = Batch.Name;
        }

        /// <summary>
        /// Activated the instance.
        /// </summary>
        protected override async Task Activated()
        {
            await base.Activated();

            _timer = new AsyncAwaitTimer(
                async (o) =>
                    {
                        // The sync work runs on the thread pool via Task.Run; the batch is synced
                        // before its project, and CheckBatchChanged runs only after both finish.
                        await Task.Run(() => this.ModelService.SyncBatch(Batch));
                        await Task.Run(() => this.ModelService.SyncProject(Batch.Project, true));
                        await CheckBatchChanged();

                        // Keeps the title in step with renames picked up by the sync.
                        if (Batch.Name != Title)
                        {
                            Title = Batch.Name;
                        }
                    }, null, 0, 100);

            if (_settingsService.GPSTagLiveReadings)
            {
                await _geoLocator.Start();
            }
        }

        /// <summary>
        /// Closed the instance.
        /// </summary>
        protected override async Task Closed()
        {
            MessagingCenterHelper.Unsubscribe<ILiveReadingMessageParams>(this, "LiveReadingMessage");
            MessagingCenterHelper.Unsubscribe<SelectedReadingDetails>(this, "SelectedReadingMessage");
            // Runs after unsubscribing, so no further live readings are saved; this final sync
            // writes the batch and then its project.
            await Task.Run(() => this.ModelService.SyncBatch(Batch));
            await Task.Run(() => this.ModelService.SyncProject(Batch.Project, true));
            await base.Closed();
        }

        /// <summary>
        /// Deactivated the instance.
        /// </summary>
        protected override async Task Deactivated()
        {
            // GPS is stopped under the same setting check used to start it in Activated.
            if (_settingsService.GPSTagLiveReadings)
            {
                await _geoLocator.Stop();
            }

            if (_timer != null)
            {
                // Waiting for cancellation after Cancel ensures no timer callback is still syncing
                // when the base deactivation runs; clearing the field lets the next Activated
                // create a new timer.
                _timer.Cancel();
                await _timer.WaitForCancel();
                _timer = null;
            }

            await base.Deactivated();
        }

        /// <summary>
        /// Handler for live reading.
        /// </summary>
        /// <param name="gauge">Gauge.</param>
        /// <param name="reading">Reading.</param>
        protected virtual void HandleLiveReading(
            object gauge,
            ILiveReadingMessageParams reading)
        {
            // Only messages sent by an IGauge whose serial number equals the batch's GaugeId are
            // recorded, and preview readings are ignored.
            if (gauge is IGauge)
            {
                IGauge liveGauge = gauge as IGauge;

                if (liveGauge.SerialNumber == Batch.GaugeId)
                {
                    if (!reading.IsPreview)
                    {
                        if (_settingsService.GPSTagLiveReadings)
                        {
                            reading.SetPosition(
                                _geoLocator.Position.Longitude,
                                _geoLocator.Position.Latitude);
                        }

                        // SaveToBatch returns the reading number to keep, which is then broadcast
                        // on SelectedReadingMessage.
                        _readingNumber = reading.SaveToBatch(Batch, _readingNumber);
                        MessagingCenterHelper.Send<SelectedReadingDetails>(this, "SelectedReadingMessage", new SelectedReadingDetails() { ReadingNumber = _readingNumber });
                    }
                }
            }
        }

        /// <summary>
        /// Handler for selected reading.
        /// </summary>
        /// <param name="gauge">Gauge.</param>
        /// <param name="info">Selected reading details.</param>
        protected virtual void HandleSelectedReading(object gauge, SelectedReadingDetails info)
        {
            // Lets a reading selected elsewhere decide the number the next live reading is saved
            // under.
            _readingNumber = info.ReadingNumber;
        }

        /// <summary>
        /// Called when the batch is updated.
        /// </summary>
        protected override async Task OnBatchUpdated()
        {
            await base.OnBatchUpdated();
            // Statistics are recomputed on the thread pool and finish before
            // BatchStatisticsUpdatedMessage is sent, so receivers see the updated values.
            await Task.Run(() => BatchStatistics.Update());
            MessagingCenterHelper.Send(this, "BatchStatisticsUpdatedMessage");
        }

        /// <summary>
        /// Opened the instance.
        /// </summary>
        protected override async Task Opened()
        {
            // The subscriptions are set up before the gauge status request is sent and before the
            // base Opened runs.
            SetHandleBatchUpdatedMessage();
            MessagingCenterHelper.Subscribe<ILiveReadingMessageParams>(this, "LiveReadingMessage", HandleLiveReading);
            MessagingCenterHelper.Subscribe<SelectedReadingDetails>(this, "SelectedReadingMessage", HandleSelectedReading);
            MessagingCenterHelper.Send(this, "RequestGaugeStatusMessage");
            await base.Opened();
        }
    }
}
