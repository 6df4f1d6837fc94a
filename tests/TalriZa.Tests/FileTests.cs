/*
 * Builds a fresh project through the model service and adds a sub-folder and a blank PDF straight
 * onto disk. It then re-indexes Data and checks how the index classifies each item. Further tests
 * check that the file operation service's copy, move, rename and delete change the disk and the
 * index together, and what an archive of chosen items holds. Each test uses its own project name,
 * so the tests do not share files.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.Model;
using TalriZa.Services;
using Xunit;

namespace TalriZa.Tests
{
    /// <summary>
    /// The index and the file actions of the started app, on a project of their own.
    /// </summary>
    public class FileTests
    {
        /// <summary>
        /// Resolves from the app's container, so the tests use the running app's services.
        /// </summary>
        private static T Service<T>() where T : class => FreshIOC.Container.Resolve<T>();

        /// <summary>
        /// Absolute folder that indexed paths are relative to. The tests combine it with those
        /// paths to reach the disk.
        /// </summary>
        private static string Root => Service<IIndexingService>().IndexedRoot;

        /// <summary>
        /// A project with a sub-folder, a dry-film and an adhesion batch and a PDF, indexed.
        /// </summary>
        private static string NewProject(string name)
        {
            var models = Service<IModelService>();
            var project = models.GetProject(name);
            var deck = models.GetBatch<DryFilmThicknessBatch>(project, "Deck");
            deck.AddReading(DateTime.Now, new[] { 120.0, double.NaN, double.NaN }, BatchReadingFlags.IncludeInStats);
            models.SyncBatch(deck);
            // The adhesion batch is synced with no readings.
            models.SyncBatch(models.GetBatch<AdhesionBatch>(project, "Pull"));
            var folder = Path.Combine("Data", name);
            // The folder is made directly on disk, so the index learns of it only through the
            // UpdateFolder call below.
            Directory.CreateDirectory(Path.Combine(Root, folder, "Sub"));
            // A one-page PDF written with PdfSharp.
            var pdf = new PdfSharp.Pdf.PdfDocument();
            pdf.AddPage();
            pdf.Save(Path.Combine(Root, folder, "Spec.pdf"));
            // Runs after every write, so that GetIndexed lists the folder, the batches and the
            // PDF.
            Service<IIndexingService>().UpdateFolder("Data", true);
            return folder;
        }

        /// <summary>
        /// Single throws if the name is missing or appears twice, so each lookup also checks that
        /// it is unique.
        /// </summary>
        private static IndexedType TypeOf(string folder, string name) =>
            Service<IIndexingService>().GetIndexed(folder).Single(x => Path.GetFileName(x.FilePath) == name).IndexedType;

        [Fact]
        public Task IndexListsAProjectWithItsFolderBatchesAndPdf() => MainThread.Run(() =>
        {
            var folder = NewProject("Indexed");

            // Each kind gets its own type; the two batch kinds differ by extension, .el3 and
            // .el13.
            Assert.Equal(IndexedType.Project, TypeOf("Data", "Indexed"));
            Assert.Equal(IndexedType.Folder, TypeOf(folder, "Sub"));
            Assert.Equal(IndexedType.DryFilmThicknessBatchFile, TypeOf(folder, "Deck.el3"));
            Assert.Equal(IndexedType.AdhesionBatchFile, TypeOf(folder, "Pull.el13"));
            Assert.Equal(IndexedType.PdfFile, TypeOf(folder, "Spec.pdf"));
        });

        [Fact]
        public Task CopyMoveRenameAndDeleteChangeTheFilesAndTheIndexAlike() => MainThread.Run(async () =>
        {
            var folder = NewProject("Moved");
            var files = Service<IFileOperationService>();
            var index = Service<IIndexingService>();
            var sub = Path.Combine(folder, "Sub");

            // Paths is shared service state, so it is cleared before each action to stop an
            // earlier choice from carrying over. CurrentPath is the destination.
            files.Paths.Clear();
            files.Paths.Add(Path.Combine(folder, "Deck.el3"));
            files.CurrentPath = sub;
            await files.ExecuteAction(FileAction.Copy);
            // The second copy into the same folder gets " (2)" added to its name instead of
            // overwriting the first.
            await files.ExecuteAction(FileAction.Copy);
            Assert.Equal(new[] { "Deck (2).el3", "Deck.el3" }, index.GetIndexed(sub).Select(x => Path.GetFileName(x.FilePath)).OrderBy(x => x));

            files.Paths.Clear();
            files.Paths.Add(Path.Combine(folder, "Spec.pdf"));
            // CurrentPath is still Sub, so the PDF moves there, and both the old file and its
            // index entry are gone.
            await files.ExecuteAction(FileAction.Move);
            Assert.False(File.Exists(Path.Combine(Root, folder, "Spec.pdf")));
            Assert.Equal(IndexedType.PdfFile, TypeOf(sub, "Spec.pdf"));
            Assert.DoesNotContain(index.GetIndexed(folder), x => x.FilePath.EndsWith("Spec.pdf"));

            // Rename works on indexed relative paths directly, not through Paths, and keeps the
            // batch type.
            files.Rename(Path.Combine(sub, "Deck.el3"), Path.Combine(sub, "Hull.el3"));
            Assert.True(File.Exists(Path.Combine(Root, sub, "Hull.el3")));
            Assert.Equal(IndexedType.DryFilmThicknessBatchFile, TypeOf(sub, "Hull.el3"));

            files.Paths.Clear();
            files.Paths.Add(sub);
            // Deleting the folder also deletes the files copied into it, and nothing is left in
            // the index under it.
            await files.ExecuteAction(FileAction.Delete);
            Assert.False(Directory.Exists(Path.Combine(Root, sub)));
            Assert.Empty(index.GetIndexed(sub, true));
        });

        [Fact]
        public Task ArchiveHoldsTheChosenItemsUnderTheirFolder() => MainThread.Run(async () =>
        {
            var folder = NewProject("Archived");
            var zip = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".zip");

            // Entry names are relative to the folder passed first. Sub is empty here and adds no
            // entry, so only Deck.el3 appears.
            await Service<IArchiveService>().GenerateArchive(folder, new[] { Path.Combine(folder, "Deck.el3"), Path.Combine(folder, "Sub") }, zip);

            using (var archive = ZipFile.OpenRead(zip))
                Assert.Equal(new[] { "Deck.el3" }, archive.Entries.Select(e => e.FullName));
        });
    }
}
