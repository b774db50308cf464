using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Flow.Maui.Database;
using Flow.Maui.Managers;
using Flow.Maui.Models;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Storage;
using Xunit;

namespace Flow.Maui.Tests;

/// <summary>
/// Tests that share the app's static state (App.AppManager, its MockHeadset, the notification
/// centre) run one after another in this collection.
/// </summary>
[CollectionDefinition(CoreTestApp.Collection)]
public class CoreTestAppCollection
{
}

/// <summary>
/// Plays the phone's part for the core tests, as the host does: Essentials kept in memory and in a
/// temporary folder, a virtual device (so the app uses its MockHeadset), one main thread that runs
/// what is posted to it in turn, a logged-in user, and one AppManager whose backend address has no server.
/// </summary>
public static class CoreTestApp
{
    public const string Collection = "App state";
    public const string UserId = "user-1";

    public static readonly string DataFolder = Directory.CreateTempSubdirectory("flow-core-tests").FullName;

    static AppManager? appManager;

    public static AppManager Start()
    {
        if (appManager != null)
            return appManager;

        Akavache.BlobCache.Folder = DataFolder;
        var preferences = new ConcurrentDictionary<string, object?>();
        var secureStorage = new ConcurrentDictionary<string, string>();

        SetEssential(typeof(DeviceInfo), "SetCurrent", Fake.Of<IDeviceInfo>(m => m.Name == "get_DeviceType" ? DeviceType.Virtual : null));
        SetEssential(typeof(AppInfo), "SetCurrent", Fake.Of<IAppInfo>(m => m.Name == "get_BuildString" ? "1" : null));
        SetEssential(typeof(VersionTracking), "SetDefault", Fake.Of<IVersionTracking>(m => null));
        SetEssential(typeof(FileSystem), "SetCurrent", Fake.Of<IFileSystem>(m => m.Name.EndsWith("Directory") ? DataFolder : null));
        SetEssential(typeof(Preferences), "SetDefault", Fake.Of<IPreferences>((m, a) => m.Name switch
        {
            "ContainsKey" => preferences.ContainsKey((string)a[0]!),
            "Remove" => preferences.TryRemove((string)a[0]!, out _),
            "Set" => preferences[(string)a[0]!] = a[1],
            "Get" => preferences.TryGetValue((string)a[0]!, out var value) ? value : a[1],
            _ => null,
        }));
        SetEssential(typeof(SecureStorage), "SetDefault", Fake.Of<ISecureStorage>((m, a) => m.Name switch
        {
            "GetAsync" => Task.FromResult(secureStorage.TryGetValue((string)a[0]!, out var value) ? value : null),
            "SetAsync" => Task.FromResult(secureStorage[(string)a[0]!] = (string)a[1]!),
            "Remove" => secureStorage.TryRemove((string)a[0]!, out _),
            _ => null,
        }));
        var mainThreadQueue = new BlockingCollection<Action>();
        var mainThread = new Thread(() =>
        {
            foreach (Action action in mainThreadQueue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception ex) { Console.WriteLine(ex); }
            }
        }) { IsBackground = true, Name = "main" };
        mainThread.Start();
        typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.Static | BindingFlags.NonPublic)!
            .Invoke(null, [(Func<bool>)(() => Thread.CurrentThread == mainThread), (Action<Action>)mainThreadQueue.Add]);
        var dispatcher = Fake.Of<IDispatcher>((m, a) => m.Name == "Dispatch" ? mainThreadQueue.TryAdd((Action)a[0]!) : null);
        DispatcherProvider.SetCurrent(Fake.Of<IDispatcherProvider>(m => dispatcher));

        var settingsStorage = new SettingsStorage(null!);
        settingsStorage.SaveCurrentUser(new UserModel { Id = UserId, Email = "user@example.com", IsEmailConfirmed = true });
        settingsStorage.SaveAuthToken("token").Wait();

        appManager = new AppManager(UnservedUrl(), "", "", "en");
        typeof(App).GetProperty(nameof(App.AppManager))!.SetValue(null, appManager);
        return appManager;
    }

    /// <summary>Waits until the condition holds, failing after the timeout.</summary>
    public static async Task WaitUntil(Func<bool> condition, int timeoutSeconds = 10)
    {
        var deadline = DateTime.Now.AddSeconds(timeoutSeconds);
        while (!condition())
        {
            Assert.True(DateTime.Now < deadline, "timed out");
            await Task.Delay(50);
        }
    }

    /// <summary>A loopback address on a port nothing listens on.</summary>
    static string UnservedUrl()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return $"http://localhost:{port}/";
    }

    static void SetEssential(Type essential, string setter, object implementation) =>
        essential.GetMethod(setter, BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, [implementation]);

    /// <summary>An interface implementation answering each call through a handler; a null answer
    /// becomes the return type's default ("" for strings, a finished task for tasks).</summary>
    public class Fake : DispatchProxy
    {
        Func<MethodInfo, object?[], object?> handler = null!;

        public static T Of<T>(Func<MethodInfo, object?> handler) where T : class => Of<T>((m, _) => handler(m));

        public static T Of<T>(Func<MethodInfo, object?[], object?> handler) where T : class
        {
            T proxy = Create<T, Fake>();
            ((Fake)(object)proxy).handler = handler;
            return proxy;
        }

        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            Type type = method!.ReturnType;
            return handler(method, args ?? []) ?? (type == typeof(string) ? ""
                : type == typeof(Task) ? Task.CompletedTask
                : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null);
        }
    }
}
