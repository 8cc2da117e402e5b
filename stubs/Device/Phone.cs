// The phone stand-in that runs the app (the Android head's part): Xamarin.Forms' platform
// services with a main-thread queue, the app's lifecycle, and the renderer's part of showing
// pages: the visible pages get Appearing and Disappearing, alerts wait for a button, and a web
// view reports Navigated for each new source. Run(command) takes one command and returns the
// screen, so tests can drive the app in-process.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using DorteRel.Customs;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DorteRel.Device
{
    public sealed partial class Phone : IPlatformServices, IDisposable
    {
        readonly string server;
        readonly string data;
        readonly TextWriter output;
        readonly ConcurrentQueue<Action> queue = new();
        readonly SemaphoreSlim posted = new(0);
        readonly List<Timer> timers = new();
        readonly List<AlertArguments> alerts = new();
        readonly ConditionalWeakTable<WebView, WebViewSource> navigated = new();
        List<Page> visible = new();
        SynchronizationContext previous;
        int mainThread;

        public App App { get; private set; }

        public Phone(string server, string data, TextWriter output)
        {
            this.server = server;
            this.data = data;
            this.output = output;
        }

        /// <summary>
        /// Starts the app as the Android head does, and prints the first screen.
        /// </summary>
        public string Start()
        {
            Directory.CreateDirectory(data);
            mainThread = Environment.CurrentManagedThreadId;
            previous = SynchronizationContext.Current;
            HttpWatch.Start();
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext(this));
            Xamarin.Forms.Device.PlatformServices = this;
            Xamarin.Forms.Device.Info = new PhoneInfo();
            Xamarin.Forms.Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
            DependencyService.RegisterSingleton<IDeserializer>(new PropertyStore(Path.Combine(data, "properties.json")));
            DependencyService.RegisterSingleton<Toast>(new PhoneToast(output));
            // An alert only lands in this list and nothing is drawn, where Android opens a dialog.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => alerts.Add(alert));
            Xamarin.Essentials.Platform.Init(data);
            Xamarin.Essentials.Connectivity.NetworkAccess = File.Exists(Path.Combine(data, "network-off")) ? Xamarin.Essentials.NetworkAccess.None : Xamarin.Essentials.NetworkAccess.Internet;
            Constants.MAIN_SERVER_URL = server;

            App = new App();
            App.SendStart();
            Settle();
            return Show();
        }

        /// <summary>
        /// Runs the main loop until it has been quiet for a moment, or for the given time.
        /// </summary>
        void Settle(double seconds = 0)
        {
            var clock = Stopwatch.StartNew();
            // Posted work and timer callbacks run only inside this loop, so between commands they
            // wait in the queue, where an Android main looper runs them at any time; a call
            // without seconds also gives up after 15 seconds even if work is still coming.
            TimeSpan quiet = TimeSpan.FromMilliseconds(400), longest = TimeSpan.FromSeconds(seconds > 0 ? seconds : 15);
            while (clock.Elapsed < longest)
            {
                Realise();
                TimeSpan wait = seconds > 0 ? longest - clock.Elapsed : quiet;
                if (!posted.Wait(wait < TimeSpan.Zero ? TimeSpan.Zero : wait))
                {
                    // Quiet means nothing to run and no request under way.
                    if (seconds <= 0 && HttpWatch.Requests == 0 && HttpWatch.Since > quiet && !Realise()) break;
                    continue;
                }
                if (queue.TryDequeue(out Action action))
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("APP ERROR " + e);
                    }
                }
            }
        }

        /// <summary>
        /// What a renderer does as pages come and go: the pages on screen are created, sent
        /// Appearing, and those gone sent Disappearing; a new web view source is loaded. Says
        /// whether anything changed.
        /// </summary>
        bool Realise()
        {
            bool changed = false;
            var now = new List<Page>();
            Page page = Application.Current?.MainPage;
            while (page != null)
            {
                now.Add(page);
                if (page is Shell shell)
                {
                    if (shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content)
                    {
                        content.GetOrCreateContent();
                    }
                    page = shell.CurrentPage;
                }
                else
                {
                    page = (page as IPageContainer<Page>)?.CurrentPage;
                }
            }
            now.AddRange(Application.Current?.MainPage?.Navigation.ModalStack ?? new List<Page>());
            foreach (Page gone in visible.Where(p => !now.Contains(p)).Reverse())
            {
                gone.SendDisappearing();
                changed = true;
            }
            foreach (Page shown in now.Where(p => !visible.Contains(p)))
            {
                shown.IsPlatformEnabled = true;
                shown.SendAppearing();
                changed = true;
            }
            visible = now;
            foreach (WebView web in visible.SelectMany(p => Descendants(p)).OfType<WebView>())
            {
                if (web.Source != null && (!navigated.TryGetValue(web, out WebViewSource seen) || seen != web.Source))
                {
                    navigated.AddOrUpdate(web, web.Source);
                    string url = (web.Source as UrlWebViewSource)?.Url ?? "about:blank";
                    ((IWebViewController)web).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, web.Source, url, WebNavigationResult.Success));
                    changed = true;
                }
            }
            return changed;
        }

        static IEnumerable<Element> Descendants(Element element)
        {
            foreach (Element child in ((IElementController)element).LogicalChildren)
            {
                yield return child;
                foreach (Element e in Descendants(child))
                {
                    yield return e;
                }
            }
        }

        public void Dispose()
        {
            lock (timers)
            {
                timers.ForEach(t => t.Dispose());
                timers.Clear();
            }
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            SynchronizationContext.SetSynchronizationContext(previous);
        }

        void Post(Action action)
        {
            queue.Enqueue(action);
            posted.Release();
        }

        // IPlatformServices: what the Android head gives Xamarin.Forms.
        public bool IsInvokeRequired => Environment.CurrentManagedThreadId != mainThread;
        /// <summary>
        /// Always Light, where Android reports the system's light or dark setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Xamarin.Forms.Device.Android;
        public void BeginInvokeOnMainThread(Action action) => Post(action);
        public Ticker CreateTicker() => new PhoneTicker(this);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input)));
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        public Color GetNamedColor(string name) => Color.Default;
        public void QuitApplication() => Quit = true;
        /// <summary>
        /// Every view measures 100 by 20 whatever the constraints, where an Android renderer
        /// measures its native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));
        public IIsolatedStorageFile GetUserStoreForApplication() => new AppStorage(Path.Combine(data, "storage"));
        /// <summary>
        /// The address is only printed; Android hands it to another app such as the browser.
        /// </summary>
        public void OpenUriAction(Uri uri) => output.WriteLine("BROWSER " + uri.AbsoluteUri);

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 12,
            NamedSize.Medium => 16,
            NamedSize.Large => 20,
            _ => 14,
        };

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using var client = new HttpClient();
            return await client.GetStreamAsync(uri, cancellationToken);
        }

        /// <summary>
        /// Runs the callback on the main thread after each interval, until it returns false.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Post(() =>
            {
                if (callback())
                {
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                }
                else
                {
                    Forget(timer);
                }
            }), null, interval, Timeout.InfiniteTimeSpan);
            lock (timers)
            {
                timers.Add(timer);
            }
        }

        void Forget(Timer timer)
        {
            timer.Dispose();
            lock (timers)
            {
                timers.Remove(timer);
            }
        }

        /// <summary>
        /// Counts the HTTP requests under way, from .NET's own HTTP diagnostics events.
        /// </summary>
        sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            static int requests;
            static IDisposable watching;

            static readonly Stopwatch last = Stopwatch.StartNew();

            public static int Requests => Volatile.Read(ref requests);

            /// <summary>
            /// The time since a request last started or ended.
            /// </summary>
            public static TimeSpan Since => last.Elapsed;

            public static void Start() => watching ??= DiagnosticListener.AllListeners.Subscribe(new HttpWatch());

            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener") listener.Subscribe(this);
            }

            public void OnNext(KeyValuePair<string, object> e)
            {
                last.Restart();
                if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref requests);
                else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref requests);
            }

            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }

        sealed class MainThreadContext : SynchronizationContext
        {
            readonly Phone phone;

            public MainThreadContext(Phone phone) => this.phone = phone;

            public override void Post(SendOrPostCallback d, object state) => phone.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (!phone.IsInvokeRequired)
                {
                    d(state);
                    return;
                }
                using var done = new ManualResetEventSlim();
                phone.Post(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }

            public override SynchronizationContext CreateCopy() => this;
        }

        sealed class PhoneTicker : Ticker
        {
            readonly Phone phone;
            Timer timer;

            public PhoneTicker(Phone phone) => this.phone = phone;

            /// <summary>
            /// Frames come from a thread-pool timer every 16 ms posted to the queue, so animations
            /// advance only while Settle pumps it, where Android ties them to the display's frames.
            /// </summary>
            protected override void EnableTimer() =>
                timer = new Timer(_ => phone.Post(() => SendSignals()), null, 0, 16);

            protected override void DisableTimer() => timer?.Dispose();
        }

        /// <summary>
        /// The app's own storage (the image cache): a folder in the data folder.
        /// </summary>
        sealed class AppStorage : IIsolatedStorageFile
        {
            readonly string root;

            public AppStorage(string root) => this.root = root;

            string Full(string path) => Path.Combine(root, path);
            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult<DateTimeOffset>(File.GetLastWriteTimeUtc(Full(path)));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }

        sealed class PhoneInfo : DeviceInfo
        {
            /// <summary>
            /// A fixed 1080 by 1920 screen at scale 3 (360 by 640 units), where Android reports the
            /// device's own display.
            /// </summary>
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        sealed class SystemResources : ISystemResourcesProvider
        {
            /// <summary>
            /// An empty dictionary, so the device styles that Android supplies here are absent.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        /// <summary>
        /// The app's toast: printed on the screen's stream.
        /// </summary>
        sealed class PhoneToast : Toast
        {
            readonly TextWriter output;

            public PhoneToast(TextWriter output) => this.output = output;

            public void Show(string message) => output.WriteLine("TOAST " + message);
        }
    }
}
