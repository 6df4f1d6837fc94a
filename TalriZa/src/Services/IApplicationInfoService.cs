/*
 * Platform information and actions the shared code needs: app version, API key, metric flag,
 * legacy cloud settings and credentials, storage roots, bundled resources, Google secrets,
 * permission requests and termination.
 */
using System.IO;
using System.Threading.Tasks;
using TalriZa.Model;

namespace TalriZa.Services
{
    public interface IApplicationInfoService
    {
        string AppVersionName { get; }
        string GoogleApiKey { get; }
        bool IsMetric { get; }

        LegacyCloudProviders LegacyCloudProvider { get; }
        DropBoxCredentials LegacyDropBoxCredentials { get; }
        FtpCredentials LegacyFtpCredentials { get; }
        GoogleCredentials LegacyGoogleCredentials { get; }

        string NonSyncedDataRoot { get; }
        string SyncDataRoot { get; }
        string TemporaryRoot { get; }

        Stream GetBundleResource(string fileName);
        Stream GetGoogleSecrets(bool isLegacy);

        /// <summary>
        /// Each permission request gives a Task of bool for the caller to await.
        /// </summary>
        Task<bool> RequestFileSystemPermissions();
        Task<bool> RequestBluetoothPermissions();
        Task<bool> RequestLocationPermissions();

        void Terminate();
    }

    /// <summary>
    /// Cloud providers named by the legacy settings, with None for no provider.
    /// </summary>
    public enum LegacyCloudProviders
    {
        None,
        DropBox,
        Google,
        Ftp
    }
}
