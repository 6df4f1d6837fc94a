/*
 * Hosts a new live adhesion measurement and guards its back button. Until any adhesion reading
 * message arrives, back asks whether to abandon and, on yes, pops the whole modal navigation
 * service. After one arrives, back falls through to the base behaviour. The subscription that sets
 * the flag is removed on close.
 */
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.Portable;
using TalriZa.Services;

namespace TalriZa.PageModels
{
	public class AdhesionBatchNewLiveReadingPageModel : BatchReadingPageModel<AdhesionBatchReading>
	{
		bool _measurementComplete = false;

		public AdhesionBatchNewLiveReadingPageModel()
		{ }

		public IRelayCommand DoneCommand => AddAsyncCommand(async () =>
		{
			await CoreMethods.PopPageModel(true);
		}, () => IsProcessingInput);

		protected override async Task Closed()
		{
			MessagingCenterHelper.Unsubscribe<Gauge510LiveReading>(this, MessagingConstants.AdhesionReadingMessage);
			await base.Closed();
		}

		protected override async Task Opened()
		{
			await base.Opened();

			MessagingCenterHelper.Subscribe<Gauge510LiveReading>(this,
			                                                     MessagingConstants.AdhesionReadingMessage,
			                                                     (x, y) => _measurementComplete = true);
		}

		protected override async void ViewBackButtonPressed(object sender, FreshBackButtonPressedEventArgs e)
		{
			if (!_measurementComplete)
			{
				// Handled is set before the await, so the default back navigation is stopped even
				// while the alert is open.
				e.Handled = true;

				if (await CoreMethods.DisplayAlert(AppResources.Abandon, AppResources.AbandonMeasurement, AppResources.Yes, AppResources.No))
				{
					await CoreMethods.PopModalNavigationService();
				}
			}
			else
			{
				base.ViewBackButtonPressed(sender, e);
			}
		}
	}
}
