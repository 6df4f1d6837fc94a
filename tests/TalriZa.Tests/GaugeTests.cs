using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.Model;
using TalriZa.PageModels;
using TalriZa.Portable;
using TalriZa.Services;
using Xamarin.Forms;
using Xunit;

namespace TalriZa.Tests
{
    /// <summary>
    /// The simulated 500 and 510 in range, connected from the main menu through the Bluetooth picker.
    /// </summary>
    public class GaugeTests
    {
        private static T Service<T>() where T : class => FreshIOC.Container.Resolve<T>();

        private static async Task<T> Connect<T>(string name = "E-500-123456") where T : class, IGauge
        {
            var gauge = (T)await GaugeFamilyTests.Connect(name);
            await AppHost.Until(() => gauge.SupportsBatching);
            return gauge;
        }

        private static Task<Gauge500> Connect() => Connect<Gauge500>();

        /// <summary>
        /// A new batch of the gauge in the project, opened as the batches page does, on its tab of T.
        /// </summary>
        private static async Task<T> OpenTab<TBatch, T>(string project, string name, string gaugeId) where TBatch : Batch where T : class
        {
            var models = Service<IModelService>();
            var batch = models.GetBatch<TBatch>(models.GetProject(project), name);
            batch.GaugeId = gaugeId;
            models.SyncBatch(batch);
            Service<IIndexingService>().UpdateFolder("Data", true);
            await Service<IIndexingService>().OpenViewer(AppHost.MainMenu.CoreMethods, Path.GetRelativePath(Service<IIndexingService>().IndexedRoot, batch.SqliteFilePath));
            await AppHost.Until(() => AppHost.TopPage().Parent is TabbedPage);
            var tabs = (TabbedPage)AppHost.TopPage().Parent;
            tabs.CurrentPage = tabs.Children.First(p => p.BindingContext is T);
            return (T)tabs.CurrentPage.BindingContext;
        }

        /// <summary>
        /// The gauge takes the live readings one by one, each once the batch holds the one before.
        /// </summary>
        private static async Task Take(string gauge, Batch batch, params double[] values)
        {
            foreach (var value in values)
            {
                var count = batch.IncludedCount;
                GaugeSimulation.SimulatedGauges.Current[gauge].Take(value);
                await AppHost.Until(() => batch.IncludedCount == count + 1);
            }
        }

        [Fact]
        public Task ConnectedGaugeIsListedAndLeavesWhenItGoesAway() => MainThread.Run(async () =>
        {
            var gauge = await Connect();
            Assert.Equal("123456", gauge.SerialNumber);
            Assert.IsType<GaugeType500>(gauge.GaugeType);

            // The main menu shows it as a tile whose download button offers the projects to download into.
            var grid = (RepeaterView)((Page)((NavigationPage)Application.Current.MainPage).RootPage).FindByName("GaugeGrid");
            await AppHost.Until(() => grid.Children.Count > 0);
            var tile = grid.Children.Select(c => (StackLayout)((MycoContainer)c).Content).Single(t => t.Children.OfType<MycoLabel>().Any(l => l.Text == "123456"));
            var download = tile.Children.OfType<MycoImageButton>().Single(b => (b.Source as FileImageSource)?.File == "download.png");
            download.Command.Execute(download.CommandParameter);
            await AppHost.Top<ProjectsPageModel>();
            await AppHost.Home();

            GaugeSimulation.SimulatedGauges.Current["E-500-123456"].Drop();
            await AppHost.Until(() => !Service<IGaugeService>().Gauges.Any(g => g.GaugeType is GaugeType500));
            Assert.DoesNotContain(Service<IGaugeService>().Gauges, g => g.GaugeType is GaugeType500);
            GaugeSimulation.SimulatedGauges.Current["E-500-123456"].ComeBack();
        });

