/*
 * Runs a live adhesion pull test. On open it subscribes to four gauge messages, then sends a start
 * message built from the batch's low limit, target rate, hold time, dolly size and pull-to-max
 * settings. Plot data messages stream points into the reading and redraw the chart with their
 * peak. A live reading message writes the final result into the reading and, when it is marked for
 * saving, stamps it and adds it to the batch. Closing sends an abandon message and removes all
 * four subscriptions.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.Portable;
using TalriZa.Services;
using OxyPlot;

namespace TalriZa.PageModels
{
	public class AdhesionBatchLiveReadingPullChartPageModel : BatchReadingPageModel<AdhesionBatchReading>
	{
		/// <summary>
		/// Read only when a saved live reading is GPS-tagged, which depends on the settings
		/// service.
		/// </summary>
		private ICachedGeoLocator _geoLocator;
		private ISettingsService _settingsService;

		public AdhesionBatchLiveReadingPullChartPageModel(ISettingsService settingsService, ICachedGeoLocator geoLocator)
		{
			_settingsService = settingsService;
			_geoLocator = geoLocator;
		}

		private bool canSetAttribute;

		public bool CanSetAttribute
		{
			get => canSetAttribute;
			set
			{
				if (canSetAttribute == value)
				{
					return;
				}

				canSetAttribute = value;
				// Bindings to SetAttributeCommand are notified too, because its can-execute check
				// reads this flag.
				RaisePropertyChanged("SetAttributeCommand");
				RaisePropertyChanged(nameof(CanSetAttribute));
			}
		}

		private bool canStopMeasure;

		public bool CanStopMeasure
		{
			get => canStopMeasure;
			set
			{
				if (canStopMeasure == value)
				{
					return;
				}

				canStopMeasure = value;
				// Bindings to StopMeasureCommand are notified too, because its can-execute check
				// reads this flag.
				RaisePropertyChanged("StopMeasureCommand");
				RaisePropertyChanged(nameof(CanStopMeasure));
			}
		}

		private PlotModel _pullChartModel;

		public PlotModel PullChartModel
		{
			get => _pullChartModel;
			set
			{
				if (Equals(_pullChartModel, value))
				{
					return;
				}

				_pullChartModel = value;
				RaisePropertyChanged(nameof(PullChartModel));
			}
		}

		private string _attribute = "";

		public string Attribute
		{
			get => _attribute;
			set
			{
				if (string.Equals(_attribute, value, StringComparison.InvariantCulture))
				{
					return;
				}

				_attribute = value;
				RaisePropertyChanged(nameof(Attribute));
			}
		}

		private string _error;
		public string Error
		{
			get => _error;
			set
			{
				if (string.Equals(_error, value, StringComparison.InvariantCulture))
				{
					return;
				}

				_error = value;
				RaisePropertyChanged(nameof(Error));
			}
		}

		/// <summary>
		/// Pushes a modal navigation container that starts at the layer type page and carries the
		/// current reading. It can run only while the page accepts input and CanSetAttribute is
		/// true.
		/// </summary>
		public IRelayCommand SetAttributeCommand => AddAsyncCommand(async () =>
		{
			var container = new FreshNavigationContainer<AdhesionBatchReadingLayerTypePageModel, AdhesionBatchReadingAttributePageModelParameter>(FreshIOC.Container.Resolve<AdhesionBatchReadingLayerTypePageModel>(),
				 ColorHelper.GaltadexOrange,
				 new AdhesionBatchReadingAttributePageModelParameter(Reading),
				 nameof(Attribute));

			await CoreMethods.PushNewNavigationServiceModal(container);
		}
		, () => IsProcessingInput && CanSetAttribute)
		.DependsOn(() => CanSetAttribute);

		private string _unit = "";
		public string Unit
		{
			get => _unit;
			set
			{
				if (string.Equals(_unit, value, StringComparison.InvariantCulture))
				{
					return;
				}

				_unit = value;
				RaisePropertyChanged(nameof(Unit));
			}
		}

		private string _value = "";
		public string Value
		{
			get => _value;
			set
			{
				if (string.Equals(_value, value, StringComparison.InvariantCulture))
				{
					return;
				}

				_value = value;
				RaisePropertyChanged(nameof(Value));
			}
		}

		/// <summary>
		/// Only sends the stop message and changes no state here. It is enabled only while
		/// CanStopMeasure is true, which HandleErrorMessage sets when there is no error and
		/// HandleLiveReading clears.
		/// </summary>
		public IRelayCommand StopMeasureCommand => AddCommand(() =>
		{
			MessagingCenterHelper.Send(this, MessagingConstants.StopAdhesionMeasurementMessage);
		}, () => IsProcessingInput && CanStopMeasure)
		.DependsOn(() => CanStopMeasure);

		protected override async Task Activated()
		{
			await base.Activated();

			// Attribute is re-read each time the page becomes active. It stays blank until a live
			// reading has made attribute setting possible.
			Attribute = CanSetAttribute ? Reading.AttributeString : "";
		}

		protected override async Task Closed()
		{
			// The abandon message goes out on every close, including after a completed and saved
			// measurement.
			MessagingCenterHelper.Send(this, MessagingConstants.AbandonAdhesionMeasurementMessage);
			MessagingCenterHelper.Unsubscribe<string>(this, MessagingConstants.InvalidAdhesionStateMessage);
			MessagingCenterHelper.Unsubscribe<Gauge510PlotData>(this, MessagingConstants.AdhesionPlotDataMessage);
			MessagingCenterHelper.Unsubscribe<Gauge510LiveReading>(this, MessagingConstants.AdhesionReadingMessage);
			MessagingCenterHelper.Unsubscribe<bool>(this, MessagingConstants.ShouldSaveAdhesionMeasurementQuestionMessage);
			await base.Closed();
		}

		/// <summary>
		/// The message's values are always copied into Reading, but only a reading with SaveReading
		/// set gets a time, an optional position, and a place in the batch. The display fields
		/// update in both cases. Stop is disabled, and the busy state set by
		/// HandleShouldSaveQuestion is cleared.
		/// </summary>
		protected virtual void HandleLiveReading(object gauge, Gauge510LiveReading liveReading)
		{
			liveReading.SaveToReading(Reading);

			if (liveReading.SaveReading)
			{
				Reading.Time = DateTime.Now;
				Reading.HasTime = true;
				if (_settingsService.GPSTagLiveReadings)
				{
					Reading.Longitude = _geoLocator.Position.Longitude;
					Reading.Latitude = _geoLocator.Position.Latitude;
				}

				Reading.Batch.AddReading(Reading, true);
				Reading.Batch.UpdateColumnsForReading(Reading);
			}

			Value = Reading.ToDisplayString(0);
			PullChartModel = Reading.GetPullChartModel();
			Attribute = Reading.AttributeString;
			// Attribute setting needs a batch with a non-zero Layers value and a reading whose
			// IsPopped is true.
			CanSetAttribute = Reading.Batch.Layers != 0 && Reading.IsPopped;
			CanStopMeasure = false;

			ShowBusy = false;
		}

		/// <summary>
		/// With points {1.2, 3.5, 2.0}, Value shows 3.5 formatted in column 0's units. An empty
		/// array leaves Value unchanged but still replaces the plot points and redraws the chart.
		/// </summary>
		protected virtual void HandlePlotData(object gauge, Gauge510PlotData liveReading)
		{
			if (liveReading.PlotPoints.Length > 0)
			{
				Value = Reading.Batch.GetColumn(0).GetUnits().ToDisplayString(liveReading.PlotPoints.Max(x => x));
			}

			Reading.SetPlotPoints(liveReading.PlotPoints);

			PullChartModel = Reading.GetPullChartModel(true);
		}

		protected override async Task Opened()
		{
			await base.Opened();

			// The reading rate is forced to Twenty for every live measurement before it starts.
			Reading.ReadingRate = AdhesionBatchReadingRate.Twenty;

			// All subscriptions come before the start message, so a reply sent in response to it
			// has a handler in place.
			MessagingCenterHelper.Subscribe<Gauge510PlotData>(this, MessagingConstants.AdhesionPlotDataMessage, HandlePlotData);
			MessagingCenterHelper.Subscribe<Gauge510LiveReading>(this, MessagingConstants.AdhesionReadingMessage, HandleLiveReading);
			MessagingCenterHelper.Subscribe<bool>(this, MessagingConstants.ShouldSaveAdhesionMeasurementQuestionMessage, HandleShouldSaveQuestion);
			MessagingCenterHelper.Subscribe<string>(this, MessagingConstants.InvalidAdhesionStateMessage, HandleErrorMessage);

			// The low limit flag and value come from column 0's "LowLimit" entry. The doubles are
			// cast to float for the setup.
			MessagingCenterHelper.Send(this, MessagingConstants.StartAdhesionMeasurementMessage,
			                           new Gauge510Setup(Reading.Batch.GetLimitEnabled(0, "LowLimit"),
			                                             (float)Reading.Batch.GetLimitValue(0, "LowLimit"),
			                                             (float)Reading.Batch.TargetRate,
			                                             (float)Reading.Batch.HoldTime,
			                                             Reading.Batch.DollySize,
			                                             Reading.Batch.PullToMax));

			Unit = Reading.Batch.GetColumn(0).GetUnits().DisplayUnit.ShortName;
			PullChartModel = Reading.GetPullChartModel();
		}

		private void HandleErrorMessage(object arg1, string error)
		{
			Error = error;
			// Any non-empty error disables stop, and a null or empty one enables it again.
			CanStopMeasure = string.IsNullOrEmpty(Error);
		}

		/// <summary>
		/// When question is true, a yes/no alert is shown, the answer is sent back, and busy is
		/// raised until the next live reading clears it. If the alert is cancelled, no answer is
		/// sent but busy is still raised. When question is false, any open alert is cancelled.
		/// </summary>
		private async void HandleShouldSaveQuestion(Object gauge, Boolean question)
		{
			if (question)
			{
				try
				{
					var save = await CoreMethods.DisplayAlert(AppResources.Save, AppResources.SaveReading, AppResources.Yes, AppResources.No);
					MessagingCenterHelper.Send(this, MessagingConstants.ShouldSaveAdhesionMeasurementAnswerMessage, save);
				}
				catch (TaskCanceledException)
				{ }

				ShowBusy = true;
			}
			else
			{
				CoreMethods.CancelAlert();
			}
		}
	}
}
