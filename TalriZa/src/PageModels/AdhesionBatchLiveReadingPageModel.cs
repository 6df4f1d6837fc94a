/*
 * Runs the live-reading entry page for an adhesion batch. Opening the page subscribes to gauge
 * status broadcasts and requests one. Only statuses from the batch's own gauge are kept, and the
 * first one enables the measure command. Measuring compares the batch's stored settings with that
 * status and asks for confirmation if any differ. It then allocates a reading and opens it in a
 * modal tab container; Closed removes the subscription.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

using Galtadex.Mobile;

using TalriZa.Portable;
using TalriZa.Model;
using TalriZa.Services;
using TalriZa.Helpers;
using System.Collections.Generic;

namespace TalriZa.PageModels
{
	public class AdhesionBatchLiveReadingPageModel : BatchLiveReadingPageModel<AdhesionBatch>
	{
		/// <summary>
		/// Null until a status from the batch's gauge arrives; while it is null the command cannot
		/// execute and its body does nothing.
		/// </summary>
		Gauge510GaugeStatus _status = null;

		public AdhesionBatchLiveReadingPageModel
            (IModelService modelService, 
             IGaugeService gaugeService, 
             IBluetoothService bluetoothService, 
             ISettingsService settingsService) : 
            base (modelService, gaugeService, bluetoothService, settingsService)
		{
		}

		public IRelayCommand MeasureCommand => AddAsyncCommand(async () =>
		{
			if (_status != null)
			{
				BaseUnits units = Batch.GetColumn(0).GetUnits();
			
				// True when the gauge's limit-enabled flag equals the batch's LowLimit flag; false
				// here alone forces the prompt below.
				bool limitEnabled = _status.LimitEnabled == Batch.GetLimitEnabled(0, "LowLimit");

				bool limitMatches = !limitEnabled || units.CompareStored(Batch.GetLimitValue(0, "LowLimit"), _status.Limit) == 0;
				// Both rates are scaled by 100 and rounded away from zero, so they match to two
				// decimals: a stored 0.125 gives 13, as does a gauge 0.13.
				bool targetRateMatches = (int)Math.Round(Batch.TargetRate * 100.0, MidpointRounding.AwayFromZero) == (int)Math.Round(_status.TargetRate * 100.0f, MidpointRounding.AwayFromZero);
				// Hold times are compared as whole milliseconds, truncated rather than rounded,
				// e.g. 1.5 gives 1500.
				bool holdTimeMatches = (int)(Batch.HoldTime * 1000.0) == (int)(_status.HoldTime * 1000.0f);

				bool dollySizeMatches = Batch.DollySize == _status.DollySize;
				bool pullToMatches = Batch.PullToMax == _status.PullToMax;

				bool goToLiveReading = true;
				// On any mismatch the user decides; answering No skips the reading entirely.
				if (!limitEnabled || !limitMatches || !targetRateMatches || !holdTimeMatches || !dollySizeMatches || !pullToMatches)
				{
					goToLiveReading = await CoreMethods.DisplayAlert(AppResources.ChangeGaugeSettings, AppResources.TheImmedidateModeSettingsAreDifferent, AppResources.Yes, AppResources.No);
				}

				if (goToLiveReading)
				{
					IBatchReading reading = Batch.AllocateReading(BatchReadingFlags.IncludeInStats);

					AdhesionBatchNewLiveReadingPageModel adhesionBatchNewBatchPageModel = FreshIOC.Container.Resolve<AdhesionBatchNewLiveReadingPageModel>();
					List<FreshBasePageModel<IBatchReadingPageModelParameter>> childModels = new List<FreshBasePageModel<IBatchReadingPageModelParameter>>(); 
					childModels.Add(FreshIOC.Container.Resolve<AdhesionBatchLiveReadingPullChartPageModel>());
					childModels.Add(FreshIOC.Container.Resolve<AdhesionBatchLiveReadingPhotoPageModel>());

					FreshTabNavigationContainer<AdhesionBatchNewLiveReadingPageModel, IBatchReadingPageModelParameter> tab =
						new FreshTabNavigationContainer<AdhesionBatchNewLiveReadingPageModel, IBatchReadingPageModelParameter>
							(adhesionBatchNewBatchPageModel, childModels.ToArray(), 0, ColorHelper.GaltadexOrange,
								new BatchReadingPageModelParameter<IBatchReading>(reading), "BatchReadingGui");

					await CoreMethods.PushNewNavigationServiceModal(tab);
				}
			}
		}, () => IsProcessingInput && _status != null);

		protected override async Task Closed()
		{
			MessagingCenterHelper.Unsubscribe<Gauge510GaugeStatus>(this, "GaugeStatusMessage");
			await base.Closed();
		}

		protected void HandleGaugeStatus(object gauge, Gauge510GaugeStatus status)
		{
			if (status.Gauge.SerialNumber == Batch.GaugeId)
			{
				_status = status;
				// Bound controls recheck the can-execute test now that a status is present.
				MeasureCommand.RaiseCanExecuteChanged();
			}
		}		

		protected override async Task Opened()
		{
			MessagingCenterHelper.Subscribe<Gauge510GaugeStatus>(this, "GaugeStatusMessage", HandleGaugeStatus);
            await base.Opened();
            // The request is sent only after subscribing, so the reply reaches HandleGaugeStatus.
            MessagingCenterHelper.Send(this, "RequestGaugeStatusMessage");
		}
	}
}