        /// <summary>
        /// The gauge's new-batch page, as its batch type's creator pushes it, saves the batch of the
        /// trimmed name in the project, made by that gauge.
        /// </summary>
        [Fact]
        public Task NewBatchPageSavesTheNamedBatchOfItsGauge() => MainThread.Run(async () =>
        {
            var gauge = await Connect();
            var project = Service<IModelService>().GetProject("NewBatches");
            await new DryFilmThicknessBatchGui().AppendCreator(AppHost.MainMenu, project, "", gauge);
            var page = await AppHost.Top<DryFilmThicknessBatchNewBatchPageModel>();
            await AppHost.Until(() => page.CollectNames.Count > 0);
            page.BatchName = "Deck 3 ";
            await AppHost.Run(page.DoneCommand);
            await AppHost.Until(() => page.Batch != null && File.Exists(page.Batch.SqliteFilePath));
            await AppHost.Home();

            Assert.Equal("Deck 3", Path.GetFileNameWithoutExtension(page.Batch.SqliteFilePath));
            Assert.True(File.Exists(page.Batch.SqliteFilePath));
            Assert.Equal("123456", Service<IModelService>().GetBatch<DryFilmThicknessBatch>(project, "Deck 3").GaugeId);
        });

        /// <summary>
        /// The new-batch page takes no blank name, nor one of spaces only: its save item is off.
        /// </summary>
        [Fact]
        public Task NewBatchPageRefusesABlankName() => MainThread.Run(async () =>
        {
            var gauge = await Connect();
            await new DryFilmThicknessBatchGui().AppendCreator(AppHost.MainMenu, Service<IModelService>().GetProject("NewBatches"), "", gauge);
            var page = await AppHost.Top<DryFilmThicknessBatchNewBatchPageModel>();
            await AppHost.Until(() => page.CollectNames.Count > 0);
            var save = AppHost.TopPage().ToolbarItems.Single(t => t.Command == page.DoneCommand);
            page.BatchName = "Deck 4";
            Assert.True(save.IsEnabled);
            foreach (var name in new[] { "", "   " })
            {
                page.BatchName = name;
                Assert.False(save.IsEnabled);
                Assert.True(page.BatchNameInvalid);
            }
            await AppHost.Home();
        });

        /// <summary>
        /// A fixed batch of 3 keeps its layout with BinaryFormatter, which the runtime settings of the
        /// programs that run the app (these tests', as the host's) allow: it is made, takes its live
        /// readings and reads back with them.
        /// </summary>
        [Fact]
        public Task FixedSizeLiveBatchIsSavedAndReadBack() => MainThread.Run(async () =>
        {
            var gauge = await Connect();
            var models = Service<IModelService>();
            var project = models.GetProject("Fixed");
            await new DryFilmThicknessBatchGui().AppendCreator(AppHost.MainMenu, project, "", gauge);
            var page = await AppHost.Top<DryFilmThicknessBatchNewBatchPageModel>();
            await AppHost.Until(() => page.FixedNames.Count > 3);
            page.BatchName = "Rail";
            page.SubViewType = 2;
            page.SelectedFixedIndex = 3;
            await AppHost.Run(page.DoneCommand);
            var viewer = await AppHost.Top<BatchDetailsPageModel<DryFilmThicknessBatch>>();
            foreach (var value in new[] { 110.0, 130, 150 })
            {
                var count = viewer.Batch.IncludedCount;
                GaugeSimulation.SimulatedGauges.Current["E-500-123456"].Take(value);
                await AppHost.Until(() => viewer.Batch.IncludedCount == count + 1);
            }
            await Task.Delay(300);
            await AppHost.Home();

            var saved = models.GetBatch<DryFilmThicknessBatch>(project, "Rail");
            Assert.Equal(3, saved.CollectState.ReadingCount);
            Assert.Equal(new[] { 110.0, 130, 150 }, Enumerable.Range(0, saved.IncludedCount).Select(i => Math.Round(saved.GetIncludedReading(i)[0], 1)));
        });

        [Fact]
        public Task StoredBatchesDownloadIntoBatchFilesWithTheirReadings() => MainThread.Run(async () =>
        {
            var gauge = await Connect();
            var project = Service<IModelService>().GetProject("Downloaded");

            await Task.Run(() =>
            {
                gauge.StartBatching();
                var batches = gauge.GetBatches();
                gauge.DownloadBatchesTo(batches, project, "");
                gauge.EndBatching();
            });

            var deck = Service<IModelService>().GetBatch<DryFilmThicknessBatch>(project, "DECK01");
            Assert.Equal(3, deck.RowCount);
            Assert.Equal(2, deck.IncludedCount);
            Assert.Equal(new[] { 120.0, 140 }, Enumerable.Range(0, deck.IncludedCount).Select(i => Math.Round(deck.GetIncludedReading(i)[0], 1)));
            Assert.True(deck.GetLimitEnabled(0, Batch.HighLimit));
            Assert.False(deck.GetLimitEnabled(0, Batch.Nominal));
            Assert.Equal(1, Service<IModelService>().GetBatch<DryFilmThicknessBatch>(project, "HULL").RowCount);
        });

