// Stand-in for Xamarin.Forms.Platform.Android (the Forms Android backend of the Xamarin.Forms package) and its
// Forms.Init: what RalriVio.Droid calls (Forms.Init, FormsAppCompatActivity.LoadApplication, the entry and web view renderer
// bases, ColorExtensions.ToAndroid), plus the platform under them: a main loop (the UI thread), the platform
// services, and a pass after each batch of work that shows the current pages as Android's renderers would
// (IsPlatformEnabled, Appearing/Disappearing, the screen's size, exported renderers created for their elements).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using System.Runtime.CompilerServices;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AColor = Android.Graphics.Color;
using AView = Android.Views.View;
using Application = Xamarin.Forms.Application;
using Color = Xamarin.Forms.Color;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportCellAttribute : HandlerAttribute
    {
        public ExportCellAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportImageSourceHandlerAttribute : HandlerAttribute
    {
        public ExportImageSourceHandlerAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>The activity Forms was started in.</summary>
        public static Android.Content.Context Context { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute), typeof(ExportCellAttribute), typeof(ExportImageSourceHandlerAttribute) });
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The UI thread: a single thread that runs posted work in order, with a SynchronizationContext so that awaits
    /// started on it continue on it. Run makes the calling thread the main thread. After each batch of work the
    /// Idle handlers run (the platform's pass over the shown pages).
    /// </summary>
    public static class MainLoop
    {
        static readonly object Gate = new object();
        static readonly Queue<Action> Pending = new Queue<Action>();
        static Thread _thread;
        static bool _busy;

        public static bool IsMainThread => _thread != null && Thread.CurrentThread == _thread;

        public static bool IsRunning => _thread != null;

        /// <summary>Raised on the main thread each time the posted work has all run.</summary>
        public static event Action Idle;

        /// <summary>An exception a posted action threw (the app would crash on a phone); printed and kept here.</summary>
        public static event Action<Exception> Crashed;

        public static void Post(Action action)
        {
            lock (Gate)
            {
                Pending.Enqueue(action);
                Monitor.PulseAll(Gate);
            }
        }

        /// <summary>Runs the loop on the calling thread until the token is cancelled.</summary>
        public static void Run(CancellationToken token)
        {
            lock (Gate)
            {
                if (_thread != null)
                    throw new InvalidOperationException("The main loop is already running");
                _thread = Thread.CurrentThread;
            }
            SynchronizationContext.SetSynchronizationContext(new MainLoopSynchronizationContext());
            using var registration = token.Register(() => { lock (Gate) Monitor.PulseAll(Gate); });
            try
            {
                while (!token.IsCancellationRequested)
                {
                    Action next = null;
                    lock (Gate)
                    {
                        if (Pending.Count > 0)
                        {
                            next = Pending.Dequeue();
                            _busy = true;
                        }
                    }
                    if (next != null)
                    {
                        Execute(next);
                        bool drained;
                        lock (Gate) drained = Pending.Count == 0;
                        if (drained)
                            Execute(() => Idle?.Invoke());
                        lock (Gate)
                        {
                            _busy = false;
                            Monitor.PulseAll(Gate);
                        }
                        continue;
                    }
                    lock (Gate)
                    {
                        if (Pending.Count == 0 && !token.IsCancellationRequested)
                            Monitor.Wait(Gate, 250);
                    }
                }
            }
            finally
            {
                lock (Gate) _thread = null;
            }
        }

        static void Execute(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[crash] " + e);
                Crashed?.Invoke(e);
            }
        }

        /// <summary>Runs func on the main thread and waits for its result.</summary>
        public static T Invoke<T>(Func<T> func)
        {
            if (IsMainThread || !IsRunning)
                return func();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try { done.SetResult(func()); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        public static void Invoke(Action action) => Invoke<bool>(() => { action(); return true; });

        /// <summary>Waits until no posted work is pending or running (true), or the timeout passes (false).</summary>
        public static bool WaitIdle(TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            lock (Gate)
            {
                while (Pending.Count > 0 || _busy)
                {
                    var left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                        return false;
                    Monitor.Wait(Gate, left);
                }
            }
            return true;
        }

        sealed class MainLoopSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainLoop.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    /// <summary>The Android side of Xamarin.Forms: main thread, timers, assemblies, sizes and resources.</summary>
    public class AndroidPlatformServices : IPlatformServices
    {
        static readonly HttpClient Http = new HttpClient();

        public bool IsInvokeRequired => !MainLoop.IsMainThread;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => MainLoop.Post(action);

        public Ticker CreateTicker() => new AndroidTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        /// <summary>Android's text sizes in sp.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body => 16,
            NamedSize.Caption => 12,
            NamedSize.Header => 96,
            NamedSize.Subtitle => 16,
            NamedSize.Title => 24,
            _ => targetElementType == typeof(Button) ? 14 : 14,
        };

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await Http.GetAsync(uri, cancellationToken);
            if (!response.IsSuccessStatusCode)
                return null;
            return await response.Content.ReadAsStreamAsync();
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new AppIsolatedStorage();

        public void OpenUriAction(Uri uri) => Console.WriteLine("[intent] android.intent.action.VIEW dat=" + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => MainLoop.Post(() =>
            {
                if (!callback())
                    timer.Dispose();
                else
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication()
        {
            if (Forms.Context is Activity activity)
                activity.Finish();
        }

        /// <summary>A native view's wanted size: text views by their text at the default size, others a touch target.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text = view switch
            {
                Label l => l.Text,
                Button b => b.Text,
                Entry e => string.IsNullOrEmpty(e.Text) ? e.Placeholder : e.Text,
                _ => null,
            };
            var width = text == null ? 48 : Math.Max(48, text.Length * 8);
            if (!double.IsInfinity(widthConstraint))
                width = Math.Min(width, (int)widthConstraint);
            return new SizeRequest(new Size(width, 48), new Size(Math.Min(width, 48), 48));
        }
    }

    sealed class AppIsolatedStorage : IIsolatedStorageFile
    {
        static string Root
        {
            get
            {
                var root = Path.Combine(global::Android.Runtime.DeviceStorage.AppData, ".config", ".isolated-storage");
                Directory.CreateDirectory(root);
                return root;
            }
        }

        static string Full(string path) => Path.Combine(Root, path.TrimStart('/', '\\'));

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    /// <summary>A 60 Hz frame clock on the main loop, running only while animations need it.</summary>
    public class AndroidTicker : Ticker
    {
        Timer _timer;

        protected override void EnableTimer()
        {
            _timer ??= new Timer(_ => MainLoop.Post(() => SendSignals()), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    /// <summary>An Android phone screen: 1080x1920 pixels at 2.625 density (411x731 dp), portrait.</summary>
    public class AndroidDeviceInfo : DeviceInfo
    {
        public AndroidDeviceInfo()
        {
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 1920 / ScalingFactor);

        public override double ScalingFactor => 2.625;
    }

    /// <summary>The Device.Styles of Android (title, subtitle, body, caption, list item texts).</summary>
    public class ResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            resources[Device.Styles.TitleStyleKey] = TextStyle(24);
            resources[Device.Styles.SubtitleStyleKey] = TextStyle(16);
            resources[Device.Styles.BodyStyleKey] = TextStyle(14);
            resources[Device.Styles.CaptionStyleKey] = TextStyle(12);
            resources[Device.Styles.ListItemTextStyleKey] = TextStyle(16);
            resources[Device.Styles.ListItemDetailTextStyleKey] = TextStyle(14);
            return resources;
        }

        static Style TextStyle(double size)
        {
            var style = new Style(typeof(Label));
            style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = size });
            return style;
        }
    }

    public static class ColorExtensions
    {
        public static AColor ToAndroid(this Color self) =>
            new AColor((int)(self.R * 255), (int)(self.G * 255), (int)(self.B * 255), (int)(self.A * 255));
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }

        AView View { get; }

        void SetElement(VisualElement element);
    }

    /// <summary>A renderer: the native view of one element, told when the element is set and when it changes.</summary>
    public abstract class ViewRenderer<TView, TNativeView> : IVisualElementRenderer
        where TView : View
        where TNativeView : AView
    {
        protected ViewRenderer(global::Android.Content.Context context)
        {
            Context = context;
        }

        protected global::Android.Content.Context Context { get; }

        public TView Element { get; private set; }

        public TNativeView Control { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        AView IVisualElementRenderer.View => Control;

        protected abstract TNativeView CreateNativeControl();

        public void SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null)
                old.PropertyChanged -= OnElementPropertyChanged;
            Element = (TView)element;
            if (Control == null)
                Control = CreateNativeControl();
            OnElementChanged(new ElementChangedEventArgs<TView>(old, Element));
            if (Element != null)
                Element.PropertyChanged += OnElementPropertyChanged;
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, global::Android.Widget.EditText>
    {
        public EntryRenderer(global::Android.Content.Context context) : base(context)
        {
        }

        protected override global::Android.Widget.EditText CreateNativeControl() => new global::Android.Widget.EditText(Context);
    }

    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(global::Android.Content.Context context) : base(context)
        {
        }

        protected override global::Android.Webkit.WebView CreateNativeControl() => new global::Android.Webkit.WebView(Context);
    }

    public class FormsAppCompatActivity : Activity
    {
        Application _application;
        bool _started;
        bool _stopped;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        /// <summary>The app becomes the current Forms application and its main page is shown in this activity.</summary>
        protected void LoadApplication(Application application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
            Application.Current = application;
            Platform.Attach(this, application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!_started)
            {
                _started = true;
                _application?.SendStart();
            }
        }

        /// <summary>Back from the background (stopped, then restarted): the app resumes.</summary>
        protected override void OnRestart()
        {
            base.OnRestart();
            if (_stopped)
            {
                _stopped = false;
                _application?.SendResume();
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
            _stopped = true;
            _application?.SendSleep();
        }

        /// <summary>A modal page or the main page's own navigation takes the back button first; else the activity finishes.</summary>
        public override void OnBackPressed()
        {
            if (Platform.SendBackButtonPressed())
                return;
            base.OnBackPressed();
        }
    }

    /// <summary>
    /// What Android's renderers do for the pages on screen, done after each batch of main-loop work: every element
    /// of a shown page is platform-enabled (so DisplayAlert and friends go out at once), the pages that came on
    /// screen appear and those that left disappear, pages are laid out to the screen's size when one is set, and
    /// exported renderers are made for their elements.
    /// </summary>
    public static class Platform
    {
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> Renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        static readonly ConditionalWeakTable<Page, AndroidX.AppCompat.Widget.Toolbar> Toolbars = new ConditionalWeakTable<Page, AndroidX.AppCompat.Widget.Toolbar>();
        static List<Page> _shown = new List<Page>();
        static Activity _activity;

        /// <summary>Pages shown above the application's own (popups); the device sets this.</summary>
        public static Func<IEnumerable<Page>> Overlays { get; set; }

        internal static void Attach(Activity activity, Application application)
        {
            _activity = activity;
            MainLoop.Idle -= Render;
            MainLoop.Idle += Render;
            if (MainLoop.IsMainThread)
                Render();
        }

        /// <summary>The pages on screen, bottom first: the current page chain of the main page (or the top modal page), then the overlays.</summary>
        public static IReadOnlyList<Page> ShownPages()
        {
            var list = new List<Page>();
            var app = Application.Current;
            if (app?.MainPage == null)
                return list;
            var modals = app.MainPage.Navigation.ModalStack;
            AddChain(list, modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage);
            var overlays = Overlays?.Invoke();
            if (overlays != null)
            {
                foreach (var page in overlays)
                    AddChain(list, page);
            }
            return list;
        }

        static void AddChain(List<Page> list, Page page)
        {
            while (page != null && !list.Contains(page))
            {
                list.Add(page);
                page = page switch
                {
                    // as the shell renderer does, the current shell content's page is made when it comes on screen
                    Shell shell => shell.CurrentPage ?? (shell.CurrentItem?.CurrentItem?.CurrentItem as IShellContentController)?.GetOrCreateContent(),
                    NavigationPage navigation => navigation.CurrentPage,
                    TabbedPage tabbed => tabbed.CurrentPage,
                    CarouselPage carousel => carousel.CurrentPage,
                    FlyoutPage flyout => flyout.IsPresented ? flyout.Flyout : flyout.Detail,
                    _ => null,
                };
            }
        }

        static void Render()
        {
            var app = Application.Current;
            if (app == null || _activity == null)
                return;
            var shown = ShownPages().ToList();
            foreach (var page in _shown.Where(p => !shown.Contains(p)).Reverse())
                page.SendDisappearing();
            foreach (var page in shown)
            {
                Enable(page);
                foreach (var element in page.Descendants().OfType<VisualElement>())
                    Enable(element);
            }
            _shown = shown;
            foreach (var page in shown)
                page.SendAppearing();
            // as the renderers do, a page on screen is given the screen's size (its OnSizeAllocated then runs)
            foreach (var page in shown)
            {
                if (ScreenBounds != null && page.Bounds != ScreenBounds.Value)
                    page.Layout(ScreenBounds.Value);
            }
        }

        /// <summary>The screen the pages fill, in device-independent units (e.g. 411 x 731 for a phone held upright);
        /// null (the default) leaves the pages unsized, so no page's OnSizeAllocated runs.</summary>
        public static Rectangle? ScreenBounds { get; set; }

        static void Enable(VisualElement element)
        {
            if (!element.IsPlatformEnabled)
                element.IsPlatformEnabled = true;
            if (element is View && !Renderers.TryGetValue(element, out _))
            {
                var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, _activity);
                Renderers.Add(element, renderer);
                renderer?.SetElement(element);
            }
        }

        /// <summary>The renderer made for an element on screen, if one is exported for its type.</summary>
        public static IVisualElementRenderer GetRenderer(VisualElement element) =>
            element != null && Renderers.TryGetValue(element, out var renderer) ? renderer : null;

        /// <summary>The app bar of a page: a menu of its toolbar items in priority order (items keep their menu entry).</summary>
        public static AndroidX.AppCompat.Widget.Toolbar GetToolbar(Page page)
        {
            if (page == null)
                return null;
            var toolbar = Toolbars.GetValue(page, p => new AndroidX.AppCompat.Widget.Toolbar(_activity) { Menu = new ToolbarMenu() });
            ((ToolbarMenu)toolbar.Menu).Update(page.ToolbarItems.OrderBy(t => t.Priority));
            return toolbar;
        }

        /// <summary>The back button for the Forms pages: true when a page took it.</summary>
        internal static bool SendBackButtonPressed()
        {
            var app = Application.Current;
            if (app?.MainPage == null)
                return false;
            var modals = app.MainPage.Navigation.ModalStack;
            if (modals.Count > 0)
            {
                var top = modals[modals.Count - 1];
                if (!top.SendBackButtonPressed())
                    app.MainPage.Navigation.PopModalAsync();
                return true;
            }
            return app.MainPage.SendBackButtonPressed();
        }
    }

    /// <summary>A toolbar menu entry of a ToolbarItem; its icon may be replaced (a badge).</summary>
    public class ToolbarMenuItem : global::Android.Views.IMenuItem
    {
        internal ToolbarMenuItem(ToolbarItem item)
        {
            Item = item;
        }

        public ToolbarItem Item { get; }

        public string TitleFormatted => Item.Text;

        public global::Android.Graphics.Drawables.Drawable Icon { get; private set; }

        public global::Android.Views.IMenuItem SetIcon(global::Android.Graphics.Drawables.Drawable icon)
        {
            Icon = icon;
            return this;
        }
    }

    sealed class ToolbarMenu : global::Android.Views.IMenu
    {
        List<ToolbarMenuItem> _items = new List<ToolbarMenuItem>();

        public void Update(IEnumerable<ToolbarItem> items)
        {
            _items = items.Select(i => _items.FirstOrDefault(m => m.Item == i) ?? new ToolbarMenuItem(i)).ToList();
        }

        public int Size() => _items.Count;

        public global::Android.Views.IMenuItem GetItem(int index) => _items[index];
    }
}
