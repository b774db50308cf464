using System.Text;
using System.Text.RegularExpressions;
using Flow.Maui.Host;
using Flow.Maui.Managers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

// The app and its phone stand-in are static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Flow.Maui.Tests;

/// <summary>An account on the server, with the token of a login of its own (for asking the server).</summary>
public record TestUser(string Email, string Password, string Token);

/// <summary>
/// The real app started by the phone stand-in (PhoneHost) against the backend replacement at
/// FLOW_API_URL; test.sh starts that server and sets FLOW_API_URL and FLOW_SERVER_LOG (its console,
/// where it prints the e-mails it sends). Tests drive the app through PhoneHost as a user would.
/// </summary>
public static class TestApp
{
    public const string Password = "calm-river-42";

    static readonly HttpClient http = new() { BaseAddress = new Uri(Config.MainApiUrl) };
    static bool running;

    /// <summary>The user that <see cref="LogIn"/> logged in last.</summary>
    public static TestUser? User { get; private set; }

    /// <summary>Starts the app on a new phone unless it runs already.</summary>
    public static AppManager Start()
    {
        if (!running)
            Restart();
        return App.AppManager;
    }

    /// <summary>Closes the app and starts it again, on a new phone or on the same one (its stored data kept).</summary>
    public static AppManager Restart(bool newPhone = true)
    {
        var folder = newPhone || !running ? Directory.CreateTempSubdirectory("flow-phone").FullName : PhoneHost.DataFolder;
        // A phone ends the app's process and its Bluetooth link with it; here the old app lives on.
        if (running && App.AppManager.Headset is { IsConnected: true } headset)
            PhoneHost.OnUi(headset.Disconnect).Wait();
        PhoneHost.Stop();
        PhoneHost.Start(folder);
        running = true;
        return App.AppManager;
    }

    /// <summary>The app with a logged-in user: the one logged in now if MainPage shows with no alert open
    /// (it may show a sub page the last test left), else a new one logged in on a new phone.</summary>
    public static AppManager LoggedIn()
    {
        var screen = running ? PhoneHost.Screen() : "";
        if (User == null || App.AppManager.UserManager.CurrentUser?.Email != User.Email
            || !screen.StartsWith("== MainPage ==") || screen.Contains("\n-- alert") || screen.Contains("\n-- action sheet"))
            LogIn(NewUser());
        return App.AppManager;
    }

    /// <summary>A new account made through the server's own endpoints: registered, its confirmation
    /// link opened from the server's log and the privacy policy accepted, unless told otherwise.</summary>
    public static TestUser NewUser(bool confirmed = true, bool privacy = true)
    {
        var email = $"user-{Guid.NewGuid():N}"[..13] + "@example.com";
        Api(HttpMethod.Post, "register/", null, new { email, password = Password, lang = "en" });
        if (confirmed)
            Open(MailedLink(email, "confirm_email"));
        var user = new TestUser(email, Password, (string)Api(HttpMethod.Post, "auth/", null, new { username = email, password = Password })["token"]!);
        if (privacy)
            Api(HttpMethod.Post, "agreements/", user, new { privacy = true });
        return user;
    }

    /// <summary>Logs <paramref name="user"/> in on a new phone through StartPage and LoginPage, and waits
    /// for MainPage; there it declines the clinic invitation that a new account gets, unless told not to.</summary>
    public static TestUser LogIn(TestUser user, bool declineClinic = true)
    {
        Restart();
        User = user;
        PhoneHost.Tap("Log in");
        PhoneHost.Type("Email address", user.Email);
        PhoneHost.Type("Password", user.Password);
        PhoneHost.Tap("Log in");
        WaitFor("== MainPage");
        if (declineClinic)
        {
            PhoneHost.Tap(WaitFor("Decline"));
            PhoneHost.Tap(WaitFor("Close"));
        }
        return user;
    }

    /// <summary>Waits until the screen shows <paramref name="text"/>; returns it (so a Tap can follow).
    /// Fails with the screen as it is after <paramref name="seconds"/>.</summary>
    public static string WaitFor(string text, double seconds = 15)
    {
        var end = DateTime.Now.AddSeconds(seconds);
        var screen = PhoneHost.Screen();
        while (!screen.Contains(text, StringComparison.OrdinalIgnoreCase))
        {
            if (DateTime.Now > end)
                Assert.Fail($"\"{text}\" is not on the screen:\n{screen}");
            Thread.Sleep(100);
            screen = PhoneHost.Screen();
        }
        return text;
    }

    /// <summary>Waits until <paramref name="condition"/> holds, failing after the timeout.</summary>
    public static async Task WaitUntil(Func<bool> condition, int timeoutSeconds = 10)
    {
        var deadline = DateTime.Now.AddSeconds(timeoutSeconds);
        while (!condition())
        {
            Assert.True(DateTime.Now < deadline, "timed out");
            await Task.Delay(50);
        }
    }

    /// <summary>Calls api/v2/<paramref name="path"/> on the server as the app would (as <paramref name="user"/>)
    /// and returns its JSON answer; an error status fails the test.</summary>
    public static JToken Api(HttpMethod method, string path, TestUser? user = null, object? body = null)
    {
        using var response = Send(method, path, user, body);
        var text = response.Content.ReadAsStringAsync().Result;
        Assert.True(response.IsSuccessStatusCode, $"{method} {path}: {(int)response.StatusCode} {text}");
        return JToken.Parse(text);
    }

    /// <summary>Sends a request to api/v2/<paramref name="path"/> and returns the answer, whatever its status.</summary>
    public static HttpResponseMessage Send(HttpMethod method, string path, TestUser? user = null, object? body = null)
    {
        var request = new HttpRequestMessage(method, "api/v2/" + path);
        if (user != null)
            request.Headers.Authorization = new("Token", user.Token);
        if (body != null)
            request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        return http.Send(request);
    }

    /// <summary>Opens a link (as a browser would) and returns the page.</summary>
    public static string Open(string url) => http.GetStringAsync(url).Result;

    /// <summary>The newest link of the given kind (confirm_email, reset_password) the server e-mailed to <paramref name="email"/>.</summary>
    public static string MailedLink(string email, string kind)
    {
        var log = Environment.GetEnvironmentVariable("FLOW_SERVER_LOG") ?? throw new InvalidOperationException("FLOW_SERVER_LOG is not set");
        var pattern = new Regex($@"e-mail to {Regex.Escape(email)}:.*\n.*?(http\S+/app/{kind}/\w+)");
        for (var tries = 0; ; tries++)
        {
            using var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            var links = pattern.Matches(reader.ReadToEnd());
            if (links.Count > 0)
                return links[^1].Groups[1].Value;
            Assert.True(tries < 20, $"no {kind} link e-mailed to {email}");
            Thread.Sleep(100);
        }
    }
}