        /// <summary>
        /// A batch that the gauge split in two parts downloads as one batch of both parts, made when the gauge began it.
        /// </summary>
        [Fact]
        public Task SplitBatchDownloadsWithTheTimeTheGaugeBeganIt() => MainThread.Run(async () =>
        {
            var begun = new DateTime(2024, 5, 1, 9, 0, 0);
            Assert.Equal(begun, (await DownloadSplit<DryFilmThicknessBatch>("E-500-123456")).CreatedDate);
            Assert.Equal(begun, (await DownloadSplit<AdhesionBatch>("E-510-444444")).CreatedDate);
            Assert.Equal(begun, (await DownloadSplit<AppearanceBatch>("E-480-100008")).CreatedDate);
        });

        /// <summary>
        /// The gauge's batch SPLIT, downloaded into a project of its own.
        /// </summary>
        private static async Task<T> DownloadSplit<T>(string name) where T : Batch
        {
            var gauge = await Connect<IGauge>(name);
            var project = Service<IModelService>().GetProject("Split " + gauge.SerialNumber);
            await Task.Run(() =>
            {
                gauge.StartBatching();
                gauge.DownloadBatchesTo(gauge.GetBatches().Where(b => b.Name == "SPLIT").ToList(), project, "");
                gauge.EndBatching();
            });

            var batch = Service<IModelService>().GetBatch<T>(project, "SPLIT");
            Assert.Equal(2, batch.RowCount);
            return batch;
        }

        [Fact]
        public Task LiveReadingsLandInTheOpenBatchWithItsStatistics() => MainThread.Run(async () =>
        {
            await Connect();
            var viewer = await OpenTab<DryFilmThicknessBatch, BatchDetailsPageModel<DryFilmThicknessBatch>>("Live", "Deck", "123456");

            await Take("E-500-123456", viewer.Batch, 110, 130, 150);
            await Task.Delay(300);

            var statistics = viewer.BatchStatistics.GetBatchColumnStatistics(0);
            Assert.Equal(3, statistics.IncludedCount);
            Assert.Equal(130, statistics.Mean, 3);
            Assert.Equal(150, statistics.Maximum, 3);
            await AppHost.Home();
            Assert.Equal(3, Service<IModelService>().GetBatch<DryFilmThicknessBatch>(viewer.Batch.Project, "Deck").IncludedCount);
        });

        [Fact]
        public Task DeletingTheLastLiveReadingRemovesItFromTheBatch() => MainThread.Run(async () =>
        {
            await Connect();
            var live = await OpenTab<DryFilmThicknessBatch, DryFilmThicknessBatchLiveReadingPageModel>("Live", "Trim", "123456");

            await Take("E-500-123456", live.Batch, 110, 130, 150);
            await Task.Delay(300);
            Assert.Equal(3, live.Batch.RowCount);

            AppHost.Answers[AppResources.Delete] = AppResources.Yes;
            try
            {
                // Tapped at once in the live tab's menu, as the readings have arrived.
                ((IMenuItemController)((Page)live.CurrentPage).ToolbarItems.Single(i => i.Text == AppResources.DeleteLastReading)).Activate();
                await AppHost.Until(() => live.Batch.RowCount == 2);
                await Task.Delay(300);
            }
            finally
            {
                AppHost.Answers.Remove(AppResources.Delete);
            }

            Assert.Equal(2, live.Batch.RowCount);
            Assert.Equal(new[] { 110.0, 130 }, Enumerable.Range(0, live.Batch.IncludedCount).Select(i => Math.Round(live.Batch.GetIncludedReading(i)[0], 1)));
            var statistics = live.BatchStatistics.GetBatchColumnStatistics(0);
            Assert.Equal(2, statistics.IncludedCount);
            Assert.Equal(120, statistics.Mean, 3);
            Assert.Equal(130, statistics.Maximum, 3);
            await AppHost.Home();
            Assert.Equal(2, Service<IModelService>().GetBatch<DryFilmThicknessBatch>(live.Batch.Project, "Trim").IncludedCount);
        });

