using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Galtadex.Mobile;
using Galtadex.Mobile.Droid;
using TalriZa.Controls;
using TalriZa.Droid.Services;
using TalriZa.Helpers;
using TalriZa.PageModels;
using TalriZa.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace TalriZa.Droid
{
    /// <summary>
    /// The activity that hosts the Forms app: it sets up Forms, registers the platform services
    /// and renderers, and loads the App. It also asks for the permissions the services need.
    /// </summary>
    [Activity(Label = "TalriZa", Theme = "@style/Theme.Splash", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class MainActivity : FormsAppCompatActivity
    {
        private const int StorageRequest = 1;
        private const int BluetoothRequest = 2;
        private const int LocationRequest = 3;

        private readonly Dictionary<int, TaskCompletionSource<bool>> _permissionRequests = new Dictionary<int, TaskCompletionSource<bool>>();

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Forms.Init(this, bundle);
            // The SQLite engine of the bundle package, which the projects, batches and index use.
            SQLitePCL.Batteries_V2.Init();

            var ioc = FreshIOC.Container;
            var applicationInfoService = new ApplicationInfoService();
            ioc.Register<IApplicationInfoService>(applicationInfoService);
            ioc.Register<IBluetoothService>(new BluetoothService(applicationInfoService));
            ioc.Register<TalriZa.Services.Gauges.IBluetoothLEService>(new TalriZa.Services.Gauges.BluetoothLEService(new triaxis.BluetoothLE.Droid.BluetoothLE(this), ioc.Resolve<IBluetoothService>()));
            ioc.Register<ILocalize>(new Localize());
            ioc.Register<ILogService>(new LogService());
            ioc.Register<IConnectivity>(new Connectivity());
            ioc.Register<IEmailService>(new EmailService());
            ioc.Register<IFilePicker>(new FilePicker());
            ioc.Register<IMedia>(new Media());
            ioc.Register<IBarcodeService>(new BarcodeService());
            ioc.Register<IImageSourceRaw>(new ImageSourceRaw());
            ioc.Register<IBrowser>(new Browser());
            ioc.Register<IPdfViewer>(new PdfViewer());

            RendererRegistry.Register<PdfView, PdfViewRenderer>();
            RendererRegistry.Register<FoldableListView, FoldableListViewRenderer>();
            RendererRegistry.Register<TableView, TableViewRendererEx>();

            LoadApplication(new App());
        }

        public Task<bool> RequestStoragePermissions()
        {
            return RequestPermissions(StorageRequest, Manifest.Permission.ReadExternalStorage, Manifest.Permission.WriteExternalStorage);
        }

        /// <summary>
        /// Android 12 and later ask for scanning and connecting, earlier versions for Bluetooth;
        /// both with the location that discovery needs and ApplicationInfoService checks.
        /// </summary>
        public Task<bool> RequestBluetoothPermissions()
        {
            return Build.VERSION.SdkInt >= BuildVersionCodes.S
                ? RequestPermissions(BluetoothRequest, Manifest.Permission.BluetoothScan, Manifest.Permission.BluetoothConnect, Manifest.Permission.AccessFineLocation)
                : RequestPermissions(BluetoothRequest, Manifest.Permission.Bluetooth, Manifest.Permission.BluetoothAdmin, Manifest.Permission.AccessFineLocation);
        }

        public Task<bool> HasLocationPermissions()
        {
            return Task.FromResult(ContextCompat.CheckSelfPermission(this, Manifest.Permission.AccessFineLocation) == Permission.Granted);
        }

        public Task<bool> RequestLocationPermissions()
        {
            return RequestPermissions(LocationRequest, Manifest.Permission.AccessCoarseLocation, Manifest.Permission.AccessFineLocation);
        }

        /// <summary>
        /// True when every permission is granted, at once when they already are.
        /// </summary>
        private Task<bool> RequestPermissions(int requestCode, params string[] permissions)
        {
            if (permissions.All(p => ContextCompat.CheckSelfPermission(this, p) == Permission.Granted))
                return Task.FromResult(true);

            var request = new TaskCompletionSource<bool>();
            _permissionRequests[requestCode] = request;
            ActivityCompat.RequestPermissions(this, permissions, requestCode);
            return request.Task;
        }

        /// <summary>
        /// The results of the activities that the host services start go back to them.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            ActivityResults.OnActivityResult(requestCode, resultCode, data);
        }

        /// <summary>
        /// An address of the app's own that the browser was sent to (the Dropbox sign-in's
        /// redirect) goes to whoever waits for it.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            if (intent.Action == Intent.ActionView && intent.Data != null)
                MessagingCenterHelper.Send(this, TalriZaMessages.OpenUrlMessage, intent.DataString);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            if (_permissionRequests.TryGetValue(requestCode, out var request))
            {
                _permissionRequests.Remove(requestCode);
                request.TrySetResult(grantResults.All(x => x == Permission.Granted));
            }
        }
    }
}
