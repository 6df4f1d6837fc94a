using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace Galtadex.Mobile.Droid
{
    /// <summary>
    /// Scans a barcode with the device's scanner app: its SCAN action, started for a result, gives
    /// the text as SCAN_RESULT.
    /// </summary>
    public class BarcodeService : IBarcodeService
    {
        public const string ScanAction = "com.galtadex.mobile.SCAN";
        public const string ScanResultExtra = "SCAN_RESULT";

        public async Task<string> ScanBarCode()
        {
            var (result, data) = await ActivityResults.StartAsync(new Intent(ScanAction));
            return result == Result.Ok ? data?.GetStringExtra(ScanResultExtra) : null;
        }
    }
}
