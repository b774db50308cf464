// The phone platform's services for the app, as a platform would give them: the UI thread and its
// dispatcher, the Essentials the app calls (set through their internal SetDefault/SetCurrent, as
// each platform's own start-up does), the animation ticker, named font sizes, the views' handlers
// (layout, focus, scrolling, page navigation, a web view) and the receiver of alerts and action
// sheets. Nothing here is a real device: data lives in files under the data folder, texts are
// measured by a rule of thumb, and what a phone would hand to another app (links, shares) is printed.
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using Microsoft.Extensions.DependencyInjection;

namespace Flow.Maui.Host;

/// <summary>The UI thread: runs posted work and due timers one at a time, in order. It is also the
/// thread's SynchronizationContext, so awaits in the app come back to it.</summary>
sealed class UiThread : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    // The UI thread whose app started the current work: set on the UI thread, it flows with the
    // app's async work (tasks, timers). Work of an app that was stopped goes to its stopped thread
    // and never runs, as it would die with the app's process on a phone.
    static readonly AsyncLocal<UiThread?> owner = new();
    readonly PriorityQueue<Action, (long Due, long Order)> queue = new();
    readonly Thread thread;
    long order;
    bool running, stopped;
    long lastWork = Now;

    public UiThread()
    {
        thread = new Thread(Loop) { Name = "UI", IsBackground = true };
        thread.Start();
    }

    static long Now => Environment.TickCount64;

    public bool IsCurrent => Thread.CurrentThread == thread;

    /// <summary>This UI thread, or the one of the app whose work calls it when that app was stopped.</summary>
    public UiThread ForCaller => owner.Value ?? this;

    public void Post(Action action, long delayMs = 0)
    {
        lock (queue)
        {
            queue.Enqueue(action, (Now + Math.Max(0, delayMs), order++));
            Monitor.Pulse(queue);
        }
    }

    /// <summary>Runs <paramref name="work"/> on the UI thread and returns its result.</summary>
    public T Invoke<T>(Func<T> work)
    {
        if (IsCurrent)
            return work();
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Post(() =>
        {
            try { done.SetResult(work()); }
            catch (Exception e) { done.SetException(e); }
        });
        return done.Task.GetAwaiter().GetResult();
    }

    /// <summary>True when nothing ran for <paramref name="quietMs"/> and nothing is due sooner.</summary>
    public bool IsQuiet(long quietMs)
    {
        lock (queue)
        {
            var now = Now;
            return !running && now - lastWork >= quietMs
                && !(queue.TryPeek(out _, out var next) && next.Due <= now + quietMs);
        }
    }

    public void Stop()
    {
        lock (queue)
        {
            stopped = true;
            Monitor.Pulse(queue);
        }
        if (!IsCurrent)
            thread.Join();
    }

    void Loop()
    {
        SetSynchronizationContext(this);
        owner.Value = this;
        while (true)
        {
            Action action;
            lock (queue)
            {
                while (true)
                {
                    if (stopped)
                        return;
                    var now = Now;
                    if (queue.TryPeek(out var first, out var at) && at.Due <= now)
                    {
                        action = queue.Dequeue();
                        break;
                    }
                    Monitor.Wait(queue, queue.Count == 0 ? Timeout.Infinite : (int)Math.Max(1, at.Due - now));
                }
                running = true;
            }
            try
            {
                action();
            }
            catch (Exception e)
            {
                PhoneHost.Report(e);
            }
            lock (queue)
            {
                running = false;
                lastWork = Now;
            }
        }
    }

    // SynchronizationContext
    public override void Post(SendOrPostCallback d, object? state) => Post(() => d(state));

    public override void Send(SendOrPostCallback d, object? state) => Invoke(() => { d(state); return 0; });

    public override SynchronizationContext CreateCopy() => this;

    // IDispatcher, IDispatcherProvider: every thread is given the one UI dispatcher.
    public bool IsDispatchRequired => !IsCurrent;

    public bool Dispatch(Action action)
    {
        Post(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Post(action, (long)delay.TotalMilliseconds);
        return true;
    }

    public IDispatcherTimer CreateTimer() => new UiTimer(this);

    public IDispatcher? GetForCurrentThread() => ForCaller;
}

/// <summary>A dispatcher timer: ticks on the UI thread.</summary>
sealed class UiTimer(UiThread ui) : IDispatcherTimer
{
    int generation;

    public TimeSpan Interval { get; set; }
    public bool IsRepeating { get; set; } = true;
    public bool IsRunning { get; private set; }
    public event EventHandler? Tick;

