/*
 * Shows a ramp animation while the headset stimulation ramps up or pauses, picking the visible
 * content from the headset status read at construction. On appearing it starts the animation from
 * the headset's remaining ramp time and measured current ratio, then may fade itself out; once
 * shown, it removes the headset preparation and tingle pages beneath it.
 */
using Flow.Maui.Headset;
using Flow.Maui.SubPages.Headset;
using Flow.Maui.Views;

namespace Flow.Maui.SubPages.Stimulation;

public partial class RampingStimulationSubPage : SubPages.ChatActivitySubPages.BaseChatActivitySubPage
{
    public bool IsRampingUp { get; }

    public RampingStimulationSubPage()
    {
        InitializeComponent();

        Title = "";
        ToolbarDividerColor = (Color)Application.Current!.Resources!["BottomNavigationBarDividerColor"];
        ShowToolbarBackButton = false;
        AllowNativeBackButton = false;

        // The status is read once here, so later headset changes do not switch this page's
        // content.
        IsRampingUp = App.AppManager.Headset.StimulationStatus == HeadsetStimulationStatus.RampUp;

        UpdateStatusLabel();
    }

    public override async void OnAppearing()
    {
        base.OnAppearing();

        CurrentRampAnimation.StartAnimation(IsRampingUp, App.AppManager.Headset.GetRampTimeLeft(), (float)App.AppManager.Headset.GetMeasuredCurrentRatio());
        await DismissAfterTime();
    }

    public override async void OnAppeared()
    {
        base.OnAppeared();

        if (ParentContainer is not null)
            await ParentContainer.DismissPageTypes(new[] { typeof(PrepareHeadsetSequenceSubPage), typeof(PrepareHeadsetSimpleSubPage), typeof(TingleChatActivitySubPage) }, SubPageTransition.None);
    }

    private async Task DismissAfterTime()
    {
        var rampTimeLeft = App.AppManager.Headset.GetRampTimeLeft();
        // Only a ramp-up with more than 10 seconds left is closed early, e.g. 25 seconds left
        // closes after 10; a pause or shorter ramp is left open here.
        if (IsRampingUp && rampTimeLeft > 10)
        {
            await Task.Delay(TimeSpan.FromSeconds(10));

            // This skips dismissal if the page was already closed during the delay.
            if (Displayed)
            {
                await Dismiss(SubPageTransition.Fade);
            }
        }
    }

    private void UpdateStatusLabel()
    {
        RampingContent.IsVisible = IsRampingUp;
        PausingContent.IsVisible = !IsRampingUp;
    }
}
