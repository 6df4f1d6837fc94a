using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.Model;
using TalriZa.PageModels;
using TalriZa.Services;
using Xunit;

namespace TalriZa.Tests
{
    /// <summary>
    /// Cloud sync of the started app with each provider, signed in from the providers page as in
    /// Settings: Google Drive and Dropbox against their stand-in stores (CloudStores/... under the
    /// data folder), FTP against a local pure-ftpd.
    /// </summary>
    public class CloudTests
    {
        private static T Service<T>() where T : class => FreshIOC.Container.Resolve<T>();

        private static string Root => Service<IIndexingService>().IndexedRoot;

        private static T Provider<T>() where T : class, ICloudProvider => Service<ICloudService>().GetProviders().OfType<T>().Single();

        /// <summary>
        /// A project holding one dry-film batch, indexed; its folder relative to the root.
        /// </summary>
        private static string NewBatch(string project, string batch)
        {
            var models = Service<IModelService>();
            var deck = models.GetBatch<DryFilmThicknessBatch>(models.GetProject(project), batch);
            deck.AddReading(DateTime.Now, new[] { 120.0, double.NaN, double.NaN }, BatchReadingFlags.IncludeInStats);
            models.SyncBatch(deck);
            Service<IIndexingService>().UpdateFolder("Data", true);
            return Path.Combine("Data", project);
        }

        /// <summary>
        /// Picks the provider on the providers page, lets answer sign in, and waits for the page to
        /// close with the provider chosen.
        /// </summary>
        private static async Task SignIn<T>(Func<Task> answer = null) where T : class, ICloudProvider
        {
            // Past the main menu's first-run help, which comes up half a second after the menu.
            await AppHost.Until(() => !Service<ISettingsService>().ShowMainScreenHelp);
            await AppHost.Home();
            await AppHost.MainMenu.CoreMethods.PushPageModel<CloudProvidersPageModel, CloudProvidersPageModelParameter>(new CloudProvidersPageModelParameter());
            var page = await AppHost.Top<CloudProvidersPageModel>();
            page.SelectedItem = page.Providers.First(x => x.CloudProvider is T);
            if (answer != null)
                await answer();
            for (var i = 0; i < 5 && Service<ISettingsService>().CloudProvider != typeof(T).Name; i++)
                await AppHost.Until(() => Service<ISettingsService>().CloudProvider == typeof(T).Name);
            await AppHost.Until(() => Provider<T>().EnabledForCheckAndSync);
            Assert.Equal(typeof(T).Name, Service<ISettingsService>().CloudProvider);
        }

        /// <summary>
        /// Signs in, uploads a new batch, downloads a batch put into the remote folder that stands
        /// for the app's root, and carries a delete each way.
        /// </summary>
        private static async Task UploadAndDownload<T>(string project, string remoteRoot, Func<Task> answer = null) where T : class, ICloudProvider
        {
            try
            {
                await SignIn<T>(answer);
                var folder = NewBatch(project, "Deck");
                await Service<ICloudService>().Sync();
                var uploaded = Path.Combine(remoteRoot, folder, "Deck.el3");
                Assert.True(File.Exists(uploaded), uploaded + " was not uploaded");
                Assert.Equal(File.ReadAllBytes(Path.Combine(Root, folder, "Deck.el3")), File.ReadAllBytes(uploaded));

                File.Copy(uploaded, Path.Combine(remoteRoot, folder, "Remote.el3"));
                await Service<ICloudService>().Sync();
                Assert.True(File.Exists(Path.Combine(Root, folder, "Remote.el3")));
                Assert.Equal(IndexedType.DryFilmThicknessBatchFile,
                    Service<IIndexingService>().GetIndexed(folder).Single(x => Path.GetFileName(x.FilePath) == "Remote.el3").IndexedType);

                // A batch changed on the remote side replaces the local one.
                var models = Service<IModelService>();
                var other = models.GetBatch<DryFilmThicknessBatch>(models.GetProject(project + " other"), "Other");
                other.AddReading(DateTime.Now, new[] { 130.0, double.NaN, double.NaN }, BatchReadingFlags.IncludeInStats);
                other.AddReading(DateTime.Now, new[] { 140.0, double.NaN, double.NaN }, BatchReadingFlags.IncludeInStats);
                models.SyncBatch(other);
                File.Copy(other.SqliteFilePath, uploaded, true);
                File.SetLastWriteTime(uploaded, DateTime.Now.AddMinutes(5));
                await Service<ICloudService>().Sync();
                Assert.Equal(File.ReadAllBytes(uploaded), File.ReadAllBytes(Path.Combine(Root, folder, "Deck.el3")));
                Assert.Equal(2, models.GetBatch<DryFilmThicknessBatch>(models.GetProject(project), "Deck").RowCount);

                // Deletes go both ways: a local one to the remote store, a remote one to the project.
                File.Delete(Path.Combine(Root, folder, "Remote.el3"));
                Service<IIndexingService>().UpdateFile(Path.Combine(folder, "Remote.el3"));
                File.Delete(uploaded);
                await Service<ICloudService>().Sync();
                Assert.False(File.Exists(Path.Combine(remoteRoot, folder, "Remote.el3")));
                Assert.False(File.Exists(Path.Combine(Root, folder, "Deck.el3")));
                await AppHost.Until(() => Service<ICloudService>().CloudActions.Count == 0);
                Assert.Empty(Service<ICloudService>().CloudActions);
            }
            finally
            {
                Service<ISettingsService>().CloudProvider = null;
            }
        }

