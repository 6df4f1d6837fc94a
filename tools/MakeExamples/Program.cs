using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Galtadex.Mobile;
using TalriZa.Model;
using TalriZa.Services;
using Xamarin.Forms;

namespace TalriZa.Tools
{
    /// <summary>
    /// Makes Examples.zip (the example project) and ReportExamples.zip (the example report design) that the
    /// app's first run unzips, with the app's own classes: it starts the app as the host does on an empty
    /// data folder, answering No to example data, writes the examples through the app's services and zips them
    /// into the Android part's Assets. Run: dotnet run --project tools/MakeExamples
    /// </summary>
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            var data = Path.Combine(Path.GetTempPath(), "talriza-examples-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("TALRIZA_DATA", data);
            Android.StandIn.Screen = TextWriter.Null;
            Android.StandIn.DialogAnswer = dialog => (dialog.Title ?? "").StartsWith("Example data") ? "No" : (dialog.Title ?? "").StartsWith("Allow the app") ? "Allow" : null;
            Assembly.Load("TalriZa.Droid");
            await ActivityStack.Launch(ActivityStack.FindLauncher());
            var index = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "filesystem.idx");
            for (var i = 0; i < 200 && !File.Exists(index); i++)
                await Task.Delay(50);

            var assets = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../TalriZa/src/Droid/Assets"));
            Directory.CreateDirectory(assets);
            var root = await Device.InvokeOnMainThreadAsync(MakeProject);
            Zip(root, "Data/Example Project", Path.Combine(assets, "Examples.zip"));
            var designs = Path.Combine(data, "ReportExamples");
            await Device.InvokeOnMainThreadAsync(() => ReportExamples.Make(designs));
            Zip(designs, "", Path.Combine(assets, "ReportExamples.zip"));
            Console.WriteLine("Made Examples.zip and ReportExamples.zip in " + assets);
            return 0;
        }

        /// <summary>
        /// The example project: one batch of each type that takes the generic batch pages, each with a few
        /// readings, and a message. Returns the indexed root.
        /// </summary>
        private static string MakeProject()
        {
            var models = FreshIOC.Container.Resolve<IModelService>();
            var project = models.GetProject("Example Project");
            AddBatch<DryFilmThicknessBatch>(models, project, 120);
            AddBatch<SurfaceProfileBatch>(models, project, 75);
            AddBatch<AppearanceBatch>(models, project, 88);
            AddBatch<ConductivityBatch>(models, project, 45);
            AddBatch<DuplexBatch>(models, project, 80);
            AddBatch<MaterialThicknessBatch>(models, project, 12.5);
            AddBatch<MaterialVelocityBatch>(models, project, 5920);
            var message = models.GetMessage(project, "Welcome" + IndexedType.MessageFile.GetInfo().Extension);
            message.AddHeader(new DateTime(2024, 5, 1, 9, 0, 0), "These batches show the kinds of data the app keeps.");
            models.SyncMessage(message);
            return FreshIOC.Container.Resolve<IIndexingService>().IndexedRoot;
        }

        /// <summary>
        /// A batch named after its type with three readings from value up in its first column.
        /// </summary>
        private static void AddBatch<T>(IModelService models, Project project, double value) where T : Batch
        {
            var batch = models.GetBatch<T>(project, "Example " + models.GetBatchDescription(typeof(T)));
            for (var i = 0; i < 3; i++)
            {
                var row = Enumerable.Repeat(double.NaN, batch.ColumnCount).ToArray();
                row[0] = value * (1 + i * 0.05);
                batch.AddReading(new DateTime(2024, 5, 1, 9, 0, 0).AddMinutes(i * 5), row, BatchReadingFlags.IncludeInStats);
            }
            models.SyncBatch(batch);
        }

        /// <summary>
        /// Zips a folder of the root (all of it when folder is empty) with its entries named from the root, as the
        /// first run unzips them.
        /// </summary>
        private static void Zip(string root, string folder, string zipPath)
        {
            File.Delete(zipPath);
            using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                foreach (var file in Directory.GetFiles(Path.Combine(root, folder), "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                    zip.CreateEntryFromFile(file, Path.GetRelativePath(root, file).Replace('\\', '/'));
            }
        }
    }
}
