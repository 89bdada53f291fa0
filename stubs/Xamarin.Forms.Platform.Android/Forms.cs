// Stand-in for Xamarin.Forms.Platform.Android's Forms.Init: no Android device, workload or
// Xamarin.Forms renderer can be had here. It installs what Xamarin.Forms asks its platform for:
// the platform services (main thread, timers, assemblies for [assembly: Dependency]), the device
// info and the system resources, with the UI thread run by the text host (TextHost.cs).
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
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        internal static UiThread UiThread { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            UiThread = new UiThread();
            SynchronizationContext.SetSynchronizationContext(UiThread);
            Device.PlatformServices = new PlatformServices(UiThread);
            // The idiom is fixed to Phone here; the real Forms.Init on Android sets Tablet when
            // the device's smallest width is 600 dp or more.
            Device.Info = new HostDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    sealed class PlatformServices : IPlatformServices
    {
        readonly UiThread ui;

        public PlatformServices(UiThread ui)
        {
            this.ui = ui;
        }

        public bool IsInvokeRequired => Thread.CurrentThread != ui.Thread;

        /// <summary>
        /// Always Light here, whatever the system says; on Android this follows the device's night
        /// mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => ui.Post(_ => action(), null);

        public Ticker CreateTicker() => new HostTicker(ui);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        /// <summary>Android's sizes, in scaled pixels.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body => 16,
            NamedSize.Header => 96,
            NamedSize.Title => 24,
            NamedSize.Subtitle => 16,
            NamedSize.Caption => 12,
            _ => 14,
        };

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using var client = new HttpClient();
            return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
        }

        /// <summary>
        /// Throws here; on Android this returns a store in the application's own isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("No isolated storage on this host");

        /// <summary>
        /// Only prints the URI; on Android this starts a view intent that opens it in another app.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("open " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => ui.Post(__ =>
            {
                if (!callback())
                    timer.Dispose();
            }, null), null, interval, interval);
        }

        public void QuitApplication() => Environment.Exit(0);

        /// <summary>Nothing is drawn here, so a native view takes no room.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);
    }

    sealed class HostTicker : Ticker
    {
        readonly UiThread ui;
        Timer timer;

        public HostTicker(UiThread ui)
        {
            this.ui = ui;
        }

        protected override void EnableTimer()
        {
            timer = new Timer(_ => ui.Post(__ => SendSignals(), null), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    /// <summary>A 1080x1920 phone at 3x, held upright.</summary>
    sealed class HostDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary here; on Android it holds the built-in styles, such as the title and
        /// body text styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