        private static string Store(string provider) => Path.Combine(AppHost.DataFolder, "CloudStores", provider);

        [Fact]
        public Task GoogleDriveUploadsANewBatchAndDownloadsARemoteOne() => MainThread.Run(async () =>
        {
            Google.Apis.Auth.OAuth2.GoogleWebAuthorizationBroker.CodeReceiver = uri => Task.FromResult("standin-code");
            await UploadAndDownload<GoogleCloudProvider>("CloudGoogle", Path.Combine(Store("GoogleDrive"), "TalriZa 2.0"));
        });

        [Fact]
        public Task DropboxUploadsANewBatchAndDownloadsARemoteOne() => MainThread.Run(async () =>
        {
            Android.StandIn.BrowserAnswer = url => Dropbox.Api.PKCEOAuthFlow.Approve(new Uri(url)).AbsoluteUri;
            await UploadAndDownload<DropBoxCloudProvider>("CloudDropbox", Store("Dropbox"));
        });

        [Fact]
        public Task FtpUploadsANewBatchAndDownloadsARemoteOne() => MainThread.Run(async () =>
        {
            var server = FtpServer.Instance;
            await UploadAndDownload<FtpCloudProvider>("CloudFtp", Path.Combine(server.Root, "TalriZa 2.0"), () => EnterFtp(server.Port, FtpServer.Password));
        });

        /// <summary>
        /// The actions that a scan queues for a changed file are stored as they are queued, and a
        /// load of the stored state brings back the same ones.
        /// </summary>
        [Fact]
        public Task QueuedActionsAreKeptAcrossALoad() => MainThread.Run(async () =>
        {
            Google.Apis.Auth.OAuth2.GoogleWebAuthorizationBroker.CodeReceiver = uri => Task.FromResult("standin-code");
            try
            {
                await SignIn<GoogleCloudProvider>();
                NewBatch("CloudKept", "Deck");
                Assert.True(await Service<ICloudService>().ScanForChanges());
                var queued = Service<ICloudService>().CloudActions.Select(x => x.FileInfo.FileName).OrderBy(x => x).ToList();
                Assert.Contains(queued, x => x.Contains("CloudKept"));

                await Service<ICloudService>().Load();
                Assert.Equal(queued, Service<ICloudService>().CloudActions.Select(x => x.FileInfo.FileName).OrderBy(x => x));
            }
            finally
            {
                Service<ISettingsService>().CloudProvider = null;
            }
        });

        /// <summary>
        /// The first run took over the old app's FTP settings (AppHost sets them before the start):
        /// FTP became the provider, and its first sync (AppHost's) reached the stored server as the
        /// stored user.
        /// </summary>
        [Fact]
        public Task FirstRunRestoresTheLegacyFtpSettings() => MainThread.Run(() =>
        {
            Assert.Equal(nameof(FtpCloudProvider), AppHost.RestoredCloudProvider);
            Assert.True(AppHost.RestoredSyncReachedServer);
        });

        /// <summary>
        /// A sync cancelled as it starts carries out none of its actions, which stay queued for the
        /// next sync.
        /// </summary>
        [Fact]
        public Task CancelledSyncLeavesItsActionsForTheNext() => MainThread.Run(async () =>
        {
            Android.StandIn.BrowserAnswer = url => Dropbox.Api.PKCEOAuthFlow.Approve(new Uri(url)).AbsoluteUri;
            try
            {
                await SignIn<DropBoxCloudProvider>();
                await Service<ICloudService>().Sync();
                var folder = NewBatch("CloudCancelled", "Deck");
                var uploaded = Path.Combine(Store("Dropbox"), folder, "Deck.el3");

                var sync = Service<ICloudService>().Sync();
                await Service<ICloudService>().CancelSync();
                await sync;
                Assert.False(File.Exists(uploaded));
                Assert.False(Service<ICloudService>().Syncing);

                await Service<ICloudService>().Sync();
                Assert.True(File.Exists(uploaded));
            }
            finally
            {
                Service<ISettingsService>().CloudProvider = null;
            }
        });