    public void Start()
    {
        if (IsRunning)
            return;
        IsRunning = true;
        Schedule(++generation);
    }

    public void Stop()
    {
        IsRunning = false;
        generation++;
    }

    void Schedule(int run) => ui.Post(() =>
    {
        if (run != generation)
            return;
        if (!IsRepeating)
            Stop();
        Tick?.Invoke(this, EventArgs.Empty);
        if (IsRunning && run == generation)
            Schedule(run);
    }, (long)Interval.TotalMilliseconds);
}

/// <summary>The animation ticker, firing on the UI thread about 60 times a second.</summary>
sealed class UiTicker(UiThread ui) : ITicker
{
    int generation;

    public bool IsRunning { get; private set; }
    public bool SystemEnabled => true;
    public int MaxFps { get; set; } = 60;
    public Action? Fire { get; set; }

    public void Start()
    {
        if (IsRunning)
            return;
        IsRunning = true;
        Next(++generation);
    }

    public void Stop()
    {
        IsRunning = false;
        generation++;
    }

    void Next(int run) => ui.Post(() =>
    {
        if (run != generation)
            return;
        Fire?.Invoke();
        if (run == generation)
            Next(run);
    }, 1000 / MaxFps);
}

/// <summary>The app's services with the platform's own added: the animation manager and the
/// (here empty) factory of platform effects.</summary>
sealed class PhoneServices(IServiceProvider app, IAnimationManager animations) : IServiceProvider, IKeyedServiceProvider
{
    static readonly Type effectsType = typeof(Element).Assembly.GetType("Microsoft.Maui.Controls.Hosting.EffectsFactory")!;
    static readonly Type registrationType = typeof(Element).Assembly.GetType("Microsoft.Maui.Controls.Hosting.EffectsRegistration")!;
    readonly object effects = Activator.CreateInstance(effectsType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
        null, [Array.CreateInstance(registrationType, 0)], null)!;

    public object? GetService(Type serviceType) =>
        serviceType == typeof(IAnimationManager) ? animations
        : serviceType == effectsType ? effects
        : app.GetService(serviceType);

    public object? GetKeyedService(Type serviceType, object? serviceKey) =>
        (app as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);

    public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
        GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service {serviceType} for key {serviceKey}.");
}

/// <summary>The platform's application (IPlatformApplication.Current): the app and its services.</summary>
sealed class PhoneApplication(IServiceProvider services, IApplication application) : IPlatformApplication
{
    public IServiceProvider Services => services;
    public IApplication Application => application;
}

/// <summary>What a platform handler gives an element here: only the MauiContext.</summary>
sealed class PhoneHandler(IMauiContext context) : IElementHandler
{
    public IElement? VirtualView { get; private set; }
    public object? PlatformView => null;
    public IMauiContext? MauiContext => context;

    public void SetMauiContext(IMauiContext mauiContext) { }
    public void SetVirtualView(IElement view) => VirtualView = view;
    public void UpdateValue(string property) { }
    public void Invoke(string command, object? args = null) { }
    public void DisconnectHandler() => VirtualView = null;
}

/// <summary>What a platform's handler does for a view here: it measures the view (texts at about
/// half their font size a character, controls at common phone sizes; layouts through MAUI's own
/// layout managers), arranges a layout's children, asks for a layout pass when a size may have
/// changed, gives the keyboard's focus and finishes the scrolls and page navigations the view asks for.</summary>
class PhoneViewHandler(IMauiContext context) : IViewHandler
{
    public IView? VirtualView { get; private set; }
    IElement? IElementHandler.VirtualView => VirtualView;
    public object? PlatformView => null;
    public object? ContainerView => null;
    public bool HasContainer { get; set; }
    public IMauiContext? MauiContext => context;

    public void SetMauiContext(IMauiContext mauiContext) { }

    public virtual void SetVirtualView(IElement view) => VirtualView = (IView)view;

    public virtual void UpdateValue(string property) { }

    // The one view with the keyboard's focus.
    static IView? focused;

    public virtual void Invoke(string command, object? args = null)
    {
        if (command == nameof(IView.InvalidateMeasure))
            PhoneHost.RequestLayout();
        else if (args is FocusRequest focus)
        {
            if (focused != VirtualView && focused != null)
                focused.IsFocused = false;
            focused = VirtualView!;
            focused.IsFocused = true;
            focus.TrySetResult(true);
        }
        else if (command == nameof(IView.Unfocus) && VirtualView!.IsFocused)
        {
            VirtualView.IsFocused = false;
            focused = null;
        }
        else if (args is ScrollToRequest scroll && VirtualView is IScrollView view)
        {
            view.HorizontalOffset = scroll.HorizontalOffset;
            view.VerticalOffset = scroll.VerticalOffset;
            view.ScrollFinished();
        }
        else if (args is NavigationRequest navigation && VirtualView is IStackNavigation stack)
            stack.NavigationFinished(navigation.NavigationStack);
    }

