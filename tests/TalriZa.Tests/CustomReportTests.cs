using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.Model;
using TalriZa.PageModels;
using TalriZa.Portable;
using TalriZa.Services;
using TalriZa.Tools;
using Xamarin.Forms;
using Xunit;

namespace TalriZa.Tests
{
    /// <summary>
    /// A custom report from the example design that the first run unzipped: made from the batches page, filled, saved as .edf
    /// and reopened.
    /// </summary>
    public class CustomReportTests
    {
        private static T Service<T>() where T : class => FreshIOC.Container.Resolve<T>();

        /// <summary>
        /// The fields of the preview, once the preview has been built.
        /// </summary>
        private static async Task<ReportPreviewPageModel> Preview()
        {
            var tabs = (TabbedPage)AppHost.TopPage().Parent;
            tabs.CurrentPage = tabs.Children.Single(c => c.BindingContext is ReportPreviewPageModel);
            var preview = (ReportPreviewPageModel)tabs.CurrentPage.BindingContext;
            await AppHost.Until(() => preview.Editables.Count == 2);
            return preview;
        }

        private static string Field(ReportPreviewPageModel preview, string name) => ((EditableValue)preview.Editables.Single(e => e.Name == name)).Value;

        private static string PdfText(string path)
        {
            using (var document = UglyToad.PdfPig.PdfDocument.Open(path))
                return string.Concat(document.GetPages().Select(p => p.Text));
        }

        /// <summary>
        /// New report from the project's reports (+, new report): the example design is offered, its batch slot takes the
        /// project's dry film batch, the preview shows that batch, the two fields are filled and the
        /// report is saved in the project's reports, which then hold nothing else, with the add popup closed; opened again
        /// it has the same fields and batch, and e-mails them.
        /// </summary>
        [Fact]
        public Task ReportFromTheExampleDesignIsSavedAndReopenedWithItsFieldsAndBatch() => MainThread.Run(async () =>
        {
            var indexing = Service<IIndexingService>();
            var models = Service<IModelService>();
            var project = models.GetProject("Inspected");
            var batch = models.GetBatch<DryFilmThicknessBatch>(project, "Deck");
            foreach (var value in new[] { 100.0, 120.0 })
                batch.AddReading(DateTime.Now, new[] { value, double.NaN, double.NaN }, BatchReadingFlags.IncludeInStats);
            models.SyncBatch(batch);
            indexing.UpdateFolder("Data", true);

            await AppHost.MainMenu.CoreMethods.PushPageModel<BatchesPageModel, BatchesPageModelParameter>(new BatchesPageModelParameter(project, "Reports"), true);
            var batches = await AppHost.Top<BatchesPageModel>();
            await AppHost.Run(batches.NewCommand);
            await AppHost.Run((await AppHost.Top<GaugePopupPageModel>()).NewReportCommand);
            var templates = await AppHost.Top<SelectReportTemplatePageModel>();
            await AppHost.Until(() => templates.ReportTemplates.Any(t => t.Text == ReportExamples.InspectionDesign));
            templates.SelectedReportTemplateItem = templates.ReportTemplates.Single(t => t.Text == ReportExamples.InspectionDesign);

            // The batch slot takes the batch picked from the project.
            var details = await AppHost.Top<ReportDetailsPageModel>();
            await AppHost.Until(() => details.Batches.Count == 1);
            await AppHost.Run(details.SelectBatchCommand, details.Batches[0]);
            await AppHost.Until(() => AppHost.TopPage().BindingContext is BatchesPageModel picker && picker != batches && picker.FlatBatches.Count == 1);
            var pick = (BatchesPageModel)AppHost.TopPage().BindingContext;
            await AppHost.Run(pick.BatchItemSelectedCommand, pick.FlatBatches[0]);
            await AppHost.Until(() => details.Batches[0].HasSelected);
            Assert.Equal(Path.Combine("Inspected", "Deck.el3"), details.Batches[0].FileName);

            var preview = await Preview();
            await AppHost.Until(() => preview.PdfFilePath != null && !preview.ShowBusy);
            Assert.Contains("Deck", PdfText(preview.PdfFilePath));
            ((EditableValue)preview.Editables.Single(e => e.Name == ReportExamples.InspectorField)).Value = "A. Smith";
            ((EditableValue)preview.Editables.Single(e => e.Name == ReportExamples.TemperatureField)).Value = 21.5.ToString(CultureInfo.CurrentCulture);

            // Saved in the project under the name typed into the prompt.
            var answer = Android.StandIn.DialogAnswer;
            Android.StandIn.DialogAnswer = dialog =>
            {
                if (dialog is Xamarin.Forms.Platform.Android.PopupDialog prompt && (dialog.Title?.StartsWith(AppResources.ReportName) ?? false))
                {
                    prompt.Input = "Site visit";
                    return AppResources.Save;
                }
                return answer(dialog);
            };
            try
            {
                await AppHost.Run(((ReportTemplateViewerPageModel)AppHost.TopPage().Parent.BindingContext).SaveCommand);
                var saved = Path.Combine(indexing.IndexedRoot, "Data", "Inspected", "Reports", "Site visit.edf");
                await AppHost.Until(() => File.Exists(saved) && !(AppHost.TopPage().Parent is TabbedPage));
                Assert.Equal(new[] { saved }, Directory.GetFiles(Path.GetDirectoryName(saved)));
                Assert.Same(batches, AppHost.TopPage().BindingContext);
            }
            finally
            {
                Android.StandIn.DialogAnswer = answer;
            }
            await AppHost.Home();

            await indexing.OpenViewer(AppHost.MainMenu.CoreMethods, Path.Combine("Data", "Inspected", "Reports", "Site visit.edf"));
            var reopened = await AppHost.Top<ReportDetailsPageModel>();
            await AppHost.Until(() => reopened.Batches.Count == 1);
            Assert.Equal(Path.Combine("Inspected", "Deck.el3"), reopened.Batches[0].FileName);
            var reopenedPreview = await Preview();
            Assert.Equal("A. Smith", Field(reopenedPreview, ReportExamples.InspectorField));
            Assert.Equal(21.5.ToString(CultureInfo.CurrentCulture), Field(reopenedPreview, ReportExamples.TemperatureField));
            await AppHost.Until(() => reopenedPreview.PdfFilePath != null && !reopenedPreview.ShowBusy);
            Assert.Contains("Deck", PdfText(reopenedPreview.PdfFilePath));

            // E-mailed, it goes as a PDF with its fields filled in.
            var drafts = EmailTests.DraftCount;
            AppHost.Answers[AppResources.Close] = AppResources.Continue;
            string draft;
            try
            {
                await AppHost.Run(((ReportTemplateViewerPageModel)AppHost.TopPage().Parent.BindingContext).EmailCommand);
                draft = await EmailTests.NewDraft(drafts);
            }
            finally
            {
                AppHost.Answers.Remove(AppResources.Close);
            }
            var pdf = Assert.Single(Directory.GetFiles(draft, "*.pdf"));
            Assert.Contains("A. Smith", PdfText(pdf));
            await AppHost.Home();
        });

