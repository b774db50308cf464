/*
 * Contract for starting or aborting an installation from a zip file path, with progress, errors
 * and the final success flag reported through events.
 */
namespace Flow.Maui.Headset;

public interface IDfuDevice
{
    public delegate void ProgressEventHandler(double progress);
    public event ProgressEventHandler Progress;

    public delegate void ErrorEventHandler(long errorCode, string message);
    public event ErrorEventHandler Error;

    public delegate void DoneEventHandler(bool success);
    public event DoneEventHandler Done;

    public void StartInstallation(string zipFilePath);
    public void AbortInstallation();
}