    public void DisconnectHandler() => VirtualView = null;

    public Size GetDesiredSize(double width, double height)
    {
        var view = VirtualView!;
        var size = view switch
        {
            ICrossPlatformLayout layout => layout.CrossPlatformMeasure(width, height),
            Label label => TextSize(label.FormattedText?.ToString() ?? label.Text, label.FontSize, width),
            Button button => TextSize(button.Text, button.FontSize, width) + new Size(32, 20),
            Entry or Editor or Picker or DatePicker or TimePicker => new Size(Math.Min(width, 200), 44),
            Slider or ProgressBar => new Size(Math.Min(width, 200), 40),
            WebView or ItemsView => new Size(double.IsFinite(width) ? width : 390, double.IsFinite(height) ? height : 400),
            Image or ImageButton => new Size(24, 24),
            BoxView or ActivityIndicator or Switch or Microsoft.Maui.Controls.CheckBox or RadioButton => new Size(40, 40),
            _ => Size.Zero,
        };
        return new Size(Resolve(view.Width, size.Width, view.MinimumWidth, view.MaximumWidth),
            Resolve(view.Height, size.Height, view.MinimumHeight, view.MaximumHeight));
    }

    // MAUI gives NaN for a size the view does not set.
    static double Resolve(double explicitSize, double measured, double minimum, double maximum)
    {
        var size = double.IsNaN(explicitSize) ? measured : explicitSize;
        size = double.IsNaN(maximum) ? size : Math.Min(size, maximum);
        return double.IsNaN(minimum) ? size : Math.Max(size, minimum);
    }

    static Size TextSize(string? text, double fontSize, double width)
    {
        fontSize = fontSize > 0 ? fontSize : 14; // unset: the phone's default size
        double characterWidth = fontSize * 0.5, widest = 0, lines = 0;
        foreach (var line in (text ?? "").Split('\n'))
        {
            var lineWidth = line.Length * characterWidth;
            var wraps = double.IsFinite(width) && width > 0 ? Math.Max(1, Math.Ceiling(lineWidth / width)) : 1;
            lines += wraps;
            widest = Math.Max(widest, wraps > 1 ? width : lineWidth);
        }
        return new Size(widest, string.IsNullOrEmpty(text) ? 0 : lines * fontSize * 1.3);
    }

    public void PlatformArrange(Rect frame)
    {
        if (VirtualView is ICrossPlatformLayout layout)
            layout.CrossPlatformArrange(new Rect(Point.Zero, frame.Size));
    }
}

/// <summary>A web view without a script engine: it loads pages given by address (raising Navigating
/// and Navigated) and answers the one script it can, document.title; other scripts give null.</summary>
sealed class PhoneWebView(IMauiContext context) : PhoneViewHandler(context)
{
    static readonly HttpClient http = new();

    public string? Title { get; private set; }

    public override void SetVirtualView(IElement view)
    {
        base.SetVirtualView(view);
        Load();
    }

    public override void UpdateValue(string property)
    {
        if (property == nameof(WebView.Source))
            Load();
    }

    public override void Invoke(string command, object? args = null)
    {
        // MAUI sends the app's script as try{JSON.stringify(eval('...'))}catch(e){'null'}; and reads JSON back.
        if (args is EvaluateJavaScriptAsyncRequest request)
            request.TrySetResult(Regex.Match(request.Script, @"eval\('(.*)'\)").Groups[1].Value == "document.title" ? JsonSerializer.Serialize(Title) : "null");
        else
            base.Invoke(command, args);
    }

