/*
 * Simulates firmware installation with timed events and no real device. Entering DFU mode takes 1
 * s. Progress then rises from 0 in steps of 0.01 every 100 ms, about 10 s in total. Done fires 1 s
 * after the loop ends. Error has empty accessors, so its handlers are never stored or called.
 */
using System.Threading.Tasks;

namespace Flow.Maui.Headset;

public class MockDfuDevice : IDfuDevice
{
    public event IDfuDevice.ProgressEventHandler Progress;

    public event IDfuDevice.ErrorEventHandler Error
    {
        add { }
        remove { }
    }

    public event IDfuDevice.DoneEventHandler Done;

    public async Task EnterDfuMode()
    {
        await Task.Delay(1000);
    }

    public void StartInstallation(string zipFilePath)
    {
        // Not awaited, so this method returns at once and the events arrive later.
        FakeInstallationEvents();
    }

    public void AbortInstallation()
    {
        // The loop sees the flag on its next check. Done still follows 1 s later, reporting false.
        aborted = true;
    }

    private bool aborted = false;

    private async Task FakeInstallationEvents()
    {
        double progress = 0;
        while (progress <= 1 && !aborted)
        {
            await Task.Delay(100);
            Progress?.Invoke(progress);
            progress += .01;
        }

        await Task.Delay(1000);
        Done?.Invoke(!aborted);
    }
}
