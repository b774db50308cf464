// A stand-in for the phone platform. No MAUI workload or phone exists on this machine, so this
// plays the phone's part for the app and no more: one UI thread with a dispatcher, the device
// services (Essentials) a platform gives, an animation manager and named font sizes, answers to
// alerts and action sheets, the app's window and its lifecycle. The user's part is played through
// text: Screen() shows the current screen with a number on each item, and Tap, Type, Back, Sleep,
// Resume and Wait act on it as a finger, keyboard or power button would. Program.cs reads these
// commands from standard input; tests call the same methods.
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using Microsoft.Extensions.DependencyInjection;

namespace Flow.Maui.Host;

public static class PhoneHost
{
    const BindingFlags Internal = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance;
    // How long the UI thread must stay idle to count as settled: longer than the half-second
    // delays the app waits before showing popups.
    const long QuietMs = 700;
    static readonly object printGate = new();

    static UiThread? ui;
    static ScreenText? lastScreen;
    static bool asleep;

    /// <summary>The folder that holds the app's data (preferences, secure storage, caches, files).</summary>
    public static string DataFolder { get; private set; } = "";

    public static Application? App { get; private set; }
    public static Window? Window { get; private set; }

    /// <summary>Open alerts and action sheets (MAUI's AlertArguments, ActionSheetArguments), oldest
    /// first; the screen shows the last one.</summary>
    public static List<object> OpenDialogs { get; } = new();

    /// <summary>Every address the app handed to the browser, launcher or share sheet, oldest first.</summary>
    public static List<string> Opened { get; } = new();

    /// <summary>Exceptions that reached the UI thread's loop (a phone would crash on them).</summary>
    public static List<Exception> Errors { get; } = new();

    static int httpInFlight;

    /// <summary>The data folder from --data DIR, else FLOW_DATA_DIR, else one under local app data.</summary>
    public static string DefaultDataFolder() =>
        Environment.GetEnvironmentVariable("FLOW_DATA_DIR")
        ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Flow.Maui");

    /// <summary>Sets up the platform, starts the app in its window (Created, Activated) and lets it settle.</summary>
    public static void Start(string dataFolder)
    {
        if (ui != null)
            throw new InvalidOperationException("The app is already running.");
        DataFolder = Directory.CreateDirectory(dataFolder).FullName;
        OpenDialogs.Clear();
        Opened.Clear();
        Errors.Clear();
        asleep = layoutRequested = false;
        lastScreen = null;
        WatchHttp();

        var uiThread = ui = new UiThread();
        DispatcherProvider.SetCurrent(uiThread);
        SetPlatformServices(uiThread);
        DependencyService.RegisterSingleton<IFontNamedSizeService>(new NamedFontSizes());

        uiThread.Invoke(() =>
        {
            var mauiApp = MauiProgram.CreateMauiApp();
            var context = new MauiContext(new PhoneServices(mauiApp.Services, new AnimationManager(new UiTicker(uiThread))));
            var app = App = (Application)mauiApp.Services.GetRequiredService<IApplication>();
            app.Handler = new PhoneHandler(context);
            IPlatformApplication.Current = new PhoneApplication(context.Services, app);

            var window = Window = (Window)((IApplication)app).CreateWindow(new ActivationState(context));
            window.DescendantAdded += (_, e) => Attach(e.Element, context);
            foreach (var element in window.GetVisualTreeDescendants().OfType<Element>())
                Attach(element, context);

            var alertManager = typeof(Window).GetProperty("AlertManager", Internal)!.GetValue(window)!;
            var subscriptionType = typeof(Window).Assembly.GetType("Microsoft.Maui.Controls.Platform.IAlertManagerSubscription")!;
            alertManager.GetType().GetField("_subscription", Internal)!
                .SetValue(alertManager, DispatchProxy.Create(subscriptionType, typeof(AlertReceiver)));

            ((IWindow)window).Created();
            ((IWindow)window).Activated();
            return 0;
        });
        Settle();
    }

    /// <summary>Closes the window (Destroying) and ends the UI thread, so Start may run again.</summary>
    public static void Stop()
    {
        if (ui == null)
            return;
        // Transitions still running finish first: the app keeps their state in static fields.
        Settle();
        ui.Invoke(() =>
        {
            if (Window != null)
                ((IWindow)Window).Destroying();
            return 0;
        });
        ui.Stop();
        ui = null;
        Akavache.BlobCache.Shutdown();
    }

