using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.Model;
using TalriZa.PageModels;
using TalriZa.Services;
using Xunit;

namespace TalriZa.Tests
{
    /// <summary>
    /// The batches page's e-mails that send something made from the chosen batches: a data archive and the
    /// standard report.
    /// </summary>
    public class EmailTests
    {
        private static T Service<T>() where T : class => FreshIOC.Container.Resolve<T>();

        private static string Outbox => Path.Combine(AppHost.DataFolder, "outbox");

        /// <summary>
        /// The e-mail drafts the app has left so far (the host's e-mail app keeps one folder a draft).
        /// </summary>
        internal static int DraftCount => Directory.Exists(Outbox) ? Directory.GetDirectories(Outbox).Length : 0;

        /// <summary>
        /// A project of its own holding the named batches, its batches page open with the first two batches chosen.
        /// </summary>
        private static async Task<(Project Project, BatchesPageModel Page)> TwoOfThreeChosen(string name)
        {
            var models = Service<IModelService>();
            var project = models.GetProject(name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            var value = 100.0;
            foreach (var batch in new[] { "Deck", "Hull", "Tank" })
            {
                var item = models.GetBatch<DryFilmThicknessBatch>(project, batch);
                item.AddReading(DateTime.Now, new[] { value += 10, double.NaN, double.NaN }, BatchReadingFlags.IncludeInStats);
                models.SyncBatch(item);
            }
            Service<IIndexingService>().UpdateFolder("Data", true);
            await AppHost.MainMenu.CoreMethods.PushPageModel<BatchesPageModel, BatchesPageModelParameter>(new BatchesPageModelParameter(project, ""), true);
            var batches = await AppHost.Top<BatchesPageModel>();
            await AppHost.Until(() => batches.FlatBatches.Count == 3);

            // A long press on the first chooses it; a tap on the box chooses the second.
            await AppHost.Run(batches.SingleItemSelectCommand, batches.FlatBatches.Single(b => b.Text == "Deck"));
            batches.FlatBatches.Single(b => b.Text == "Hull").Selected = true;
            Assert.Equal(2, batches.SelectedBatches.Count);
            return (project, batches);
        }

        /// <summary>
        /// The draft left after there were draftsBefore.
        /// </summary>
        internal static async Task<string> NewDraft(int draftsBefore)
        {
            await AppHost.Until(() => DraftCount > draftsBefore);
            Assert.True(DraftCount > draftsBefore, "no e-mail draft");
            return Directory.GetDirectories(Outbox).OrderBy(x => x).Last();
        }

        /// <summary>
        /// The data archive attached to the draft holds exactly the chosen batch files, byte for byte.
        /// </summary>
        [Fact]
        public Task DataArchiveHoldsTheChosenFiles() => MainThread.Run(async () =>
        {
            var (project, batches) = await TwoOfThreeChosen("Archived");
            var drafts = DraftCount;

            await AppHost.Run(batches.EmailDataCommand);
            var draft = await NewDraft(drafts);
            Assert.Empty(batches.SelectedBatches);
            await AppHost.Home();

            Assert.Contains("Subject: " + TalriZa.Portable.AppResources.TalriZaArchive, File.ReadAllText(Path.Combine(draft, "message.txt")));
            var folder = Path.Combine(Service<IIndexingService>().IndexedRoot, project.GetIndexedRelativePath(Service<IIndexingService>().IndexedRoot));
            using (var archive = ZipFile.OpenRead(Path.Combine(draft, TalriZa.Portable.AppResources.TalriZaArchiveFile)))
            {
                Assert.Equal(new[] { "Deck.el3", "Hull.el3" }, archive.Entries.Select(e => e.FullName).OrderBy(x => x));
                foreach (var entry in archive.Entries)
                {
                    using (var stream = entry.Open())
                    using (var content = new MemoryStream())
                    {
                        stream.CopyTo(content);
                        Assert.Equal(File.ReadAllBytes(Path.Combine(folder, entry.FullName)), content.ToArray());
                    }
                }
            }
        });

        /// <summary>
        /// The report e-mail, with the outputs its settings page offers, attaches one PDF holding the chosen batches only.
        /// </summary>
        [Fact]
        public Task ReportEmailAttachesAPdfOfTheChosenBatches() => MainThread.Run(async () =>
        {
            var (_, batches) = await TwoOfThreeChosen("ReportMailed");
            var drafts = DraftCount;

            await AppHost.Run(batches.EmailReportCommand);
            await AppHost.Run((await AppHost.Top<ReportSettingsPageModel>()).OkCommand);
            var draft = await NewDraft(drafts);
            await AppHost.Home();

            var pdf = Assert.Single(Directory.GetFiles(draft), f => f.EndsWith(".pdf"));
            Assert.Equal(2, Directory.GetFiles(draft).Length);
            Assert.Contains("Subject: " + TalriZa.Portable.AppResources.TalriZaReport, File.ReadAllText(Path.Combine(draft, "message.txt")));
            using (var document = UglyToad.PdfPig.PdfDocument.Open(pdf))
            {
                var text = string.Concat(document.GetPages().Select(p => p.Text));
                Assert.Contains("Deck", text);
                Assert.Contains("Hull", text);
                Assert.DoesNotContain("Tank", text);
            }
        });
    }
}
