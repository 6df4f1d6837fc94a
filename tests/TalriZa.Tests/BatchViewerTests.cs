/*
 * Facts on the tabbed batch viewer: each saves a DryFilmThicknessBatch named Deck through
 * IModelService, in a project named after the fact so no two share a file, brings the index up to
 * date, and opens the batch with IIndexingService.OpenViewer from the main menu's CoreMethods. The
 * fact then works the tabs' page models and checks either the viewer itself or the batch read back
 * from disk with Reload. Each ends with AppHost.Home, which closes the viewer, so the next fact
 * starts at the main menu. Checks of what closing saves wait 300 ms after Home first.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Galtadex.Mobile;
using OxyPlot.Series;
using TalriZa.Model;
using TalriZa.PageModels;
using TalriZa.Services;
using Xamarin.Forms;
using Xunit;

namespace TalriZa.Tests
{
    /// <summary>
    /// A dry film thickness batch opened from its file in the tabbed viewer its BatchGui builds.
    /// </summary>
    public class BatchViewerTests
    {
        private static T Service<T>() where T : class => FreshIOC.Container.Resolve<T>();

        /// <summary>
        /// Saves a batch with the readings in a project of its own and opens it as the batches page does.
        /// </summary>
        private static Task<TabbedPage> Open(string name, params double[] readings) =>
            Open(name, readings.Select(value => new[] { value, double.NaN, double.NaN }).ToArray());

        /// <summary>
        /// The same with readings of each column: thickness, minimum and maximum.
        /// </summary>
        private static async Task<TabbedPage> Open(string name, double[][] readings)
        {
            var models = Service<IModelService>();
            var project = models.GetProject(name);
            var batch = models.GetBatch<DryFilmThicknessBatch>(project, "Deck");
            foreach (var row in readings)
                batch.AddReading(DateTime.Now, row, BatchReadingFlags.IncludeInStats);
            // The batch is synced before the index is updated, so the indexed folder already holds
            // Deck.el3 when the viewer is opened.
            models.SyncBatch(batch);
            Service<IIndexingService>().UpdateFolder("Data", true);

            await Service<IIndexingService>().OpenViewer(AppHost.MainMenu.CoreMethods, Path.Combine("Data", name, "Deck.el3"));
            // The viewer arrives a moment after OpenViewer returns; if it has not come within
            // Until's five seconds, the cast below fails.
            await AppHost.Until(() => AppHost.TopPage().Parent is TabbedPage);
            return (TabbedPage)AppHost.TopPage().Parent;
        }

        private static T Tab<T>(TabbedPage viewer) where T : class
        {
            // First throws when no tab carries a page model of type T.
            var page = viewer.Children.First(c => c.BindingContext is T);
            // Making the tab current shows it, as a tap on it would, before its page model is
            // handed back.
            viewer.CurrentPage = page;
            return (T)page.BindingContext;
        }

        /// <summary>
        /// Reads the batch afresh through the model service, from the project name and Deck, so a
        /// fact sees what was saved rather than the viewer's copy.
        /// </summary>
        private static DryFilmThicknessBatch Reload(string name) =>
            Service<IModelService>().GetBatch<DryFilmThicknessBatch>(Service<IModelService>().GetProject(name), "Deck");

        [Fact]
        public Task ViewerShowsTheTabsOfItsBatchGui() => MainThread.Run(async () =>
        {
            var viewer = await Open("Viewed", 100);

            // Ten tabs in this exact order; other facts rely on it, for example the readings tab
            // at index 1.
            Assert.Equal(new[] { typeof(DryFilmThicknessBatchLiveReadingPageModel), typeof(DryFilmThicknessBatchReadingsPageModel), typeof(DryFilmThicknessBatchDetailsPageModel),
                typeof(DryFilmThicknessBatchLimitsPageModel), typeof(BatchIndividualsChartPageModel), typeof(BatchHistogramChartPageModel), typeof(BatchLabelsPageModel),
                typeof(BatchNotePageModel), typeof(BatchPhotosPageModel), typeof(BatchMapPageModel) }, viewer.Children.Select(c => c.BindingContext.GetType()));
            // exactMatch false accepts any page model derived from BatchDetailsPageModel, so the
            // viewer opens on its details tab.
            Assert.IsType<BatchDetailsPageModel<DryFilmThicknessBatch>>(viewer.CurrentPage.BindingContext, exactMatch: false);
            await AppHost.Home();
        });

        [Fact]
        public Task ChangedLimitReMarksTheReadings() => MainThread.Run(async () =>
        {
            var viewer = await Open("Limited", 100, 150);
            var readings = Tab<DryFilmThicknessBatchReadingsPageModel>(viewer);
            // Readings is null until the tab has loaded, hence the null-conditional count.
            await AppHost.Until(() => readings.Readings?.Count == 2);
            // With no limit set, 150 has the default status.
            Assert.Equal(ReadingStatus.Default, ((BatchReadingItem)readings.Readings[1]).Status);

            // The limit is given as text; 120 puts 100 within and 150 above.
            Tab<DryFilmThicknessBatchLimitsPageModel>(viewer).Limits["THICKNESS"].HighLimit = "120";
            // Children[1] is the readings tab, by the order checked in
            // ViewerShowsTheTabsOfItsBatchGui; going back to it is what the wait below needs
            // before the statuses change.
            viewer.CurrentPage = viewer.Children[1];
            await AppHost.Until(() => ((BatchReadingItem)readings.Readings[1]).Status == ReadingStatus.AboveSpecification);

            Assert.Equal(ReadingStatus.WithinSpecification, ((BatchReadingItem)readings.Readings[0]).Status);
            Assert.Equal(ReadingStatus.AboveSpecification, ((BatchReadingItem)readings.Readings[1]).Status);
            await AppHost.Home();
        });

        [Fact]
        public Task ExcludedStatisticIsGoneFromTheReadingsTab() => MainThread.Run(async () =>
        {
            var viewer = await Open("Excluded", 100, 150);
            var readings = Tab<DryFilmThicknessBatchReadingsPageModel>(viewer);
            // Waits until the mean is among the readings tab's statistics, so the later check for
            // its absence means something.
            await AppHost.Until(() => readings.Statistics.Any(s => s.Id == BatchColumnStatistics.MeanId));

            await AppHost.Run(readings.SelectStatisticsCommand);
            var select = await AppHost.Top<BatchSelectStatisticsPageModel>();
            // Statistics.First() is the first group of the selection page; turning Mean off there
            // takes effect once the page is popped.
            select.Statistics.First().First(s => s.Id == BatchColumnStatistics.MeanId).On = false;
            await select.CoreMethods.PopPageModel();
            await AppHost.Until(() => readings.Statistics.All(s => s.Id != BatchColumnStatistics.MeanId));

            Assert.DoesNotContain(readings.Statistics, s => s.Id == BatchColumnStatistics.MeanId);
            // Only the mean goes: the maximum is still listed.
            Assert.Contains(readings.Statistics, s => s.Id == BatchColumnStatistics.MaximumId);
            Tab<DryFilmThicknessBatchReadingsPageModel>(viewer);
            await AppHost.Home();
        });

        [Fact]
        public Task NoteIsSavedWithTheBatchWhenTheViewerCloses() => MainThread.Run(async () =>
        {
            var viewer = await Open("Noted", 100);

            // The note is only set here; it must reach the file when Home closes the viewer.
            Tab<BatchNotePageModel>(viewer).Note = "Second coat after rain";
            await AppHost.Home();
            await Task.Delay(300);

            Assert.Equal("Second coat after rain", Reload("Noted").Note);
        });

        /// <summary>
        /// A reading opened from the readings tab takes a scanned barcode into its note, which is saved
        /// with the batch.
        /// </summary>
        [Fact]
        public Task ScannedBarcodeIsSavedInTheReadingsNote() => MainThread.Run(async () =>
        {
            var viewer = await Open("Scanned", 100);
            var readings = Tab<DryFilmThicknessBatchReadingsPageModel>(viewer);
            await AppHost.Until(() => readings.Readings?.Count == 1);
            // Runs the readings tab's info command for the only reading, which opens that
            // reading's own tabbed viewer.
            await AppHost.Run(readings.ReadingInfoCommand, readings.Readings[0]);
            await AppHost.Until(() => AppHost.TopPage().BindingContext is BatchReadingDetailsPageModel);
            var note = Tab<BatchReadingNotePageModel>((TabbedPage)AppHost.TopPage().Parent);
            note.Comment = "Bay 4";

            // Any activity the scan command starts answers with this text; reset in finally so
            // later facts start with no answer.
            Android.StandIn.ActivityAnswer = intent => "DECK-0042";
            try
            {
                await AppHost.Run(note.ScanCommand);
                // The scanned text is added to the comment typed above rather than replacing it.
                await AppHost.Until(() => note.Comment.EndsWith("DECK-0042"));
            }
            finally
            {
                Android.StandIn.ActivityAnswer = null;
            }
            await AppHost.Home();
            await Task.Delay(300);

            // The saved comment keeps Bay 4 and puts the barcode after a CRLF.
            Assert.Equal("Bay 4\r\nDECK-0042", Reload("Scanned").GetReading(0).Comment);
        });

        /// <summary>
        /// A batch name emptied on the details page is not taken when the viewer closes: the batch keeps its
        /// name and readings.
        /// </summary>
        [Fact]
        public Task EmptiedNameLeavesTheBatchAsItWas() => MainThread.Run(async () =>
        {
            var viewer = await Open("Unnamed", 100, 120);

            // An empty name must be dropped when the viewer closes.
            Tab<DryFilmThicknessBatchDetailsPageModel>(viewer).BatchName = "";
            await AppHost.Home();
            await Task.Delay(300);

            // The batch is still found under Deck, with both readings.
            Assert.Equal(2, Reload("Unnamed").RowCount);
        });

        /// <summary>
        /// A batch renamed only in letter case on the details page is moved to the file of its new name,
        /// with its readings.
        /// </summary>
        [Fact]
        public Task NameChangedOnlyInLetterCaseMovesTheFile() => MainThread.Run(async () =>
        {
            var viewer = await Open("Cased", 100, 120);
            // The project's folder under the indexed root, where the .el3 files are listed.
            var folder = Path.Combine(Service<IIndexingService>().IndexedRoot, "Data", "Cased");

            // Deck becomes DECK, a change of letter case only.
            Tab<DryFilmThicknessBatchDetailsPageModel>(viewer).BatchName = "DECK";
            await AppHost.Home();
            await AppHost.Until(() => File.Exists(Path.Combine(folder, "DECK.el3")));

            // Exactly one .el3 file, under the new spelling: the old Deck.el3 must be gone, not
            // kept beside it.
            Assert.Equal(new[] { "DECK.el3" }, Directory.GetFiles(folder, "*.el3").Select(Path.GetFileName));
            var models = Service<IModelService>();
            Assert.Equal(2, models.GetBatch<DryFilmThicknessBatch>(models.GetProject("Cased"), "DECK").RowCount);
        });

        /// <summary>
        /// A label set on the Labels tab is kept when the viewer is closed from that tab.
        /// </summary>
        [Fact]
        public Task LabelSetOnItsTabIsKeptWhenTheViewerClosesThere() => MainThread.Run(async () =>
        {
            var project = Service<IModelService>().GetProject("Labelled");
            // The project gets a Combined label Coat with the single choice Primer at index 0
            // before the batch is opened, so the Labels tab lists one label.
            project.SetBatchLabel(0, new ProjectBatchLabel("Coat", ProjectBatchLabelType.Combined, new[] { "Primer" }));
            Service<IModelService>().SyncProject(project);
            var viewer = await Open("Labelled", 100);
            var labels = Tab<BatchLabelsPageModel>(viewer);
            await AppHost.Until(() => labels.Labels.Count == 1);

            labels.Labels[0].Value = "Zinc rich";
            await AppHost.Home();
            await Task.Delay(300);

            // The value typed on the tab is saved into the batch under the label's name.
            Assert.Equal("Zinc rich", Reload("Labelled").GetLabel("Coat"));
        });

        /// <summary>
        /// The primary reading chosen on the live tab's setup page is the one the live tab then shows.
        /// </summary>
        [Fact]
        public Task ChosenPrimaryReadingShowsOnTheLiveTab() => MainThread.Run(async () =>
        {
            // One row: thickness 110, minimum 100, maximum 120.
            var viewer = await Open("Primary", new[] { new[] { 110.0, 100, 120 } });
            var live = Tab<DryFilmThicknessBatchLiveReadingPageModel>(viewer);
            await AppHost.Run(live.SelectReadingCommand);
            var setup = await AppHost.Top<BatchSecondaryReadingsPageModel>();
            // The second cell of the setup page's first table section holds the entry for the
            // primary reading; setting its text to Minimum chooses that column.
            var cell = (ViewCell)((TableView)((ContentPage)AppHost.TopPage()).Content).Root[0][1];
            ((StackLayout)cell.View).Children.OfType<FloatingLabelEntryEx>().Single().Text = TalriZa.Portable.AppResources.Minimum;
            await setup.CoreMethods.PopPageModel();
            await AppHost.Until(() => live.ReadingColumn == TalriZa.Portable.AppResources.Minimum);

            Assert.Equal(TalriZa.Portable.AppResources.Minimum, live.ReadingColumn);
            // The live tab shows the row's column 1, the minimum, 100.
            Assert.Equal(live.Batch.GetReading(0).ToDisplayString(1), live.Reading);
            // The choice holds for every dry film thickness batch: back to the thickness.
            setup.SelectedPrimaryReading = 1;
            await AppHost.Home();
        });

        /// <summary>
        /// A reading excluded on its own details page is left out of the individuals chart, which keeps the others.
        /// </summary>
        [Fact]
        public Task ReadingExcludedOnItsPageIsLeftOutOfTheChart() => MainThread.Run(async () =>
        {
            var viewer = await Open("Excluding", 100, 120, 140);
            var readings = Tab<DryFilmThicknessBatchReadingsPageModel>(viewer);
            await AppHost.Until(() => readings.Readings?.Count == 3);
            // Row 1 is the second reading, 120.
            await AppHost.Run(readings.ReadingInfoCommand, readings.Readings.Cast<BatchReadingItem>().Single(r => r.Row == 1));
            (await AppHost.Top<BatchReadingDetailsPageModel>()).IncludeReading = false;
            // Done on the reading's own viewer closes it and applies the exclusion.
            await AppHost.Run(((BatchReadingViewerPageModel)AppHost.TopPage().Parent.BindingContext).DoneCommand);

            var chart = Tab<BatchIndividualsChartPageModel>(viewer);
            await AppHost.Until(() => chart.IndividualsModel?.Series.OfType<LineSeries>().First().Points.Count == 2);
            // 120 is gone, and 100 and 140 keep their order.
            Assert.Equal(new[] { 100.0, 140 }, chart.IndividualsModel.Series.OfType<LineSeries>().First().Points.Select(p => p.Y));
            await AppHost.Home();
        });

        /// <summary>
        /// A batch on a multi-collect, with no readings and no gauge of its own, shows the collect's
        /// first page on the live tab.
        /// </summary>
        [Fact]
        public Task CollectOfABatchWithoutReadingsShowsItsFirstPage() => MainThread.Run(async () =>
        {
            var models = Service<IModelService>();
            var batch = models.GetBatch<DryFilmThicknessBatch>(models.GetProject("Collected"), "Deck");
            // One area of four placed readings, at x 0.2, 0.4, 0.6 and 0.8, all at y 0.5.
            var area = new MultiCollectArea { Description = "Web", Width = 1, Height = 1 };
            area.Readings.AddRange(Enumerable.Range(0, 4).Select(i => new MultiCollectReading { Placed = true, X = 0.2f * (i + 1), Y = 0.5f }));
            // A blank 40 by 30 PNG serves as the collect's image.
            using (var bitmap = new SkiaSharp.SKBitmap(40, 30))
            using (var png = bitmap.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100))
                batch.MultiCollect = new MultiCollect { Guid = Guid.NewGuid().ToString(), Name = "Beam", Image = png.ToArray(), Areas = { area } };
            // ShowCollect is set with the collect, so the live tab opens on the collect rather
            // than a plain reading.
            batch.ShowCollect = true;
            models.SyncBatch(batch);
            Service<IIndexingService>().UpdateFolder("Data", true);
            await Service<IIndexingService>().OpenViewer(AppHost.MainMenu.CoreMethods, Path.Combine("Data", "Collected", "Deck.el3"));
            await AppHost.Until(() => AppHost.TopPage().Parent is TabbedPage);
            var live = Tab<DryFilmThicknessBatchLiveReadingPageModel>((TabbedPage)AppHost.TopPage().Parent);
            await AppHost.Until(() => live.CollectPages.Count == 1);

            // One page covering readings 1 to 4, selected by its zero-based index 0.
            Assert.Equal("1 - 4", Assert.Single(live.CollectPages).Text);
            Assert.Equal(0, live.SelectedCollectPage);
            await AppHost.Home();
        });

        [Fact]
        public Task IndividualsChartHasAPointPerReading() => MainThread.Run(async () =>
        {
            var viewer = await Open("Charted", 100, 120, 140);
            var chart = Tab<BatchIndividualsChartPageModel>(viewer);
            await AppHost.Until(() => chart.IndividualsModel != null);

            // One point per reading, in row order, each at the reading's thickness.
            Assert.Equal(new[] { 100.0, 120, 140 }, chart.IndividualsModel.Series.OfType<LineSeries>().First().Points.Select(p => p.Y));
            await AppHost.Home();
        });
    }
}
