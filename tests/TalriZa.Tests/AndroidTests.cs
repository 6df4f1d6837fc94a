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
            preferences.Edit().PutString("CLOUD_STORE", "FTP").PutString("CLOUD_STORE_HOST", "localhost").PutInt("CLOUD_STORE_PORT", 2121).PutString("CLOUD_STORE_USERNAME", "site").Commit();
            try
            {
                var info = FreshIOC.Container.Resolve<IApplicationInfoService>();

                Assert.Equal(LegacyCloudProviders.Ftp, info.LegacyCloudProvider);
                Assert.Equal(("localhost", 2121, "site"), (info.LegacyFtpCredentials.HostName, info.LegacyFtpCredentials.Port, info.LegacyFtpCredentials.UserName));
            }
            finally
            {
                preferences.Edit().Remove("CLOUD_STORE").Commit();
            }
        });

        [Fact]
        public Task BluetoothPickerListsOnlyTheDevicesWhoseNamesTheAppAccepts() => MainThread.Run(async () =>
        {
            AppHost.Answers.Remove("Select a Bluetooth device");
            ((MainMenuPageModel)AppHost.MainMenu).BluetoothClassicCommand.Execute(null);
            await AppHost.Until(() => Dialog.Showing.Any(d => d.Choices.Contains("E-500-123456")));
            var picker = Dialog.Showing.Single(d => d.Title == "Select a Bluetooth device");

            Assert.DoesNotContain("Headset-77", picker.Choices);
            picker.Cancel();
        });
    }
}
