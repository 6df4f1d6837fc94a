/*
 * Three xUnit facts, each run through MainThread.Run, check the app's Android side as AppHost set
 * it up: how legacy cloud settings in the default shared preferences reach
 * IApplicationInfoService, which names of AppHost.Gauges the classic Bluetooth picker lists, and
 * how the batches page's foldable list is drawn by its Android renderer. They touch state other
 * tests share, such as the shared preferences, AppHost.Answers and the pages left showing. The
 * first fact removes CLOUD_STORE again, and the second cancels its picker.
 */
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Preferences;
using Galtadex.Mobile;
using TalriZa.PageModels;
using TalriZa.Services;
using Xunit;

namespace TalriZa.Tests
{
    /// <summary>
    /// The app's Android part on the Android stand-in.
    /// </summary>
    public class AndroidTests
    {
        [Fact]
        public Task LegacyCloudSettingsAreReadFromTheDefaultSharedPreferences() => MainThread.Run(() =>
        {
            var preferences = PreferenceManager.GetDefaultSharedPreferences(Xamarin.Forms.Forms.Context.ApplicationContext);
            // Commit writes the four keys at once, so the service resolved below reads them on its
            // first use; port 2121 and user site are what the assertion expects back.
            preferences.Edit().PutString("CLOUD_STORE", "FTP").PutString("CLOUD_STORE_HOST", "localhost").PutInt("CLOUD_STORE_PORT", 2121).PutString("CLOUD_STORE_USERNAME", "site").Commit();
            try
            {
                var info = FreshIOC.Container.Resolve<IApplicationInfoService>();

                Assert.Equal(LegacyCloudProviders.Ftp, info.LegacyCloudProvider);
                Assert.Equal(("localhost", 2121, "site"), (info.LegacyFtpCredentials.HostName, info.LegacyFtpCredentials.Port, info.LegacyFtpCredentials.UserName));
            }
            finally
            {
                // Only CLOUD_STORE is removed, in finally so a failed assertion still clears it;
                // the host, port and user keys stay behind.
                preferences.Edit().Remove("CLOUD_STORE").Commit();
            }
        });

        [Fact]
        public Task BluetoothPickerListsOnlyTheDevicesWhoseNamesTheAppAccepts() => MainThread.Run(async () =>
        {
            // DialogAnswer looks answers up by the start of the title, so without this entry the
            // picker gets no answer and stays on screen for the test to read.
            AppHost.Answers.Remove("Select a Bluetooth device");
            ((MainMenuPageModel)AppHost.MainMenu).BluetoothClassicCommand.Execute(null);
            // E-500-123456 is a 500 in AppHost.Gauges, so its name in a dialog's choices means the
            // picker has filled; Until gives up after five seconds and Single below then fails.
            await AppHost.Until(() => Dialog.Showing.Any(d => d.Choices.Contains("E-500-123456")));
            var picker = Dialog.Showing.Single(d => d.Title == "Select a Bluetooth device");

            // Headset-77 is in AppHost.Gauges as a 500 but with a name no gauge type has, so it
            // must be missing from the choices.
            Assert.DoesNotContain("Headset-77", picker.Choices);
            // Cancelling closes the picker so no later test finds it among Dialog.Showing.
            picker.Cancel();
        });

        /// <summary>
        /// The batches page's foldable list, on screen, gets its Android renderer: a header from
        /// list_header for the group, and the group's rows once its toggle is clicked.
        /// </summary>
        [Fact]
        public Task FoldableListGetsItsRendererWithHeaderAndRowsOnExpanding() => MainThread.Run(async () =>
        {
            var models = FreshIOC.Container.Resolve<IModelService>();
            // Two batches, Deck and Hull, are saved into the project Folded before the index is
            // updated from the Data folder.
            var project = models.GetProject("Folded");
            foreach (var name in new[] { "Deck", "Hull" })
                models.SyncBatch(models.GetBatch<TalriZa.Model.DryFilmThicknessBatch>(project, name));
            FreshIOC.Container.Resolve<IIndexingService>().UpdateFolder("Data", true);
            await AppHost.MainMenu.CoreMethods.PushPageModel<BatchesPageModel, BatchesPageModelParameter>(new BatchesPageModelParameter(project, ""), true);
            await AppHost.Top<BatchesPageModel>();
            var list = (FoldableListView)AppHost.TopPage().FindByName("ListView");
            // The renderer is the one Xamarin.Forms made for this very list, so its Control is the
            // native view whose children are counted.
            var renderer = (Galtadex.Mobile.Droid.FoldableListViewRenderer)Xamarin.Forms.Platform.Android.Platform.GetRenderer(list);
            // Two children before the toggle is clicked; the click must add two more, as many as
            // the batches synced above.
            await AppHost.Until(() => renderer.Control.ChildCount == 2);

            var header = renderer.Control.GetChildAt(0);
            // The header's title must read the dry film thickness text from AppResources, the
            // group's name.
            Assert.Equal(TalriZa.Portable.AppResources.DryFilmThickness, header.FindViewById<Android.Widget.TextView>(Galtadex.Mobile.Droid.Resource.Id.header_title).Text);
            header.FindViewById(Galtadex.Mobile.Droid.Resource.Id.btn_expand_toggle).PerformClick();
            await AppHost.Until(() => renderer.Control.ChildCount == 4);
            // Repeats the count because Until returns after five seconds even when the condition
            // never held.
            Assert.Equal(4, renderer.Control.ChildCount);
        });
    }
}
