/*
 * Hooks a stimulation mode implements: async steps for settings, ramp up, hold, ending and ramp
 * down, plus synchronous handling and rewriting of measured current.
 */
using System.Threading.Tasks;

namespace Flow.Maui;

public interface ISpecialStimulationMode
{
    public Task WriteDefaultSettings();
    public Task OnRampUp();
    public Task OnCurrentHold();
    public void OnMeasuredCurrent(short measuredCurrent);
    public short GetCurrentToReport(short measuredCurrent);
    public Task StartEndSequence();
    public Task OnRampDown();
    public void OnStimulationStopped();
}
