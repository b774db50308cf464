// The host's console: starts the app on the phone stand-in (PhoneHost) and reads commands from
// standard input, one a line, printing the screen after each.
//   dotnet run --project stubs/Host -- [--data DIR] [--api URL]
// --data: the app's data folder (else FLOW_DATA_DIR, else one under local app data);
// --api: the backend's address (sets FLOW_API_URL for the app).
using Flow.Maui.Host;

string? data = null;
for (var i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--data")
        data = args[i + 1];
    else if (args[i] == "--api")
        Environment.SetEnvironmentVariable("FLOW_API_URL", args[i + 1]);
}

PhoneHost.Start(data ?? PhoneHost.DefaultDataFolder());
PhoneHost.Print(PhoneHost.Screen());
while (Console.ReadLine() is string line)
{
    if (line.Trim() == "quit")
        break;
    if (Console.IsInputRedirected)
        PhoneHost.Print($"> {line}");
    PhoneHost.Print(PhoneHost.Run(line));
}
PhoneHost.Stop();
