/*
 * Empty base class with only a parameterless constructor and no state.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Flow.Maui.ViewModels
{
    public class BaseStimulationScheduleViewModel
    {
        public BaseStimulationScheduleViewModel()
        {
        }
    }
}
