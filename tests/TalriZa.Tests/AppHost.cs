using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TalriZa.Tests
{
    /// <summary>
    /// Starts the app once, as the host does (the launcher activity through the Android stand-in),
    /// on a fresh data folder, answering the first run's questions: no example data, storage
    /// allowed. Dialogs are answered from Answers, by the start of their title.
    /// </summary>
    public static class AppHost
    {
        public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "talriza-app-" + Guid.NewGuid().ToString("N"));

        public static Dictionary<string, string> Answers { get; } = new Dictionary<string, string>
        {
            { "Example data", "No" },
            { "Allow the app", "Allow" },
        };

        private static readonly Lazy<Task> Started = new Lazy<Task>(Start);

        public static Task EnsureStarted() => Started.Value;

        private static async Task Start()
        {
            Directory.CreateDirectory(DataFolder);
            Environment.SetEnvironmentVariable("TALRIZA_DATA", DataFolder);
            Android.StandIn.Screen = TextWriter.Null;
            Android.StandIn.DialogAnswer = dialog => Answers.FirstOrDefault(a => dialog.Title?.StartsWith(a.Key) ?? false).Value;
            Assembly.Load("TalriZa.Droid");
            await ActivityStack.Launch(ActivityStack.FindLauncher());

            // The first run is over when the main menu has built the index.
            for (var i = 0; i < 200 && !File.Exists(IndexFile); i++)
                await Task.Delay(50);
            await Task.Delay(200);
        }

        /// <summary>
        /// The index, in the app's private files (ApplicationData).
        /// </summary>
        public static string IndexFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "filesystem.idx");

        /// <summary>
        /// The page on top: the modal one if any, inside its navigation and tabs.
        /// </summary>
        public static Page TopPage()
        {
            var page = Xamarin.Forms.Application.Current.MainPage;
            page = page.Navigation.ModalStack.LastOrDefault() ?? page;
            while (true)
            {
                if (page is NavigationPage navigation)
                    page = navigation.CurrentPage;
                else if (page is MultiPage<Page> multi)
                    page = multi.CurrentPage;
                else
                    return page;
            }
        }
    }
}
