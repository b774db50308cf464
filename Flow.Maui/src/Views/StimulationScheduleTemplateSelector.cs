using Flow.Maui.ViewModels;
using Flow.Maui.Views.Cells.StimulationSchedule;

namespace Flow.Maui.Views;

/// <summary>
/// Picks the cell of the stimulation schedule: a period header between periods, a week row
/// otherwise.
/// </summary>
public class StimulationScheduleTemplateSelector : DataTemplateSelector
{
    private readonly DataTemplate periodTemplate = new(typeof(StimulationSchedulePeriodCell));
    private readonly DataTemplate weekTemplate = new(typeof(StimulationScheduleWeekCell));

    protected override DataTemplate OnSelectTemplate(object item, BindableObject container) =>
        item is StimulationSchedulePeriodViewModel ? periodTemplate : weekTemplate;
}
