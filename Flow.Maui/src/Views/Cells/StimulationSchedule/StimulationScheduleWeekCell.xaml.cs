/*
 * One week of the stimulation schedule: its number and dates over a row of seven slots, one per
 * day. Each session of the week fills a slot, in order, with a circle in its status colour and
 * icon; a tap on it goes to the session's start command. Slots without a session stay empty.
 */
using Flow.Maui.ViewModels;
using Microsoft.Maui.Controls.Shapes;

namespace Flow.Maui.Views.Cells.StimulationSchedule;

public partial class StimulationScheduleWeekCell : ContentView
{
    public const int SlotCount = 7;

    public StimulationScheduleWeekCell()
    {
        InitializeComponent();

        for (int i = 0; i < SlotCount; i++)
        {
            SessionSlots.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        }
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        SessionSlots.Children.Clear();
        if (BindingContext is not StimulationScheduleWeekViewModel week)
            return;

        for (int i = 0; i < SlotCount; i++)
        {
            var session = new StimulationScheduleSessionViewModel(i < week.Sessions.Count ? week.Sessions[i] : null);
            SessionSlots.Add(CreateSlot(session), i, 0);
        }
    }

    private static View CreateSlot(StimulationScheduleSessionViewModel session)
    {
        var slot = new Border
        {
            StrokeShape = new Ellipse(),
            StrokeThickness = 0,
            WidthRequest = 40,
            HeightRequest = 40,
            BackgroundColor = session.BackgroundColor,
            IsVisible = session.IsVisible,
            Content = new Image
            {
                Source = session.IconUrl,
                WidthRequest = session.IconSize,
                HeightRequest = session.IconSize
            }
        };
        slot.GestureRecognizers.Add(new TapGestureRecognizer { Command = session.StartStimulationCommand });
        return slot;
    }
}