    static void SetPlatformServices(UiThread uiThread)
    {
        var storage = DataFolder;
        SetInternal(typeof(Preferences), "SetDefault", new FilePreferences(storage));
        SetInternal(typeof(SecureStorage), "SetDefault", new FileSecureStorage(storage));
        SetInternal(typeof(AppInfo), "SetCurrent", new PhoneAppInfo());
        SetInternal(typeof(DeviceInfo), "SetCurrent", new PhoneDeviceInfo());
        SetInternal(typeof(DeviceDisplay), "SetCurrent", new PhoneDisplay());
        SetInternal(typeof(FileSystem), "SetCurrent", new PhoneFileSystem(storage));
        SetInternal(typeof(Connectivity), "SetCurrent", new PhoneConnectivity());
        SetInternal(typeof(FilePicker), "SetDefault", new PhoneFilePicker(storage));
        var launcher = new PhoneLauncher();
        SetInternal(typeof(Launcher), "SetDefault", launcher);
        SetInternal(typeof(Browser), "SetDefault", launcher);
        SetInternal(typeof(Share), "SetDefault", launcher);
        typeof(MainThread).GetMethod("SetCustomImplementation", Internal)!
            .Invoke(null, [new Func<bool>(() => uiThread.IsCurrent), new Action<Action>(action => uiThread.ForCaller.Post(action))]);
        Akavache.BlobCache.Folder = storage;
    }

    static void SetInternal(Type essential, string method, object implementation) =>
        essential.GetMethod(method, Internal)!.Invoke(null, [implementation]);

    /// <summary>What the platform does for a view that comes on screen: it gets a handler (a web
    /// view its web view) and a page is "platform enabled", so its alerts reach the window.</summary>
    static void Attach(Element element, IMauiContext context)
    {
        if (element is VisualElement { Handler: null } view)
            view.Handler = view is WebView ? new PhoneWebView(context) : new PhoneViewHandler(context);
        if (element is Page page)
            typeof(VisualElement).GetProperty("IsPlatformEnabled", Internal)!.SetValue(page, true);
        RequestLayout();
    }

    static bool layoutRequested;

    /// <summary>Asks for a layout pass on the next frame (a view's size may have changed).</summary>
    internal static void RequestLayout()
    {
        if (layoutRequested || ui == null)
            return;
        layoutRequested = true;
        ui.Post(LayOut, 16);
    }

    /// <summary>The layout pass: the page on screen gets the screen's size.</summary>
    static void LayOut()
    {
        layoutRequested = false;
        var screen = DeviceDisplay.MainDisplayInfo;
        if (ScreenText.TopPage(Window!) is IView page)
        {
            page.Measure(screen.Width, screen.Height);
            page.Arrange(new Rect(0, 0, screen.Width, screen.Height));
        }
    }

