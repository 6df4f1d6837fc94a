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
    /// on a fresh data folder, answering the first run's questions: example data, storage
    /// allowed. Dialogs are answered from Answers, by the start of their title.
    /// </summary>
    public static class AppHost
    {
        public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "talriza-app-" + Guid.NewGuid().ToString("N"));

        public static Dictionary<string, string> Answers { get; } = new Dictionary<string, string>
        {
            { "Example data", "Yes" },
            { "Allow the app", "Allow" },
        };

        private static readonly Lazy<Task> Started = new Lazy<Task>(Start);

        /// <summary>
        /// The devices in range: a 500 holding three batches, a 510 (which accepts a pull the app has not answered), a
        /// 130 MK2 and a 7410 (Bluetooth LE), each taking a live reading when a test says, a device with a name no
        /// gauge type has, a gauge of each protocol family holding a batch, and a gauge of each other classic gauge type.
        /// The 500, the 510 and the 480 also hold a batch that they split in two parts (SPLIT).
        /// </summary>
        public const string Gauges = @"{ ""gauges"": [ { ""name"": ""E-500-123456"", ""kind"": ""500"",
            ""batches"": [ { ""name"": ""DECK01"", ""limits"": { ""low"": 100, ""high"": 200 }, ""readings"": [ 120, 140, { ""values"": [ 900 ], ""deleted"": true } ] },
                          { ""name"": ""HULL"", ""readings"": [ 210 ] },
                          { ""name"": ""SPLIT"", ""created"": ""2024-05-01T09:00:00"", ""parts"": [ { ""readings"": [ 3 ] }, { ""readings"": [ 4 ] } ] } ] },
            { ""name"": ""-CME5-123"", ""kind"": ""7410"", ""manufacturerId"": 1450 },
            { ""name"": ""Headset-77"", ""kind"": ""500"" },
            { ""name"": ""E-510-444444"", ""kind"": ""510"", ""answer"": ""accept"", ""live"": { ""readings"": [ { ""value"": 3.5, ""duration"": 1 } ] },
              ""batches"": [ { ""name"": ""SPLIT"", ""created"": ""2024-05-01T09:00:00"", ""parts"": [ { ""readings"": [ 3 ] }, { ""readings"": [ 4 ] } ] } ] },
            { ""name"": ""E-130-777777"", ""kind"": ""130MK2"", ""mode"": ""CD"" },
            { ""name"": ""E-224/2-100003"", ""kind"": ""STM456"", ""batches"": [ { ""name"": ""BEAM"", ""limits"": { ""low"": 100, ""high"": 150 }, ""readings"": [ [110, 105, 115], 130, { ""values"": [99], ""deleted"": true } ] } ] },
            { ""name"": ""Galtadex 456B 200001"", ""kind"": ""456MK3"", ""batches"": [ { ""name"": ""LID"", ""readings"": [ 75, 76, 77 ] } ] },
            { ""name"": ""E-460-300001"", ""kind"": ""460"", ""batches"": [ { ""name"": ""CAR"", ""limits"": { ""low"": 85, ""high"": 95 }, ""readings"": [ [85, 90, 11], 91 ] } ] },
            { ""name"": ""E-MTG-333333"", ""kind"": ""MTG"", ""batches"": [ { ""name"": ""PIPE"", ""readings"": [ 12.1, 12.2, 11.9 ] } ] },
            { ""name"": ""GALTADEX-130B-100002"", ""kind"": ""130MK1"" }, { ""name"": ""E-311-100001"", ""kind"": ""STM456"" },
            { ""name"": ""E-304-100004"", ""kind"": ""MTG"" }, { ""name"": ""E-307-100005"", ""kind"": ""MTG"" },
            { ""name"": ""E-324-100006"", ""kind"": ""STM456"" }, { ""name"": ""E-415-100007"", ""kind"": ""STM456"" },
            { ""name"": ""E-480-100008"", ""kind"": ""480"", ""batches"": [ { ""name"": ""SPLIT"", ""created"": ""2024-05-01T09:00:00"", ""parts"": [ { ""readings"": [ 3 ] }, { ""readings"": [ 4 ] } ] } ] }, { ""name"": ""E-PTG-100009"", ""kind"": ""MTG"" } ] }";

        public static Task EnsureStarted() => Started.Value;

        public static string RestoredCloudProvider { get; private set; }

        public static bool RestoredSyncReachedServer { get; private set; }

        private static async Task Start()
        {
            Directory.CreateDirectory(DataFolder);
            Environment.SetEnvironmentVariable("TALRIZA_DATA", DataFolder);
            File.WriteAllText(Path.Combine(DataFolder, "gauges.json"), Gauges);
            GaugeSimulation.SimulatedGauges.Install();
            Android.StandIn.Screen = TextWriter.Null;
            Android.StandIn.DialogAnswer = dialog => Answers.FirstOrDefault(a => dialog.Title?.StartsWith(a.Key) ?? false).Value;
            Assembly.Load("TalriZa.Droid");
            // The old app's cloud settings on the phone: sync with the tests' FTP server.
            var legacy = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
            legacy.Edit().PutString("CLOUD_STORE", "FTP").PutString("CLOUD_STORE_HOST", "127.0.0.1").PutInt("CLOUD_STORE_PORT", FtpServer.Instance.Port)
                .PutString("CLOUD_STORE_USERNAME", FtpServer.User).PutString("CLOUD_STORE_PASSWORD", FtpServer.Password).Commit();
            await ActivityStack.Launch(ActivityStack.FindLauncher());

            // The first run is over when the main menu has built the index.
            for (var i = 0; i < 200 && !File.Exists(IndexFile); i++)
                await Task.Delay(50);
            await Task.Delay(200);
            // The projects' and batches' first-visit help comes a moment late and would cover what a later test opens.
            var settings = Galtadex.Mobile.FreshIOC.Container.Resolve<TalriZa.Services.ISettingsService>();
            settings.ShowProjectsScreenHelp = settings.ShowBatchesScreenHelp = false;
            // The first run's setup (examples, index, cloud restore) is over when it clears its flag.
            for (var i = 0; i < 6 && settings.FirstTimeRun; i++)
                await Until(() => !settings.FirstTimeRun);
            // The cloud provider that the first run took over from the old app's settings; the tests start with none.
            RestoredCloudProvider = settings.CloudProvider;
            // A sync that finds the provider signing in at the same time (the main menu's cloud timer) does nothing; the next one goes.
            bool Reached() => Directory.Exists(Path.Combine(FtpServer.Instance.Root, "TalriZa 2.0", "Data"));
            for (var i = 0; i < 5 && RestoredCloudProvider != null && !Reached(); i++)
                await Galtadex.Mobile.FreshIOC.Container.Resolve<TalriZa.Services.ICloudService>().Sync();
            RestoredSyncReachedServer = Reached();
            settings.CloudProvider = null;
            legacy.Edit().Remove("CLOUD_STORE").Commit();
            await Until(() => !settings.ShowMainScreenHelp);
        }

        /// <summary>
        /// The index, in the app's private files (ApplicationData).
        /// </summary>
        public static string IndexFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "filesystem.idx");

        /// <summary>
        /// The page model on top once it is a T (a command may push it a moment later).
        /// </summary>
        public static async Task<T> Top<T>() where T : class
        {
            for (var i = 0; i < 100; i++)
            {
                if (TopPage().BindingContext is T pageModel)
                    return pageModel;
                await Task.Delay(20);
            }
            throw new InvalidOperationException("The page on top is " + TopPage().GetType().Name + ", not the page of " + typeof(T).Name + string.Concat(Dialog.Showing.Select(d => "; " + d)));
        }

        /// <summary>
        /// Waits (at most five seconds) until the app has done what the condition asks.
        /// </summary>
        public static async Task Until(Func<bool> condition)
        {
            for (var i = 0; i < 250 && !condition(); i++)
                await Task.Delay(20);
        }

        /// <summary>
        /// Runs a page model's command and lets the main thread carry out what it starts.
        /// </summary>
        public static async Task Run(System.Windows.Input.ICommand command, object parameter = null)
        {
            command.Execute(parameter);
            await Task.Delay(100);
        }

        /// <summary>
        /// Back to the main menu: every modal page closed, the main navigation at its root.
        /// </summary>
        public static async Task Home()
        {
            var main = Xamarin.Forms.Application.Current.MainPage;
            while (main.Navigation.ModalStack.Count > 0)
                await main.Navigation.PopModalAsync(false);
            await main.Navigation.PopToRootAsync(false);
            await Task.Delay(50);
        }

        /// <summary>
        /// The main menu's page model, through which a test opens pages as the menu does.
        /// </summary>
        public static Galtadex.Mobile.FreshBasePageModelBase MainMenu => (Galtadex.Mobile.FreshBasePageModelBase)((NavigationPage)Xamarin.Forms.Application.Current.MainPage).RootPage.BindingContext;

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