        /// <summary>
        /// The live tab of a batch whose viewer is of its own batch type (conductivity) shows the statistics of the
        /// readings as they arrive.
        /// </summary>
        [Fact]
        public Task LiveReadingsRefreshTheStatisticsOfAConductivityBatch() => MainThread.Run(async () =>
        {
            var gauge = await Connect<Gauge130MK2>("E-130-777777");
            var live = await OpenTab<ConductivityBatch, ConductivityBatchLiveReadingPageModel>("Conductivity", "Tank", gauge.SerialNumber);

            await Take("E-130-777777", live.Batch, 20, 40);
            string Count() => live.Statistics[0].Single(s => s.Id == BatchColumnStatistics.ReadingCountId).Value;
            await AppHost.Until(() => Count() == "2");

            Assert.Equal("2", Count());
            Assert.Equal(2, live.BatchStatistics.GetBatchColumnStatistics(0).IncludedCount);
            await AppHost.Home();
        });

        /// <summary>
        /// The simulated 130 MK2 starts in conductivity (CD) mode; opening a surface-cleanliness batch of it asks for
        /// its status, offers to change its settings, and on Yes the gauge is set to surface cleanliness (SC).
        /// </summary>
        [Fact]
        public Task Gauge130CleanlinessModeIsCheckedBeforeASurfaceCleanlinessBatch() => MainThread.Run(async () =>
        {
            var gauge = await Connect<Gauge130MK2>("E-130-777777");
            Assert.Equal("777777", gauge.SerialNumber);
            var statuses = new System.Collections.Generic.List<Gauge130MK2GaugeStatus>();
            var subscriber = new object();
            TalriZa.Helpers.MessagingCenterHelper.Subscribe<Gauge130MK2GaugeStatus>(subscriber, "GaugeStatusMessage", (s, status) => statuses.Add(status));
            try
            {
                AppHost.Answers["Change gauge settings"] = "Yes";
                await OpenTab<SurfaceCleanlinessBatch, SurfaceCleanlinessBatchLiveReadingPageModel>("Cleanliness", "Plate", gauge.SerialNumber);

                await AppHost.Until(() => statuses.Any(s => s.MeasurementMode == Gauge130MK2MeasurementMode.CD));
                await AppHost.Until(() => statuses.Any(s => s.MeasurementMode == Gauge130MK2MeasurementMode.SC));
                Assert.Equal(Gauge130MK2MeasurementMode.CD, statuses.First().MeasurementMode);
                var set = statuses.Last();
                Assert.Equal(Gauge130MK2MeasurementMode.SC, set.MeasurementMode);
                // The simulated gauge is of the Top build: only the Profiler build takes the batch's cleanliness mode
                // and profile correction, so it is set to Normal and None.
                Assert.Equal(SurfaceCleanlinessBatchMode.Normal, set.CleanlinessMode);
                Assert.Equal(SurfaceCleanlinessBatchProfileCorrection.None, set.ProfileCorrection);
            }
            finally
            {
                TalriZa.Helpers.MessagingCenterHelper.Unsubscribe<Gauge130MK2GaugeStatus>(subscriber, "GaugeStatusMessage");
            }
            await AppHost.Home();
        });

        /// <summary>
        /// MablethorpeRawComms discards a SOH frame that ends (ETB) before its body (STX) and still takes the next one.
        /// </summary>
        [Fact]
        public void MablethorpeFrameWithoutABodyIsDiscarded()
        {
            var session = new FakeSession();
            var comms = new MablethorpeRawComms(session);
            var received = new System.Collections.Generic.List<byte[]>();
            var linked = 0;
            comms.DataRx += (s, e) => received.Add(e.Data);
            comms.LinkConnected += (s, e) => linked++;

            Assert.True(comms.Link(0, MablethorpeProtocols.Batch));
            session.Feed(0x1C, 0x06, 0x17);
            for (var i = 0; i < 10; i++)
                comms.Process();
            Assert.Equal(1, linked);

            // SOH, sequence, data bytes, ETB: no STX, so no body (it would otherwise make a one-byte message).
            session.Feed(0x1C, 0x01, 0x30, (byte)'x', (byte)'y', 0x17);
            comms.Process();
            Assert.Empty(received);

            // SOH, sequence, STX, payload, ETB.
            session.Feed(0x1C, 0x01, 0x31, 0x02, (byte)'h', (byte)'i', 0x17);
            comms.Process();
            Assert.Single(received);
            Assert.Equal(new[] { (byte)'h', (byte)'i' }, received[0]);
        }