    /// <summary>Counts the app's HTTP requests in flight, so settling waits for their answers.</summary>
    static void WatchHttp()
    {
        if (httpWatch != null)
            return;
        httpWatch = DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(new Observer<KeyValuePair<string, object?>>(e =>
                {
                    if (e.Key == "System.Net.Http.HttpRequestOut.Start")
                        Interlocked.Increment(ref httpInFlight);
                    else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
                        Interlocked.Decrement(ref httpInFlight);
                }));
        }));
    }

    static IDisposable? httpWatch;

    sealed class Observer<T>(Action<T> next) : IObserver<T>
    {
        public void OnNext(T value) => next(value);
        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }

    static UiThread Ui => ui ?? throw new InvalidOperationException("The app is not running: call Start first.");

    /// <summary>Runs <paramref name="work"/> on the UI thread (to look at or change the app's views).</summary>
    public static T OnUi<T>(Func<T> work) => Ui.Invoke(work);

    /// <summary>Waits until the UI thread has been idle a moment with no request in flight (at most
    /// <paramref name="maxSeconds"/>).</summary>
    public static void Settle(double maxSeconds = 15)
    {
        var end = Environment.TickCount64 + (long)(maxSeconds * 1000);
        while (Environment.TickCount64 < end)
        {
            Thread.Sleep(25);
            if (Ui.IsQuiet(QuietMs) && Volatile.Read(ref httpInFlight) <= 0)
                return;
        }
    }

    /// <summary>Lets the app run for <paramref name="seconds"/>, then settle.</summary>
    public static void Wait(double seconds)
    {
        Thread.Sleep(TimeSpan.FromSeconds(seconds));
        Settle();
    }

    /// <summary>The current screen as text, each item numbered; Tap and Type take these numbers.</summary>
    public static string Screen()
    {
        lastScreen = Ui.Invoke(() => new ScreenText(Window!, asleep));
        return lastScreen.Text;
    }

    /// <summary>Taps item N of the last screen shown, or the item showing <paramref name="target"/>.</summary>
    public static string Tap(string target) => Act(target, item => item.Tap());

    /// <summary>Types <paramref name="text"/> into a text field (or sets a date, time or slider).</summary>
    public static string Type(string target, string text) => Act(target, item => item.Type(text));

    /// <summary>Presses the keyboard's return key in a text field (its Completed event).</summary>
    public static string Done(string target) => Act(target, item => item.Done());

    static string Act(string target, Func<ScreenItem, string> action)
    {
        var message = Ui.Invoke(() =>
        {
            if (asleep)
                return "the app is in the background: resume first";
            var screen = int.TryParse(target, out _) && lastScreen != null ? lastScreen : new ScreenText(Window!, asleep);
            var item = screen.Find(target);
            return item == null ? $"no item \"{target}\" on the screen" : action(item);
        });
        Settle();
        return message;
    }

    /// <summary>The hardware back button: closes an open alert, else goes to the page; when the app
    /// does not use it, the app goes to the background as on a phone.</summary>
    public static string Back()
    {
        var message = Ui.Invoke(() =>
        {
            if (OpenDialogs.Count > 0)
            {
                ScreenItem.Answer(OpenDialogs[^1], null);
                return "back: the alert closes";
            }
            if (asleep)
                return "the app is in the background: resume first";
            if (((IWindow)Window!).BackButtonClicked())
                return "back";
            GoToBackground();
            return "back: the app goes to the background";
        });
        Settle();
        return message;
    }

    /// <summary>The app goes to the background (Deactivated, Stopped: the app's OnSleep).</summary>
    public static void Sleep()
    {
        Ui.Invoke(() =>
        {
            if (!asleep)
                GoToBackground();
            return 0;
        });
        Settle();
    }

    static void GoToBackground()
    {
        asleep = true;
        ((IWindow)Window!).Deactivated();
        ((IWindow)Window!).Stopped();
    }

    /// <summary>The app comes back (Resumed: the app's OnResume, Activated).</summary>
    public static void Resume()
    {
        Ui.Invoke(() =>
        {
            if (asleep)
            {
                asleep = false;
                ((IWindow)Window!).Resumed();
                ((IWindow)Window!).Activated();
            }
            return 0;
        });
        Settle();
    }

    /// <summary>Runs one command line (tap N|text, type N text, done N, back, sleep, resume,
    /// wait SECONDS, screen) and returns what happened and the screen after it.</summary>
    public static string Run(string line)
    {
        var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0)
            return Screen();
        var argument = parts.Length > 1 ? parts[1].Trim() : "";
        string? message = null;
        switch (parts[0].ToLowerInvariant())
        {
            case "tap":
                message = Tap(argument);
                break;
            case "type":
                var typed = argument.Split(' ', 2);
                message = Type(typed[0], typed.Length > 1 ? typed[1] : "");
                break;
            case "done":
                message = Done(argument);
                break;
            case "back":
                message = Back();
                break;
            case "sleep":
                Sleep();
                break;
            case "resume":
                Resume();
                break;
            case "wait":
                if (!double.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds))
                    return "wait takes a number of seconds";
                Wait(seconds);
                break;
            case "screen":
                break;
            default:
                return "commands: tap N|text, type N text, done N, back, sleep, resume, wait SECONDS, screen, quit";
        }
        var screen = Screen();
        return message == null ? screen : message + Environment.NewLine + screen;
    }

    /// <summary>Prints a line of what the phone does (links opened, errors).</summary>
    public static void Print(string line)
    {
        lock (printGate)
            Console.WriteLine(line);
    }

    internal static void Report(Exception e)
    {
        lock (Errors)
            Errors.Add(e);
        Print($"[exception on the UI thread] {e}");
    }
}