    async void Load()
    {
        if (VirtualView is not WebView { Source: UrlWebViewSource { Url: { } url } } web || ((IWebView)web).Navigating(WebNavigationEvent.NewPage, url))
            return;
        var result = WebNavigationResult.Success;
        try
        {
            var page = await http.GetStringAsync(url);
            Title = WebUtility.HtmlDecode(Regex.Match(page, "<title>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase).Groups[1].Value.Trim());
        }
        catch (HttpRequestException)
        {
            result = WebNavigationResult.Failure;
        }
        ((IWebView)web).Navigated(WebNavigationEvent.NewPage, url, result);
    }
}

/// <summary>Font sizes for FontSize="Micro", "Medium" ..., as a phone's defaults.</summary>
sealed class NamedFontSizes : IFontNamedSizeService
{
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10,
        NamedSize.Small => 14,
        NamedSize.Medium => 17,
        NamedSize.Large => 22,
        NamedSize.Body => 16,
        NamedSize.Header => 14,
        NamedSize.Title => 24,
        NamedSize.Subtitle => 16,
        NamedSize.Caption => 12,
        _ => 14,
    };
}

/// <summary>Receives the window's alerts and action sheets (a DispatchProxy over MAUI's internal
/// IAlertManagerSubscription) and keeps them open until the user answers.</summary>
public class AlertReceiver : DispatchProxy
{
    protected override object? Invoke(MethodInfo? method, object?[]? args)
    {
        if (method!.Name is "OnAlertRequested" or "OnActionSheetRequested")
            PhoneHost.OpenDialogs.Add(args![1]!);
        return null;
    }
}

/// <summary>A string-to-string store kept in one JSON file.</summary>
sealed class JsonFileStore(string path)
{
    public readonly object Gate = new();

    public Dictionary<string, string> Load() =>
        File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))! : new();

    public void Save(Dictionary<string, string> values) => File.WriteAllText(path, JsonSerializer.Serialize(values));
}

sealed class FilePreferences(string folder) : IPreferences
{
    static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
    readonly Dictionary<string, JsonFileStore> stores = new();

    JsonFileStore Store(string? sharedName)
    {
        lock (stores)
        {
            var name = sharedName == null ? "preferences.json" : $"preferences.{sharedName}.json";
            if (!stores.TryGetValue(name, out var store))
                stores[name] = store = new JsonFileStore(Path.Combine(folder, name));
            return store;
        }
    }

    public bool ContainsKey(string key, string? sharedName)
    {
        var store = Store(sharedName);
        lock (store.Gate)
            return store.Load().ContainsKey(key);
    }

    public void Remove(string key, string? sharedName)
    {
        var store = Store(sharedName);
        lock (store.Gate)
        {
            var values = store.Load();
            if (values.Remove(key))
                store.Save(values);
        }
    }

    public void Clear(string? sharedName)
    {
        var store = Store(sharedName);
        lock (store.Gate)
            store.Save(new());
    }

    public void Set<T>(string key, T value, string? sharedName)
    {
        var store = Store(sharedName);
        lock (store.Gate)
        {
            var values = store.Load();
            if (value is null)
                values.Remove(key);
            else
                values[key] = value switch
                {
                    DateTime date => date.ToBinary().ToString(Invariant),
                    DateTimeOffset date => date.ToString("O", Invariant),
                    _ => Convert.ToString(value, Invariant)!,
                };
            store.Save(values);
        }
    }

    public T Get<T>(string key, T defaultValue, string? sharedName)
    {
        var store = Store(sharedName);
        string? text;
        lock (store.Gate)
            if (!store.Load().TryGetValue(key, out text))
                return defaultValue;
        if (typeof(T) == typeof(DateTime))
            return (T)(object)DateTime.FromBinary(long.Parse(text, Invariant));
        if (typeof(T) == typeof(DateTimeOffset))
            return (T)(object)DateTimeOffset.Parse(text, Invariant);
        return (T)Convert.ChangeType(text, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), Invariant);
    }
}

/// <summary>Secure storage in a file; not encrypted on this machine.</summary>
sealed class FileSecureStorage(string folder) : ISecureStorage
{
    readonly JsonFileStore store = new(Path.Combine(folder, "secure-storage.json"));

    public Task<string?> GetAsync(string key)
    {
        lock (store.Gate)
            return Task.FromResult(store.Load().GetValueOrDefault(key));
    }

    public Task SetAsync(string key, string value)
    {
        lock (store.Gate)
        {
            var values = store.Load();
            values[key] = value;
            store.Save(values);
        }
        return Task.CompletedTask;
    }

    public bool Remove(string key)
    {
        lock (store.Gate)
        {
            var values = store.Load();
            var removed = values.Remove(key);
            store.Save(values);
            return removed;
        }
    }

    public void RemoveAll()
    {
        lock (store.Gate)
            store.Save(new());
    }
}