        [Fact]
        public Task FtpFailedLoginIsReportedOnce() => MainThread.Run(async () =>
        {
            var server = FtpServer.Instance;
            var alerts = 0;
            var answer = Android.StandIn.DialogAnswer;
            Android.StandIn.DialogAnswer = dialog =>
            {
                if (dialog.Title?.StartsWith("Authentication") ?? false)
                {
                    alerts++;
                    return "OK";
                }
                return answer(dialog);
            };
            try
            {
                await AppHost.MainMenu.CoreMethods.PushPageModel<CloudProvidersPageModel, CloudProvidersPageModelParameter>(new CloudProvidersPageModelParameter());
                var page = await AppHost.Top<CloudProvidersPageModel>();
                page.SelectedItem = page.Providers.First(x => x.CloudProvider is FtpCloudProvider);
                await EnterFtp(server.Port, "wrong");
                for (var i = 0; i < 3 && alerts == 0; i++)
                    await AppHost.Until(() => alerts > 0);
                Assert.Equal(1, alerts);
            }
            finally
            {
                Android.StandIn.DialogAnswer = answer;
                Service<ISettingsService>().CloudProvider = null;
            }
        });

        /// <summary>
        /// Fills in the FTP settings page that the provider's sign-in opens, and taps Done.
        /// </summary>
        private static async Task EnterFtp(int port, string password)
        {
            var settings = await AppHost.Top<CloudFtpSettingsPageModel>();
            settings.HostName = "127.0.0.1";
            settings.Port = port;
            settings.UserName = FtpServer.User;
            settings.Password = password;
            await AppHost.Run(settings.DoneCommand);
        }
    }

    /// <summary>
    /// A pure-ftpd (Debian's pure-ftpd, which .ci/run installs) on 127.0.0.1 and a free port, with a
    /// virtual user of its own chrooted to a temp folder; started once, stopped when the tests end.
    /// </summary>
    public sealed class FtpServer
    {
        public const string User = "talriza";
        public const string Password = "secret";

        // Password's SHA-512 crypt, as `openssl passwd -6 -salt talriza secret` makes it (pure-pw's
        // own hash takes seconds a login).
        private const string PasswordHash = "$6$talriza$S7/gTpqKpIKuJZPmpqOyqFR.YW01/Qw6OtRL2QefPuDBD27SZO7c1YqSFSx/D8qEpNDYcTMjwpdR3jXqg0zlF0";

        private static readonly Lazy<FtpServer> Started = new Lazy<FtpServer>(() => new FtpServer());

        public static FtpServer Instance => Started.Value;

        public string Root { get; }

        public int Port { get; }

        private FtpServer()
        {
            var folder = Path.Combine(Path.GetTempPath(), "talriza-ftp-" + Guid.NewGuid().ToString("N"));
            Root = Path.Combine(folder, "root");
            Directory.CreateDirectory(Root);
            // The virtual user runs as nobody, so it may write to its root.
            File.SetUnixFileMode(Root, (UnixFileMode)Convert.ToInt32("777", 8));
            File.WriteAllText(Path.Combine(folder, "passwd"), $"{User}:{PasswordHash}:65534:65534::{Root}/./::::::::::::\n");
            Exec("pure-pw", "mkdb", Path.Combine(folder, "pdb"), "-f", Path.Combine(folder, "passwd")).WaitForExit();

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var server = Exec(File.Exists("/usr/sbin/pure-ftpd") ? "/usr/sbin/pure-ftpd" : "pure-ftpd",
                "-S", "127.0.0.1," + Port, "-l", "puredb:" + Path.Combine(folder, "pdb"), "-E", "-A", "-H", "-4");
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { server.Kill(true); } catch { } };
            for (var i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port))
                        return;
                }
                catch (SocketException)
                {
                    System.Threading.Thread.Sleep(50);
                }
            }
            throw new InvalidOperationException("pure-ftpd did not start on port " + Port);
        }

        private static Process Exec(string file, params string[] arguments)
        {
            var start = new ProcessStartInfo(file);
            foreach (var argument in arguments)
                start.ArgumentList.Add(argument);
            return Process.Start(start);
        }
    }
}
