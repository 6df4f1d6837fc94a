using System;
using System.IO;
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
    /// The settings page's own pages: licences and about.
    /// </summary>
    public class SettingsTests
    {
        private static T Service<T>() where T : class => FreshIOC.Container.Resolve<T>();

        /// <summary>
        /// From the settings page the licences show their text, and the about page shows the version and, on
        /// the long press of its title, rebuilds the index: a batch file copied into a project folder behind the
        /// index's back is then indexed.
        /// </summary>
        [Fact]
        public Task ForcedReindexFindsAFileTheIndexMissed() => MainThread.Run(async () =>
        {
            var indexing = Service<IIndexingService>();
            var models = Service<IModelService>();
            var project = models.GetProject("Reindexed-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            var batch = models.GetBatch<DryFilmThicknessBatch>(project, "Deck");
            batch.AddReading(DateTime.Now, new[] { 100.0, double.NaN, double.NaN }, BatchReadingFlags.IncludeInStats);
            models.SyncBatch(batch);
            indexing.UpdateFolder("Data", true);
            var folder = project.GetIndexedRelativePath(indexing.IndexedRoot);
            File.Copy(Path.Combine(indexing.IndexedRoot, folder, "Deck.el3"), Path.Combine(indexing.IndexedRoot, folder, "Stern.el3"));
            bool Indexed(string name) => indexing.GetIndexed(folder).Any(i => Path.GetFileName(i.FilePath) == name);
            Assert.True(Indexed("Deck.el3"));
            Assert.False(Indexed("Stern.el3"));

            await AppHost.Run(((MainMenuPageModel)AppHost.MainMenu).SettingsCommand);
            var settings = await AppHost.Top<SettingsPageModel>();
            await AppHost.Run(settings.LicencesCommand);
            var licences = await AppHost.Top<LicencesPageModel>();
            Assert.Contains("<h1>Licences</h1>", licences.LicenceText);
            await licences.CoreMethods.PopPageModel();

            await AppHost.Run((await AppHost.Top<SettingsPageModel>()).AboutCommand);
            var about = await AppHost.Top<AboutPageModel>();
            Assert.False(string.IsNullOrEmpty(about.Version));
            var before = File.GetLastWriteTimeUtc(AppHost.IndexFile);
            await AppHost.Run(about.ForceReindexCommand);
            await AppHost.Until(() => !about.ShowBusy && Indexed("Stern.el3"));
            await AppHost.Home();

            Assert.True(Indexed("Stern.el3"));
            Assert.True(Indexed("Deck.el3"));
            Assert.True(File.GetLastWriteTimeUtc(AppHost.IndexFile) > before);
        });
    }
}
