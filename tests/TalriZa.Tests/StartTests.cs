/*
 * Checks the started app: the navigation root and its page model, the registered services, and the
 * first run's folders, index and example data. It also checks that refusing storage ends the app.
 * The first two tests run on the main thread against the app already started in this process. The
 * third starts Host.dll as a separate process with its own empty data folder and drives it through
 * standard input, since the app ending its process would otherwise end the test run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.Model;
using TalriZa.PageModels;
using TalriZa.Pages;
using TalriZa.Services;
using Xunit;

namespace TalriZa.Tests
{
    /// <summary>
    /// The app as the host starts it: SplashScreen, MainActivity, App.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public Task StartShowsTheMainMenuWithItsPageModelAndTheRegisteredServices() => MainThread.Run(() =>
        {
            // MainPage is a NavigationPage whose RootPage is its first page.
            var page = ((Xamarin.Forms.NavigationPage)Xamarin.Forms.Application.Current.MainPage).RootPage;

            Assert.IsType<MainMenuPage>(page);
            Assert.IsType<MainMenuPageModel>(page.BindingContext);
            Assert.IsType<ModelService>(FreshIOC.Container.Resolve<IModelService>());
            // Two resolutions returning one object show the indexing service is registered as a
            // single instance.
            Assert.Same(FreshIOC.Container.Resolve<IIndexingService>(), FreshIOC.Container.Resolve<IIndexingService>());
        });

        /// <summary>
        /// AppHost answers Yes to the first run's example data: the example project (a batch of each generic
        /// type and a message) and the example report design are unzipped and indexed.
        /// </summary>
        [Fact]
        public Task FirstRunCreatesTheDataFoldersTheExamplesAndTheIndex() => MainThread.Run(() =>
        {
            var root = FreshIOC.Container.Resolve<IApplicationInfoService>().SyncDataRoot;

            Assert.StartsWith(AppHost.DataFolder, root);
            foreach (var folder in new[] { "Data", "Designs", "Collects", "Documents", "Batches" })
                Assert.True(Directory.Exists(Path.Combine(root, folder)), folder);
            Assert.True(File.Exists(AppHost.IndexFile));

            var indexing = FreshIOC.Container.Resolve<IIndexingService>();
            var example = Path.Combine("Data", "Example Project");
            // Index entries carry paths relative to the indexed root, so the project is looked up
            // as "Data/Example Project".
            Assert.Contains(indexing.GetIndexed("Data"), x => x.FilePath == example && x.IndexedType == IndexedType.Project);
            var types = indexing.GetIndexed(example).Select(x => x.IndexedType).ToList();
            Assert.Contains(IndexedType.DryFilmThicknessBatchFile, types);
            Assert.Contains(IndexedType.MessageFile, types);
            // Counts indexed types whose enum names end in "BatchFile": seven, one for each batch
            // type the example maker adds.
            Assert.Equal(7, types.Count(t => t.ToString().EndsWith("BatchFile")));
            var models = FreshIOC.Container.Resolve<IModelService>();
            // The example batch holds three readings, all flagged IncludeInStats.
            Assert.Equal(3, models.GetBatch<DryFilmThicknessBatch>(models.GetProject("Example Project"), "Example Dry film thickness").IncludedCount);
            Assert.Contains(indexing.GetIndexed("Designs"), x => x.FilePath == Path.Combine("Designs", "Inspection.erd") && x.IndexedType == IndexedType.ReportTemplateFile);
        });

        /// <summary>
        /// The app ends its process when storage is refused, so it runs in a host of its own.
        /// </summary>
        [Fact]
        public async Task RefusedStoragePermissionEndsTheApp()
        {
            // A fresh unique folder makes the host start as on a first run.
            var folder = Path.Combine(Path.GetTempPath(), "talriza-refused-" + Guid.NewGuid().ToString("N"));
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Host.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            start.Environment["TALRIZA_DATA"] = folder;
            using (var host = Process.Start(start))
            {
                // Output is read from the start so the host can't stall on a full pipe while the
                // test writes and waits.
                var output = host.StandardOutput.ReadToEndAsync();
                // These lines answer No to the example data and Deny to storage, then try one more
                // command after the refusal.
                await host.StandardInput.WriteAsync("tap No\ntap Deny\ntap settings\n");
                // This waits up to 60 seconds for the host to end by itself.
                Assert.True(host.WaitForExit(60000));
                var text = await output;

                Assert.Contains("[Deny]", text);
                // The settings tap never shows as run, because the process had ended before
                // reaching it.
                Assert.DoesNotContain("> tap settings", text);
                // This fails only when both an sdcard folder and a .db file exist.
                Assert.False(Directory.Exists(Path.Combine(folder, "sdcard")) && Directory.GetFiles(folder, "*.db", SearchOption.AllDirectories).Length > 0);
            }
        }
    }
}
