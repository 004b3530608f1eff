// Stand-in for the phone and for Xamarin.Forms' platform (Android): the services Forms asks the device
// for, and one UI thread whose queue the phone host pumps.
using System.Collections.Concurrent;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneHost
{
    /// <summary>
    /// The UI thread's queue. It counts the async void work in flight, so the host can tell when the app
    /// has nothing left to do.
    /// </summary>
    public class UiContext : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback, object)> queue = new();
        int running;
        public int UiThread;

        public int Running => running;

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Environment.CurrentManagedThreadId == UiThread) d(state);
            else { using var done = new ManualResetEventSlim(); Post(_ => { try { d(state); } finally { done.Set(); } }, null); done.Wait(); }
        }

        public override void OperationStarted() => Interlocked.Increment(ref running);

        public override void OperationCompleted() => Interlocked.Decrement(ref running);

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs one queued item, waiting up to the timeout for one; false when none came.</summary>
        public bool RunOne(int timeoutMs, Action<Exception> crashed)
        {
            if (!queue.TryTake(out var item, timeoutMs)) return false;
            try { item.Item1(item.Item2); }
            catch (Exception ex) { crashed(ex); }
            return true;
        }
    }

    public class PlatformServices : IPlatformServices
    {
        readonly UiContext ui;

        public PlatformServices(UiContext ui) { this.ui = ui; }

        public bool IsInvokeRequired => Environment.CurrentManagedThreadId != ui.UiThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// The theme is always Light in this stub, whatever the host machine uses, unlike a device,
        /// where Forms reports the phone's own theme setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => ui.Post(_ => action(), null);

        public Ticker CreateTicker() => new StillTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        public string GetMD5Hash(string input) => GetHash(input);

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Medium => 16, NamedSize.Large => 20,
            NamedSize.Title => 24, NamedSize.Subtitle => 18, NamedSize.Caption => 11, _ => 14
        };

        /// <summary>
        /// Every named color comes back as Color.Default here, unlike the Android platform, which
        /// looks the name up among the system colors.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => new AppStore();

        /// <summary>
        /// A link is only printed to the console in this stub; on a device the platform hands the
        /// address to the system to open.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("(opens " + uri + ")");

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => ui.Post(__ => { if (!callback()) timer.Dispose(); }, null), null, interval, interval);
        }

        public void QuitApplication() { }

        /// <summary>
        /// Every native view measures 0 by 0 here because nothing is rendered, unlike Android,
        /// where the native renderer measures the view against the given constraints.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));

        /// <summary>Nothing is drawn, so animations never tick.</summary>
        class StillTicker : Ticker
        {
            protected override void EnableTimer() { }
            protected override void DisableTimer() { }
        }
    }

    /// <summary>The app's private storage: a folder under the machine's temporary folder.</summary>
    class AppStore : IIsolatedStorageFile
    {
        static readonly string Root = Path.Combine(Path.GetTempPath(), "sealcheck-store");

        static string Full(string path) => Path.Combine(Root, path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    public class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