        /// <summary>
        /// MablethorpeRawComms gives the payload of a frame whose body ends with ETX before its ETB without the ETX.
        /// </summary>
        [Fact]
        public void MablethorpeFrameEndingItsBodyWithEtxGivesThePayloadAlone()
        {
            var session = new FakeSession();
            var comms = new MablethorpeRawComms(session);
            var received = new System.Collections.Generic.List<byte[]>();
            comms.DataRx += (s, e) => received.Add(e.Data);
            Assert.True(comms.Link(0, MablethorpeProtocols.Batch));
            session.Feed(0x1C, 0x06, 0x17);
            for (var i = 0; i < 10; i++)
                comms.Process();

            // SOH, sequence, STX, payload, ETX, ETB.
            session.Feed(0x1C, 0x01, 0x30, 0x02, (byte)'h', (byte)'i', 0x03, 0x17);
            comms.Process();
            Assert.Equal(new[] { (byte)'h', (byte)'i' }, Assert.Single(received));
        }

        /// <summary>
        /// The simulated 510's adhesion batch open on its live tab, whose Measure item is tapped once the gauge's
        /// status has come; the settings the gauge is asked to take are taken.
        /// </summary>
        private static async Task<AdhesionBatchLiveReadingPageModel> Measure(string name)
        {
            var gauge = await Connect<Gauge510>("E-510-444444");
            Assert.Equal("444444", gauge.SerialNumber);
            var live = await OpenTab<AdhesionBatch, AdhesionBatchLiveReadingPageModel>("Adhesion", name, gauge.SerialNumber);
            var measure = ((Page)live.CurrentPage).ToolbarItems.Single(i => i.Text == "Measure");
            await AppHost.Until(() => measure.IsEnabled);
            AppHost.Answers["Change gauge settings"] = "Yes";
            ((IMenuItemController)measure).Activate();
            return live;
        }

        /// <summary>
        /// Waits (at most twenty seconds) for the pull's reading in the batch.
        /// </summary>
        private static async Task PullSaved(Batch batch)
        {
            for (var i = 0; i < 4 && batch.IncludedCount == 0; i++)
                await AppHost.Until(() => batch.IncludedCount == 1);
        }

        /// <summary>
        /// A pull-off measurement of the simulated 510 from the adhesion batch's live tab saves its pressure and plot points.
        /// </summary>
        [Fact]
        public Task Gauge510MeasurementSavesAnAdhesionReadingWithPressureAndPlotPoints() => MainThread.Run(async () =>
        {
            AppHost.Answers["Save"] = "Yes";
            AdhesionBatchLiveReadingPageModel live;
            try
            {
                live = await Measure("Pulls");
                await PullSaved(live.Batch);
            }
            finally
            {
                AppHost.Answers.Remove("Save");
            }

            var reading = (AdhesionBatchReading)live.Batch.GetIncludedReading(0);
            Assert.Equal(3.5, reading.Pressure, 3);
            Assert.Equal(20, reading.NumberOfPoints);
            Assert.Equal(3.5, reading.GetPlotPoint(reading.NumberOfPoints - 1), 3);
            Assert.Equal(3.5 / 20, reading.GetPlotPoint(0), 3);
            await AppHost.Home();
        });

        /// <summary>
        /// A pull that the 510 accepts on its own keys while the app asks whether to save it is saved, and the
        /// app's question goes.
        /// </summary>
        [Fact]
        public Task Gauge510PullAcceptedOnTheGaugeIsSaved() => MainThread.Run(async () =>
        {
            var live = await Measure("Accepted");
            await PullSaved(live.Batch);

            Assert.Equal(1, live.Batch.IncludedCount);
            Assert.DoesNotContain(Android.App.Dialog.Showing, d => d.Title.StartsWith(AppResources.Save));
            await AppHost.Home();
        });
    }
}
