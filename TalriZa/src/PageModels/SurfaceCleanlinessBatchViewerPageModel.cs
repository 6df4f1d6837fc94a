/*
 * Watches gauge status messages while the page is open and compares them with the batch. When the
 * gauge for this batch reports settings that differ from it, the user is asked whether to send the
 * batch's settings back to the gauge. The subscription is added on open and removed on close.
 */
using System;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.Portable;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    public class SurfaceCleanlinessBatchViewerPageModel : BatchViewerPageModel<SurfaceCleanlinessBatch>
    {
        public SurfaceCleanlinessBatchViewerPageModel(IModelService modelService, ICachedGeoLocator geoLocator, ISettingsService settingsService) : base(modelService, geoLocator, settingsService)
        {
        }

        protected override async Task Opened()
        {
            MessagingCenterHelper.Subscribe<Gauge130MK2GaugeStatus>(this, "GaugeStatusMessage", HandleGaugeStatus);
            await base.Opened();
        }

        protected override async Task Closed()
        {
            // Uses the same message key as the subscription in Opened, so no status callbacks
            // reach this page after it closes.
            MessagingCenterHelper.Unsubscribe<Gauge130MK2GaugeStatus>(this, "GaugeStatusMessage");
            await base.Closed();
        }

        protected async void HandleGaugeStatus(object gauge, Gauge130MK2GaugeStatus status)
        {
            // Statuses from any other gauge are ignored; the match is by serial number against
            // Batch.GaugeId.
            if (status.Gauge.SerialNumber == Batch.GaugeId)
            {
                var measurementModeChanged = status.MeasurementMode != Gauge130MK2MeasurementMode.SC;
                var profileChanged = status.ProfileCorrection != Batch.ProfileCorrection;
                var cleanlinessModeChanged = status.CleanlinessMode != Batch.CleanlinessMode;
                // Any one difference prompts the user. For example, a gauge already in SC mode
                // with matching profile correction but a different cleanlinessMode still triggers
                // the alert.
                if (measurementModeChanged || profileChanged || cleanlinessModeChanged)
                {
                    // The setup message is sent only on Yes. No changes nothing and stores no
                    // choice, so the next mismatching status prompts again.
                    if (await CoreMethods.DisplayAlert(AppResources.ChangeGaugeSettings, AppResources.TheImmedidateModeSettingsAreDifferent, AppResources.Yes, AppResources.No))
                        MessagingCenterHelper.Send(this, "SetupGaugeMessage", new Gauge130MK2Setup()
                        {
                            MeasurementMode = Gauge130MK2MeasurementMode.SC,
                            CleanlinessMode = Batch.CleanlinessMode,
                            ProfileCorrection = Batch.ProfileCorrection
                        });
                }
            }
        }
    }
}
