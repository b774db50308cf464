// Stand-in for the Zalrevel.Dfu package (not served here): device firmware update. The update
// itself happens on the device, so this stand-in checks that the firmware package is a readable
// zip, reads it through in steps reporting the progress, and reports completion; a missing or
// unreadable file is reported as an error. All of it runs on a background task. Unless
// notifications are disabled, progress is also printed, as the phone's notification would show it.
using System.IO.Compression;
using Zalrevel.Dfu.Enums;
using Zalrevel.Dfu.EventArgs;

namespace Zalrevel.Dfu;

public class DfuConfiguration
{
    public bool DisableResume { get; set; }
    public bool DisableNotification { get; set; }
}

public class DfuInstallation
{
    const int Steps = 20;
    static readonly TimeSpan StepTime = TimeSpan.FromMilliseconds(100);

    readonly string deviceAddress;
    readonly string zipFilePath;
    readonly CancellationTokenSource abort = new();

    public DfuInstallation(string deviceAddress, string zipFilePath)
    {
        this.deviceAddress = deviceAddress;
        this.zipFilePath = zipFilePath;
    }

    public event EventHandler<DfuProgressChangedEventArgs>? DfuProgressChanged;
    public event EventHandler<DfuErrorReceivedEventArgs>? DfuErrorReceived;
    public event EventHandler<DfuStateChangedEventArgs>? DfuStateChanged;

    public void Start(DfuConfiguration configuration) => Task.Run(() => RunAsync(configuration));

    public void Abort() => abort.Cancel();

    async Task RunAsync(DfuConfiguration configuration)
    {
        ChangeState(DfuState.Starting);
        if (!File.Exists(zipFilePath))
        {
            Fail(DfuError.FileNotFound, $"Firmware file not found: {zipFilePath}");
            return;
        }
        try
        {
            using (ZipFile.OpenRead(zipFilePath))
            {
            }
        }
        catch (InvalidDataException e)
        {
            Fail(DfuError.FileInvalid, $"Firmware file is not a valid zip: {e.Message}");
            return;
        }

        ChangeState(DfuState.Uploading);
        try
        {
            await using var file = File.OpenRead(zipFilePath);
            var buffer = new byte[Math.Max(1, (file.Length + Steps - 1) / Steps)];
            while (await file.ReadAsync(buffer, abort.Token) > 0)
            {
                await Task.Delay(StepTime, abort.Token);
                var percent = (int)(file.Position * 100 / file.Length);
                if (!configuration.DisableNotification)
                    Console.WriteLine($"[dfu {deviceAddress}] updating firmware {percent}%");
                DfuProgressChanged?.Invoke(this, new DfuProgressChangedEventArgs { Progress = percent });
            }
        }
        catch (OperationCanceledException)
        {
            ChangeState(DfuState.Aborted);
            return;
        }
        ChangeState(DfuState.Completed);
    }

    void Fail(DfuError error, string message)
    {
        DfuErrorReceived?.Invoke(this, new DfuErrorReceivedEventArgs { Error = error, Message = message });
        ChangeState(DfuState.Error);
    }

    void ChangeState(DfuState state) => DfuStateChanged?.Invoke(this, new DfuStateChangedEventArgs { NewState = state });
}
