// Stand-in for Xamarin.Forms.Platform.Android's Forms class: Init installs the platform services that
// Xamarin.Forms needs (the main-thread dispatcher, timers, the platform name, named sizes and the
// system resources) and keeps the activity it was given as Forms.Context.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static Context Context { get; private set; }

        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            // On Android the app's private files folder is what .NET calls ApplicationData; here it
            // is files/ under the data folder (.NET reads it from XDG_CONFIG_HOME on Linux).
            System.Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Android.StandIn.DataPath("files"));
            if (IsInitialized)
            {
                return;
            }

            Device.PlatformServices = new AndroidPlatformServices();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, AndroidSystemResourcesProvider>();
            IsInitialized = true;
        }

        private sealed class AndroidPlatformServices : IPlatformServices
        {
            private static readonly HttpClient _http = new HttpClient();

            public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

            public string RuntimePlatform => Device.Android;

            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Enqueue(action);

            public Ticker CreateTicker() => new MainThreadTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                var bytes = MD5.HashData(Encoding.UTF8.GetBytes(input));
                var hex = new StringBuilder(bytes.Length * 2);
                foreach (var b in bytes)
                {
                    hex.Append(b.ToString("x2"));
                }
                return hex.ToString();
            }

            /// <summary>
            /// Android's text sizes in scaled pixels, as the Forms Android platform maps them.
            /// </summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Body: return 16;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Header: return 96;
                    case NamedSize.Subtitle: return 16;
                    case NamedSize.Title: return 24;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => _http.GetStreamAsync(uri, cancellationToken);

            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("The Android stand-in has no isolated storage.");

            public void OpenUriAction(Uri uri) => Console.WriteLine("Android: view " + uri);

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => Looper.MainLooper.Enqueue(() =>
                {
                    if (callback())
                    {
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                    }
                    else
                    {
                        timer.Dispose();
                    }
                }), null, interval, Timeout.InfiniteTimeSpan);
            }

            public void QuitApplication()
            {
            }

            /// <summary>
            /// Nothing is drawn, so native views measure as empty.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
        }

        /// <summary>
        /// Drives Forms animations at about 60 frames a second on the main thread.
        /// </summary>
        private sealed class MainThreadTicker : Ticker
        {
            private Timer _timer;

            protected override void EnableTimer()
            {
                _timer = new Timer(_ => Looper.MainLooper.Enqueue(() => SendSignals()), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        private sealed class AndroidSystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }
    }
}