        /// <summary>
        /// A report whose first calculation input (a field) is left empty: the product is that of
        /// the values given; the batch's updated date shows as a date, and a wrapped text box that
        /// holds no text is drawn empty.
        /// </summary>
        [Fact]
        public Task CalculationsAndDetailsShowTheBatchsValues() => MainThread.Run(async () =>
        {
            var models = Service<IModelService>();
            var batch = models.GetBatch<DryFilmThicknessBatch>(models.GetProject("Calculated"), "Hull");
            foreach (var value in new[] { 100.0, 120.0 })
                batch.AddReading(DateTime.Now, new[] { value, double.NaN, double.NaN }, BatchReadingFlags.IncludeInStats);
            batch.UpdatedDate = new DateTime(2024, 3, 5, 10, 0, 0);

            var report = new CustomReport { ShowDateOnly = true };
            var index = report.GetNextBatchId();
            report.Batches.Add(index, new ReportBatchInfo(0, batch, "Hull", Service<IUnitService>().UnitViaReportId));
            var page = new ReportPage(report);
            var product = new CalculationLink("Product", LinkCalculations.ProductOf, 0, false, false);
            product.Links.AddRange(new[] { report.AddLink(new FieldLink("Coats")), report.AddLink(new StatisticLink(index, 0, StatisticsRows.Minimum)), report.AddLink(new StatisticLink(index, 0, StatisticsRows.Maximum)) });
            new ReportItemLink(page) { Rectangle = new RectangleF(20, 20, 80, 10), Link = report.AddLink(product), ShowValue = true, FontSize = 10, FontColor = XmlColor.FromRgb(0, 0, 0) };
            new ReportItemLink(page) { Rectangle = new RectangleF(20, 40, 80, 10), Link = report.AddLink(new DetailLink(index, DetailRows.UpdateDate)), ShowValue = true, FontSize = 10, FontColor = XmlColor.FromRgb(0, 0, 0) };
            new ReportItemText(page) { Rectangle = new RectangleF(20, 60, 80, 10), WordWrap = true };
            var pdf = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");

            await Service<IReportService>().GenerateCustomReport(report, pdf);

            var text = PdfText(pdf);
            Assert.Contains("12000", text);
            Assert.Contains(batch.UpdatedDate.SafeToShortDateString(), text);
        });

        /// <summary>
        /// A printed report crosses the chosen option of a radio group in its check colour.
        /// </summary>
        [Fact]
        public Task PrintedReportCrossesTheChosenRadioOption() => MainThread.Run(async () =>
        {
            var page = new ReportPage(new CustomReport());
            new ReportItemRadioButton(page) { Rectangle = new RectangleF(20, 20, 10, 10), FieldName = "Finish", Value = "Gloss", CheckColor = XmlColor.FromRgb(255, 0, 0) }.Checked = true;
            var pdf = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");

            await Service<IReportService>().GenerateCustomReport(page.ParentReport, pdf);

            using (var document = UglyToad.PdfPig.PdfDocument.Open(pdf))
                Assert.Contains(document.GetPage(1).ExperimentalAccess.Paths, p => p.IsStroked && p.StrokeColor?.ToRGBValues() == (1, 0, 0));
        });
    }
}
