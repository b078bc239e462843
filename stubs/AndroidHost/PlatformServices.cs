// Stands in for the Android phone's Xamarin.Forms platform (Forms.Init of Xamarin.Forms.Platform.Android): platform services, ticker, device info, system styles.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CyleRia.AndroidHost
{
    /// <summary>
    /// Device.PlatformServices of the phone: the main thread is the host's loop; sizes are
    /// estimated from the text, as no native view measures them.
    /// </summary>
    internal sealed class PlatformServices : IPlatformServices
    {
        private static readonly HttpClient Http = new HttpClient();

        private readonly MainLoop _loop;
        private readonly PhoneConsole _console;
        private readonly Action _quit;

        public PlatformServices(MainLoop loop, PhoneConsole console, Action quit)
        {
            _loop = loop;
            _console = console;
            _quit = quit;
        }

        public bool IsInvokeRequired => !_loop.IsLoopThread;

        /// <summary>
        /// Always Light in this stub; Android's platform services report Dark when the system's
        /// night mode is on.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action)
        {
            _loop.Post(action);
        }

        public Ticker CreateTicker()
        {
            return new LoopTicker(_loop);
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
            using (var md5 = MD5.Create())
            {
                var bytes = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                return string.Concat(bytes.Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// Android's named sizes in scaled pixels; Entry and Editor default to 18 as on Android.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Default:
                    if (typeof(Entry).IsAssignableFrom(targetElementType) || typeof(Editor).IsAssignableFrom(targetElementType))
                    {
                        return 18;
                    }

                    return 14;
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                    return 14;
                case NamedSize.Medium:
                    return 17;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Body:
                    return 16;
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Header:
                    return 96;
                case NamedSize.Subtitle:
                    return 16;
                case NamedSize.Title:
                    return 24;
                default:
                    return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return NativeSize.Measure(view, widthConstraint, heightConstraint);
        }

        /// <summary>
        /// As Android's: a failed response gives null.
        /// </summary>
        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await Http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                _console.WriteLine("[platform] GET " + uri + " -> " + (int)response.StatusCode);
                return null;
            }

            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return new IsolatedStorage();
        }

        /// <summary>
        /// Only writes the address to the console, so nothing is opened; Android's starts an
        /// activity with a view intent for the address.
        /// </summary>
        public void OpenUriAction(Uri uri)
        {
            _console.WriteLine("[open-uri] " + uri);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            _loop.StartTimer(interval, callback);
        }

        public void QuitApplication()
        {
            _console.WriteLine("[platform] quit application");
            _quit();
        }
    }

    /// <summary>
    /// Animation frames every 16 ms on the main loop while animations run.
    /// </summary>
    internal sealed class LoopTicker : Ticker
    {
        private readonly MainLoop _loop;
        private int _generation;

        public LoopTicker(MainLoop loop)
        {
            _loop = loop;
        }

        protected override void EnableTimer()
        {
            var generation = ++_generation;
            // A fixed 16 ms timer on the loop; Android's ticker is driven by a repeating
            // ValueAnimator, so its frames follow the display rather than a set interval.
            _loop.StartTimer(TimeSpan.FromMilliseconds(16), () =>
            {
                if (generation != _generation)
                {
                    return false;
                }

                SendSignals();
                return generation == _generation;
            });
        }

        protected override void DisableTimer()
        {
            _generation++;
        }
    }

    /// <summary>
    /// The application's private store (Forms caches downloaded images in it), a folder in the
    /// app's data folder.
    /// </summary>
    internal sealed class IsolatedStorage : IIsolatedStorageFile
    {
        private static string Root
        {
            get
            {
                var root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "isolated-storage");
                Directory.CreateDirectory(root);
                return root;
            }
        }

        private static string Full(string path)
        {
            return Path.Combine(Root, path.TrimStart('/', '\\'));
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
            return Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
        {
            return OpenFileAsync(path, mode, access, FileShare.Read);
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Stream stream = new FileStream(Full(path), mode, access, share);
            return Task.FromResult(stream);
        }
    }

    /// <summary>
    /// Device.Info: the screen in dp and in pixels (density 3 on the phone, 2 on the tablet).
    /// </summary>
    internal sealed class ScreenDeviceInfo : DeviceInfo
    {
        private readonly Size _scaled;
        private readonly double _density;

        public ScreenDeviceInfo(Size scaled, double density)
        {
            _scaled = scaled;
            _density = density;
            // Orientation is set once from the given size and never changes here; on Android,
            // Forms updates it when the device rotates.
            CurrentOrientation = scaled.Width > scaled.Height ? DeviceOrientation.Landscape : DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(_scaled.Width * _density, _scaled.Height * _density);

        public override Size ScaledScreenSize => _scaled;

        public override double ScalingFactor => _density;
    }

    /// <summary>
    /// The Device.Styles resources Android gives every application.
    /// </summary>
    internal sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var dictionary = new ResourceDictionary();
            dictionary[Device.Styles.TitleStyleKey] = LabelStyle(24);
            dictionary[Device.Styles.SubtitleStyleKey] = LabelStyle(16);
            dictionary[Device.Styles.BodyStyleKey] = LabelStyle(14);
            dictionary[Device.Styles.CaptionStyleKey] = LabelStyle(12);
            dictionary[Device.Styles.ListItemTextStyleKey] = LabelStyle(16);
            dictionary[Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14);
            return dictionary;
        }

        private static Style LabelStyle(double fontSize)
        {
            var style = new Style(typeof(Label));
            style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = fontSize });
            return style;
        }
    }
}
