/*
 * These tests drive the running app against a simulated 7410 over Bluetooth LE. A scan finds the
 * device, its manufacturer id picks the gauge type, and the main menu's picker connects it. The
 * live tab of a batch tied to serial "123" then shows the notified reading, and manual log saves
 * it. All tests share the app's container and the gauge service's connected gauges. Connect reuses
 * a gauge that is already connected, so the tests don't depend on their order.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.Model;
using TalriZa.PageModels;
using TalriZa.Services;
using TalriZa.Services.Gauges;
using Xamarin.Forms;
using Xunit;

namespace TalriZa.Tests
{
    /// <summary>
    /// The simulated 7410 in range, picked in the Bluetooth LE picker from the main menu.
    /// </summary>
    public class BleTests
    {
        /// <summary>
        /// Resolves anew from the running app's FreshIOC container on each call.
        /// </summary>
        private static T Service<T>() where T : class => FreshIOC.Container.Resolve<T>();

        /// <summary>
        /// Keyed by the same description that the scan test asserts the discovered device
        /// advertises.
        /// </summary>
        private static GaugeSimulation.SimulatedGauge Simulated => GaugeSimulation.SimulatedGauges.Current["-CME5-123"];

        /// <summary>
        /// Null when no 7410 is connected; SingleOrDefault throws if two are.
        /// </summary>
        private static Gauge7410 Connected() => Service<IGaugeService>().Gauges.OfType<Gauge7410>().SingleOrDefault();

        private static async Task<Gauge7410> Connect()
        {
            // Skips the picker when an earlier test left the gauge connected.
            if (Connected() == null)
            {
                await AppHost.Run(((MainMenuPageModel)AppHost.MainMenu).BluetoothFiveCommand);
                var picker = await AppHost.Top<BluetoothLEPickerPageModel>();
                await AppHost.Until(() => picker.Devices.Any());
                // Single throws unless exactly one listed device carries this description.
                picker.SelectedDevice = picker.Devices.Single(d => d.CustomDescription == "Galtadex 7410 123");
                // Waits up to three times and stops as soon as the gauge appears; if it never
                // does, Connect returns null and the caller's assertions fail.
                for (var i = 0; i < 3 && Connected() == null; i++)
                    await AppHost.Until(() => Connected() != null);
            }
            return Connected();
        }

        /// <summary>
        /// A concrete-moisture batch of the 7410 open on its live tab.
        /// </summary>
        private static async Task<ConcreteMoistureBatchLiveReadingPageModel> OpenLiveTab(string name)
        {
            var models = Service<IModelService>();
            var batch = models.GetBatch<ConcreteMoistureBatch>(models.GetProject("Moisture"), name);
            // Ties the batch to the simulated gauge's serial, and must be synced before the viewer
            // opens the file.
            batch.GaugeId = "123";
            models.SyncBatch(batch);
            // Reindexes so the viewer finds the freshly written .el19 file.
            Service<IIndexingService>().UpdateFolder("Data", true);
            await Service<IIndexingService>().OpenViewer(AppHost.MainMenu.CoreMethods, Path.Combine("Data", "Moisture", name + ".el19"));
            // The viewer opens as a tabbed page, so this waits until the top page sits inside one.
            await AppHost.Until(() => AppHost.TopPage().Parent is TabbedPage);
            var tabs = (TabbedPage)AppHost.TopPage().Parent;
            tabs.CurrentPage = tabs.Children.First(p => p.BindingContext is ConcreteMoistureBatchLiveReadingPageModel);
            // Gives the tab switch 100 ms before its binding context is read.
            await Task.Delay(100);
            return (ConcreteMoistureBatchLiveReadingPageModel)tabs.CurrentPage.BindingContext;
        }

        [Fact]
        public Task ScanFindsThe7410ByManufacturerIdAndItsGaugeTypeOpensIt() => MainThread.Run(async () =>
        {
            var scanner = Service<IBluetoothLEService>();
            scanner.StartLEDiscovery();
            await AppHost.Until(() => scanner.DiscoveredLEDevices.Any());
            scanner.StopLEDiscovery();
            var device = scanner.DiscoveredLEDevices.Single();
            Assert.Equal("-CME5-123", device.Description);
            Assert.Equal(1450u, device.ManufactuerId);
            Assert.IsType<GaugeType7410>(Service<IGaugeTypeService>().FindFirstGaugeType("unnamed", device.ManufactuerId));

            var gauge = await Connect();
            Assert.NotNull(gauge);
            Assert.Equal("123", gauge.SerialNumber);
            Assert.Contains(Service<IBluetoothService>().Connected, d => d is BluetoothLEDeviceInfo le && le.Session.IsConnected);
        });

        [Fact]
        public Task NotifiedPacketIsTheReadingAndManualLogSavesIt() => MainThread.Run(async () =>
        {
            await Connect();
            var live = await OpenLiveTab("Slab");
            // Manual log stays disabled until a reading has arrived.
            Assert.False(live.ManualLogCommand.CanExecute(null));

            var packet = GaugeSimulation.Moisture7410.Packet(6.5);
            // Converts the packet's first byte to one decimal; for example, a byte of 300 gives
            // (82 × 0.02752293578 + 6) × 10 ≈ 82.57, which rounds to 83, giving 8.3.
            var expected = Math.Round(((packet[0] - 218) * 0.02752293578 + 6) * 10) / 10;
            Simulated.Take(6.5);
            await AppHost.Until(() => !string.IsNullOrEmpty(live.Reading));
            // Parsed with the current culture, the same one the displayed reading is formatted in;
            // compared to three decimals.
            Assert.Equal(expected, double.Parse(live.Reading, System.Globalization.CultureInfo.CurrentCulture), 3);

            // Tapped at once in the live tab's menu; the statistics count the saved reading.
            ((IMenuItemController)((Page)live.CurrentPage).ToolbarItems.Single(i => i.Text == TalriZa.Portable.AppResources.ManualLog)).Activate();
            // Waits for the saved reading to show in the included count before checking its value.
            await AppHost.Until(() => live.BatchStatistics.GetBatchColumnStatistics(0).IncludedCount == 1);
            Assert.Equal(expected, live.Batch.GetIncludedReading(0)[0], 3);
            Assert.Equal(1, live.BatchStatistics.GetBatchColumnStatistics(0).IncludedCount);
        });

        [Fact]
        public Task ManualLogRefusesWhileNoGaugeIsConnected() => MainThread.Run(async () =>
        {
            var gauge = await Connect();
            Service<IBluetoothService>().Disconnect(gauge.BluetoothDevice);
            // The gauge service drops the gauge only after the disconnect completes, so this waits
            // for that.
            await AppHost.Until(() => Connected() == null);
            Assert.Null(Connected());

            var live = await OpenLiveTab("Wall");
            Assert.False(live.GaugeConnected);
            Assert.False(live.ManualLogCommand.CanExecute(null));
        });
    }
}
