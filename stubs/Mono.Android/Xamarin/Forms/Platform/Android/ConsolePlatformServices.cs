// Stands in for Xamarin.Forms' Android platform services (AndroidPlatformServices, the Android
// ticker, device info and system resources): the main thread is the stand-in's main loop,
// named font sizes are Android's, and the screen is a phone's or a tablet's.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    internal sealed class ConsolePlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();

        public bool IsInvokeRequired
        {
            get { return !MainLoop.IsMainThread; }
        }

        public OSAppTheme RequestedTheme
        {
            // Always Light here, whatever the device's night mode; Xamarin.Forms on Android takes
            // the theme from the UI mode in the device configuration.
            get { return OSAppTheme.Light; }
        }

        public string RuntimePlatform
        {
            get { return Device.Android; }
        }

        public void BeginInvokeOnMainThread(Action action)
        {
            MainLoop.Post(action);
        }

        public Ticker CreateTicker()
        {
            return new LoopTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        }

        /// <summary>Android's sizes in scaled pixels.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                    return 14;
                case NamedSize.Medium:
                    return useOldSizes ? 18 : 17;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Body:
                    return 16;
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Header:
                    return 96;
                case NamedSize.Title:
                    return 24;
                case NamedSize.Subtitle:
                    return 16;
                default:
                    return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            HttpResponseMessage response = await http.GetAsync(uri, cancellationToken);
            return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync(cancellationToken) : null;
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return new FolderStorage(Path.Combine(HostSettings.DataFolder, "isolated"));
        }

        public void OpenUriAction(Uri uri)
        {
            // Only prints the link, where Xamarin.Forms on Android starts an activity with a view
            // intent for it.
            MainLoop.Print("[open uri] " + uri);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            MainLoop.StartTimer(interval, callback);
        }

        public void QuitApplication()
        {
            ConsoleHost.Quit();
        }

        /// <summary>Nothing is drawn, so native views take no room.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Always zero, where Xamarin.Forms on Android measures the view's native renderer to
            // get its size.
            return new SizeRequest(Size.Zero);
        }
    }

    /// <summary>Drives Xamarin.Forms animations from a 16 ms timer on the main loop.</summary>
    internal sealed class LoopTicker : Ticker
    {
        int generation;
        bool running;

        protected override void EnableTimer()
        {
            if (running)
            {
                return;
            }
            running = true;
            int mine = ++generation;
            MainLoop.StartTimer(TimeSpan.FromMilliseconds(16), () =>
            {
                if (!running || mine != generation)
                {
                    return false;
                }
                SendSignals(-1);
                return running && mine == generation;
            });
        }

        protected override void DisableTimer()
        {
            running = false;
        }
    }

    /// <summary>A phone of 1080 x 1920 pixels at 3x, or a tablet of 1600 x 2560 at 2x.</summary>
    internal sealed class ConsoleDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize
        {
            // Fixed sizes chosen only by HostSettings.IsTablet, where a real device reports its
            // own display metrics; for example a phone gives 1080 x 1920 pixels at a factor of 3,
            // so 360 x 640 scaled, and a tablet 1600 x 2560 at 2, so 800 x 1280.
            get { return HostSettings.IsTablet ? new Size(1600, 2560) : new Size(1080, 1920); }
        }

        public override Size ScaledScreenSize
        {
            get { return new Size(PixelScreenSize.Width / ScalingFactor, PixelScreenSize.Height / ScalingFactor); }
        }

        public override double ScalingFactor
        {
            get { return HostSettings.IsTablet ? 2 : 3; }
        }
    }

    /// <summary>The system text styles Device.Styles names, at Android's sizes.</summary>
    internal sealed class ConsoleSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            ResourceDictionary resources = new ResourceDictionary();
            resources[Device.Styles.TitleStyleKey] = LabelStyle(24);
            resources[Device.Styles.SubtitleStyleKey] = LabelStyle(16);
            resources[Device.Styles.BodyStyleKey] = LabelStyle(16);
            resources[Device.Styles.CaptionStyleKey] = LabelStyle(12);
            resources[Device.Styles.ListItemTextStyleKey] = LabelStyle(16);
            resources[Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14);
            return resources;
        }

        static Style LabelStyle(double fontSize)
        {
            Style style = new Style(typeof(Label));
            style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = fontSize });
            return style;
        }
    }

    /// <summary>The application's isolated storage: a folder in its data folder.</summary>
    internal sealed class FolderStorage : IIsolatedStorageFile
    {
        readonly string root;

        public FolderStorage(string root)
        {
            this.root = root;
            Directory.CreateDirectory(root);
        }

        string Full(string path)
        {
            return Path.Combine(root, path);
        }

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path)
        {
            return Task.FromResult(Directory.Exists(Full(path)));
        }

        public Task<bool> GetFileExistsAsync(string path)
        {
            return Task.FromResult(File.Exists(Full(path)));
        }

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
        {
            return Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(Full(path))));
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
        {
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access));
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }
}
