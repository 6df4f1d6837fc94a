/*
 * Drives whole app flows that end outside the app's own pages: e-mailing a workbook, saving and
 * viewing a PDF report, taking a photo, printing a PDF and pinning readings on a map. Each test
 * runs inside MainThread.Run and builds its project and batches through IModelService. It then
 * reindexes the Data folder so the pages that list files can see them. Pages are reached by
 * pushing page models or running their commands, and AppHost helpers wait for the expected page or
 * state before each next step. Most tests end by returning to the main menu.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Galtadex.Mobile;
using TalriZa.Model;
using TalriZa.PageModels;
using TalriZa.Services;
using Xamarin.Forms;
using Xunit;

namespace TalriZa.Tests
{
    /// <summary>
    /// Jobs that end on the device: the e-mail app, the camera, the printer and the geolocator.
    /// </summary>
    public class HostServiceTests
    {
        /// <summary>
        /// Resolves T from FreshIOC's container, the same one the page models are resolved from.
        /// </summary>
        private static T Service<T>() where T : class => FreshIOC.Container.Resolve<T>();

        /// <summary>
        /// Makes a project holding one dry film thickness batch per name. Each batch gets a single
        /// reading with 100 in its first value and NaN in the other two, and is saved with
        /// SyncBatch. The Data folder is then reindexed so the batches page lists the new batches.
        /// </summary>
        private static Project ProjectWithBatches(string name, params string[] batches)
        {
            var models = Service<IModelService>();
            var project = models.GetProject(name);
            foreach (var batch in batches)
            {
                var item = models.GetBatch<DryFilmThicknessBatch>(project, batch);
                item.AddReading(DateTime.Now, new[] { 100.0, double.NaN, double.NaN }, BatchReadingFlags.IncludeInStats);
                models.SyncBatch(item);
            }
            Service<IIndexingService>().UpdateFolder("Data", true);
            return project;
        }

        /// <summary>
        /// The batches page e-mails the chosen batch as a workbook whose rows hold its readings in order.
        /// </summary>
        [Fact]
        public Task EmailedExcelExportHoldsTheReadingsInOrder() => MainThread.Run(async () =>
        {
            var models = Service<IModelService>();
            var project = models.GetProject("Exported");
            var batch = models.GetBatch<DryFilmThicknessBatch>(project, "Deck");
            // The values are added out of sorted order, so the workbook check proves the rows
            // follow entry order rather than value.
            foreach (var value in new[] { 150.0, 110.0, 130.0 })
                batch.AddReading(DateTime.Now, new[] { value, double.NaN, double.NaN }, BatchReadingFlags.IncludeInStats);
            models.SyncBatch(batch);
            Service<IIndexingService>().UpdateFolder("Data", true);
            await AppHost.MainMenu.CoreMethods.PushPageModel<BatchesPageModel, BatchesPageModelParameter>(new BatchesPageModelParameter(project, ""), true);
            var batches = await AppHost.Top<BatchesPageModel>();
            // The page fills its list after it opens, so the test waits for the one batch before
            // selecting.
            await AppHost.Until(() => batches.FlatBatches.Count == 1);

            // The draft count is taken before the commands run, so NewDraft can wait for the draft
            // made after this point.
            var drafts = EmailTests.DraftCount;
            await AppHost.Run(batches.SelectAllCommand);
            await AppHost.Run(batches.EmailExcelCommand);
            var draft = await EmailTests.NewDraft(drafts);
            await AppHost.Home();

            // The workbook is opened from the draft folder under the batches file name in the
            // app's resources.
            using (var workbook = new NPOI.XSSF.UserModel.XSSFWorkbook(Path.Combine(draft, TalriZa.Portable.AppResources.TalriZaBatchesFile)))
            {
                var sheet = workbook.GetSheetAt(0);
                // The header row is searched for by its first cell holding the Number text rather
                // than assumed at a fixed row. The null checks skip empty rows and cells.
                var header = Enumerable.Range(0, sheet.LastRowNum + 1).Select(sheet.GetRow).First(r => r?.GetCell(0)?.StringCellValue == TalriZa.Portable.AppResources.Number);
                // The three rows under the header hold the readings in entry order, with the value
                // in the third column (index 2).
                Assert.Equal(new[] { 150.0, 110.0, 130.0 }, Enumerable.Range(1, 3).Select(i => sheet.GetRow(header.RowNum + i).GetCell(2).NumericCellValue));
            }
        });

        /// <summary>
        /// The batches page's PDF report of two batches, with the outputs its settings page offers,
        /// is saved into the project's Reports folder and holds the pages of both batches.
        /// </summary>
        [Fact]
        public Task GeneratedReportOfTwoBatchesIsSavedInTheProjectsReports() => MainThread.Run(async () =>
        {
            // Two batches, so the report must hold pages for both.
            var project = ProjectWithBatches("Reported", "Deck", "Hull");
            await AppHost.MainMenu.CoreMethods.PushPageModel<BatchesPageModel, BatchesPageModelParameter>(new BatchesPageModelParameter(project, ""), true);
            var batches = await AppHost.Top<BatchesPageModel>();
            await AppHost.Until(() => batches.FlatBatches.Count == 2);
            await AppHost.Run(batches.SelectAllCommand);
            // Generating the PDF first shows the report settings page, and accepting that page
            // leads on to choosing where to save.
            await AppHost.Run(batches.GeneratePDFCommand);
            await AppHost.Run((await AppHost.Top<ReportSettingsPageModel>()).OkCommand);

            // The save step shows a second BatchesPageModel, told apart from the list only by
            // being a different instance.
            await AppHost.Until(() => AppHost.TopPage().BindingContext is BatchesPageModel save && save != batches);
            var saveHere = (BatchesPageModel)AppHost.TopPage().BindingContext;
            // The file name is set only once SaveHereCommand can run, so the name is not typed
            // into a page that is not ready.
            await AppHost.Until(() => saveHere.SaveHereCommand.CanExecute(null));
            saveHere.SaveToFilename = "Two batches";
            await AppHost.Run(saveHere.SaveHereCommand);
            // For the project Reported, the report is expected in Data/Reported/Reports under the
            // indexed root, with .pdf added to the typed name.
            var saved = Path.Combine(Service<IIndexingService>().IndexedRoot, "Data", "Reported", "Reports", "Two batches.pdf");
            await AppHost.Until(() => File.Exists(saved));
            // It opens in the PDF viewer.
            await AppHost.Until(() => ActivityStack.Top?.GetType().Name == "PdfViewerActivity");
            Assert.Equal("PdfViewerActivity", ActivityStack.Top?.GetType().Name);
            // Back closes the viewer activity before the test goes home.
            ActivityStack.Back();
            await AppHost.Home();

            using (var document = UglyToad.PdfPig.PdfDocument.Open(saved))
            {
                // The text of all pages is joined, so each batch name is found wherever it falls.
                var text = string.Concat(document.GetPages().Select(p => p.Text));
                Assert.Contains("Deck", text);
                Assert.Contains("Hull", text);
            }
        });

        [Fact]
        public Task PhotoTakenForABatchIsSavedWithItsNote() => MainThread.Run(async () =>
        {
            var project = ProjectWithBatches("Photographed", "Deck");
            // A small PNG is written into the data folder to serve as the taken photo.
            var photo = Path.Combine(AppHost.DataFolder, "photo.png");
            using (var bitmap = new SkiaSharp.SKBitmap(40, 30))
            using (var file = File.Create(photo))
                bitmap.Encode(file, SkiaSharp.SKEncodedImageFormat.Png, 100);
            // Any activity request now answers with this PNG's path, so the camera step gets a
            // finished image. The finally block clears the answer so later tests get none.
            Android.StandIn.ActivityAnswer = intent => photo;
            try
            {
                // The viewer is opened by the batch file's path relative to the indexed root.
                await Service<IIndexingService>().OpenViewer(AppHost.MainMenu.CoreMethods, Path.Combine("Data", "Photographed", "Deck.el3"));
                await AppHost.Top<BatchDetailsPageModel<DryFilmThicknessBatch>>();
                // The details page sits inside a tabbed viewer. The photos tab is found by its
                // binding context and made current before its command runs.
                var viewer = (TabbedPage)AppHost.TopPage().Parent;
                var photos = (BatchPhotosPageModel)viewer.Children.First(c => c.BindingContext is BatchPhotosPageModel).BindingContext;
                viewer.CurrentPage = viewer.Children.First(c => c.BindingContext == photos);

                await AppHost.Run(photos.TakePhotoCommand);
                // The photo appears in the list some time after the command returns, so the test
                // waits for it.
                await AppHost.Until(() => photos.Photos.Count == 1);
                // The viewer saves the photo before its note is written.
                await Task.Delay(300);
                await AppHost.Run(photos.ViewImageCommand, photos.Photos[0]);
                (await AppHost.Top<BatchPhotoBrowsePageModel>()).Photos[0].Note = "Rust at the weld";
                await AppHost.Home();
            }
            finally
            {
                Android.StandIn.ActivityAnswer = null;
            }

            // The batch is read back from the model service, so the count and note checked are
            // what was saved, not what the open pages hold.
            var batch = Service<IModelService>().GetBatch<DryFilmThicknessBatch>(project, "Deck");
            Assert.Equal(1, batch.PhotoCount);
            // The photo browser shows the note again.
            var browser = Service<BatchPhotoBrowsePageModel>();
            // A freshly resolved browser is opened on the batch's first photo (index 0).
            browser.Init(new BatchPhotoBrowsePageModelParameter(batch, 0));
            Assert.Equal("Rust at the weld", browser.Photos.Single().Note);
        });

        [Fact]
        public Task PrintedPdfLandsInThePrinterFolder() => MainThread.Run(async () =>
        {
            var pdf = Path.Combine(AppHost.DataFolder, "Order.pdf");
            // A one-page PDF made with PdfSharp serves as the document to print.
            var document = new PdfSharp.Pdf.PdfDocument();
            document.AddPage();
            document.Save(pdf);

            Service<IPdfViewer>().OpenPdf(pdf);
            await AppHost.Until(() => ActivityStack.Top?.GetType().Name == "PdfViewerActivity");
            // Printing is chosen from the viewer's menu, and its output is expected in a printer
            // folder under the data folder.
            ActivityStack.SelectMenuItem("print");
            var printer = Path.Combine(AppHost.DataFolder, "printer");
            await AppHost.Until(() => Directory.Exists(printer) && Directory.GetFiles(printer).Length > 0);
            ActivityStack.Back();

            // Exactly one file is expected, and it must end in .pdf.
            Assert.Single(Directory.GetFiles(printer), f => f.EndsWith(".pdf"));
        });

        /// <summary>
        /// The viewer's map tab pins each reading that has a location and, at the geolocator's
        /// position, the current one.
        /// </summary>
        [Fact]
        public Task MapPinsTheLocatedReadingsAndTheCurrentPosition() => MainThread.Run(async () =>
        {
            // Live GPS tagging is switched on for this test and switched off again near its end.
            Service<ISettingsService>().GPSTagLiveReadings = true;
            var models = Service<IModelService>();
            var project = models.GetProject("Mapped");
            var batch = models.GetBatch<DryFilmThicknessBatch>(project, "Deck");
            // Two readings carry a location, given as longitude then latitude (-0.1, 51.6 and
            // -0.2, 51.4). The third reading has none.
            batch.AddReading(DateTime.Now, new[] { 100.0, double.NaN, double.NaN }, BatchReadingFlags.IncludeInStats, -0.1, 51.6);
            batch.AddReading(DateTime.Now, new[] { 110.0, double.NaN, double.NaN }, BatchReadingFlags.IncludeInStats, -0.2, 51.4);
            batch.AddReading(DateTime.Now, new[] { 120.0, double.NaN, double.NaN }, BatchReadingFlags.IncludeInStats);
            models.SyncBatch(batch);
            Service<IIndexingService>().UpdateFolder("Data", true);
            await Service<IIndexingService>().OpenViewer(AppHost.MainMenu.CoreMethods, Path.Combine("Data", "Mapped", "Deck.el3"));
            await AppHost.Until(() => AppHost.TopPage().Parent is TabbedPage);

            var viewer = (TabbedPage)AppHost.TopPage().Parent;
            viewer.CurrentPage = viewer.Children.Single(c => c.BindingContext is BatchMapPageModel);
            var map = (BatchMapPageModel)viewer.CurrentPage.BindingContext;
            // Only two pins appear before the position changes, because the reading without a
            // location adds none.
            await AppHost.Until(() => map.Items.Count == 2);
            // The device moves while the viewer listens.
            Plugin.Geolocator.CrossGeolocator.Position = new Plugin.Geolocator.Abstractions.Position { Latitude = 51.5, Longitude = -0.12 };
            // The new position adds a third pin, titled with the Current text.
            await AppHost.Until(() => map.Items.Count == 3);
            // Reading pins are told apart from the current one by title and sorted by latitude, so
            // the comparison does not depend on pin order.
            Assert.Equal(new[] { 51.4, 51.6 }, map.Items.Where(i => i.Title != TalriZa.Portable.AppResources.Current).Select(i => i.Latitude).OrderBy(x => x));
            var current = map.Items.Single(i => i.Title == TalriZa.Portable.AppResources.Current);
            Assert.Equal((51.5, -0.12), (current.Latitude, current.Longitude));
            Service<ISettingsService>().GPSTagLiveReadings = false;
            await AppHost.Home();
        });
    }
}