/// <summary>The installed app as the phone knows it: build 1 of version 1.0.</summary>
sealed class PhoneAppInfo : IAppInfo
{
    public string PackageName => "Flow.Maui";
    public string Name => "Flow";
    public string VersionString => "1.0";
    public Version Version => new(1, 0);
    public string BuildString => "1";
    public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;

    public void ShowSettingsUI() => PhoneHost.Print("[phone] the app's settings page opens");
}

/// <summary>A virtual device (so the app uses its own mock headset) on its own platform: neither
/// Android nor iOS, whose permissions and services do not exist here.</summary>
sealed class PhoneDeviceInfo : IDeviceInfo
{
    public string Model => "Host";
    public string Manufacturer => "Host";
    public string Name => Environment.MachineName;
    public string VersionString => Environment.OSVersion.Version.ToString();
    public Version Version => Environment.OSVersion.Version;
    public DevicePlatform Platform => DevicePlatform.Create("Host");
    public DeviceIdiom Idiom => DeviceIdiom.Phone;
    public DeviceType DeviceType => DeviceType.Virtual;
}

/// <summary>A portrait phone screen of 390 x 844 at density 1.</summary>
sealed class PhoneDisplay : IDeviceDisplay
{
    public bool KeepScreenOn { get; set; }
    public DisplayInfo MainDisplayInfo => new(390, 844, 1, DisplayOrientation.Portrait, DisplayRotation.Rotation0, 60);
    public event EventHandler<DisplayInfoChangedEventArgs>? MainDisplayInfoChanged { add { } remove { } }
}

/// <summary>App data and cache folders under the data folder; packaged files (Resources/Raw) are
/// read from the Raw folder beside this program.</summary>
sealed class PhoneFileSystem(string dataFolder) : IFileSystem
{
    static string Packaged(string file) => Path.Combine(AppContext.BaseDirectory, "Raw", file);

    public string CacheDirectory { get; } = Directory.CreateDirectory(Path.Combine(dataFolder, "cache")).FullName;
    public string AppDataDirectory { get; } = Directory.CreateDirectory(Path.Combine(dataFolder, "appdata")).FullName;

    public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Packaged(filename)));

    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Packaged(filename)));
}

/// <summary>The system file picker: an action sheet of the files in the phone's Download folder
/// (under the data folder); copy a file there to pick it.</summary>
sealed class PhoneFilePicker(string dataFolder) : IFilePicker
{
    public async Task<FileResult?> PickAsync(PickOptions? options = null)
    {
        var folder = Directory.CreateDirectory(Path.Combine(dataFolder, "Download")).FullName;
        var files = Directory.GetFiles(folder).Select(Path.GetFileName).Order().ToArray();
        var chosen = await Application.Current!.Windows[0].Page!.DisplayActionSheet(options?.PickerTitle ?? "Choose a file", "Cancel", null, files!);
        return files.Contains(chosen) ? new FileResult(Path.Combine(folder, chosen)) : null;
    }

    public async Task<IEnumerable<FileResult?>> PickMultipleAsync(PickOptions? options = null) =>
        await PickAsync(options) is { } file ? [file] : [];
}

sealed class PhoneConnectivity : IConnectivity
{
    public IEnumerable<ConnectionProfile> ConnectionProfiles => [ConnectionProfile.WiFi];
    public NetworkAccess NetworkAccess => NetworkAccess.Internet;
    public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged { add { } remove { } }
}

/// <summary>Links, files and shares the app hands to other apps: printed.</summary>
sealed class PhoneLauncher : ILauncher, IBrowser, IShare
{
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

    public Task<bool> OpenAsync(Uri uri) => Open("[launcher]", uri.ToString());

    public Task<bool> OpenAsync(OpenFileRequest request) => Open("[launcher] file", request.File?.FullPath ?? "");

    public Task<bool> TryOpenAsync(Uri uri) => Open("[launcher]", uri.ToString());

    public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options) => Open("[browser]", uri.ToString());

    public Task RequestAsync(ShareTextRequest request) =>
        Open("[share]", string.Join(" ", new[] { request.Title, request.Subject, request.Text, request.Uri }.Where(s => !string.IsNullOrEmpty(s))));

    public Task RequestAsync(ShareFileRequest request) => Open("[share] file", request.File?.FullPath ?? "");

    public Task RequestAsync(ShareMultipleFilesRequest request) =>
        Open("[share] files", string.Join(", ", request.Files?.Select(f => f.FullPath) ?? []));

    static Task<bool> Open(string what, string address)
    {
        PhoneHost.Opened.Add(address);
        PhoneHost.Print($"{what} {address}");
        return Task.FromResult(true);
    }
}
