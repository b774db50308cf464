/*
 * Drives the toolbar stimulation button's look and tap handling from three inputs: the cached
 * overview and next-stimulation responses, the current stimulation session and the current
 * sub-page. Each input is stored in a field, and then UpdateVisualState rebuilds every child's
 * visibility, enabled state, icon and opacity from those fields, so callers may push changes in
 * any order. Taps raise Clicked, with a one-second lockout. During ramp-up or ramp-down the
 * animation starts from the headset's remaining ramp time and measured current ratio.
 */
namespace Flow.Maui.Views;

using Flow.Maui.Api;
using Flow.Maui.Api.V2;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using System;
using System.Threading.Tasks;

// Xaml part
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class StimulationButton : AbsoluteLayout
{
    /// <summary>
    /// Null until UpdateCurrentStimulationSession is called, and a null session counts as not
    /// stimulating.
    /// </summary>
    private StimulationSessionController stimulationSession;
    /// <summary>
    /// A null response makes stimulation count as not allowed, which dims the button.
    /// </summary>
    private NextStimulationResponseModel nextStimulation;

    private bool isButtonVisible;
    private bool existsMandatoryItem;
    /// <summary>
    /// True for one second after an accepted tap, and taps during that time are dropped.
    /// </summary>
    private bool isClicked;
    
    internal event EventHandler Clicked;

    private float MeasuredCurrentRatio => (float)App.AppManager.Headset.GetMeasuredCurrentRatio();
    private double HeadsetRampTimeLeft => App.AppManager.Headset.GetRampTimeLeft();

    public StimulationButton()
    {
        this.InitializeComponent();
        this.InitializeState();

        Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific.VisualElement.SetElevation(this, 0);
        Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific.VisualElement.SetElevation(this.AbsoluteLayout, 10);
        Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific.VisualElement.SetElevation(this, 0);
    }

    /// <summary>
    /// Handlers are attached before the caches are read, so later loads also reach the button. Both
    /// fields are then seeded from the cached responses and the view is refreshed once. A null
    /// overview response counts as no mandatory item.
    /// </summary>
    private async void InitializeState() 
    {
        App.AppManager.UserManager.OverviewCacher.ResponseLoaded += this.OverviewCacher_ResponseLoaded;
        App.AppManager.UserManager.NextStimulationCacher.ResponseLoaded += this.NextStimulationCacher_ResponseLoaded;

        var overviewResponse = await App.AppManager.UserManager.OverviewCacher.LoadCachedResponse();
        this.existsMandatoryItem = overviewResponse?.MandatoryItem != null;
        this.nextStimulation = await App.AppManager.UserManager.NextStimulationCacher.LoadCachedResponse();
        this.UpdateVisualState();
    }
    
    private void OverviewCacher_ResponseLoaded(OverviewResponseModel response, bool? isUpdated)
    {
        // Only an explicit false skips the response, so both true and null apply it.
        if (isUpdated == false)
        {
            return;
        }
        this.existsMandatoryItem = response.MandatoryItem != null;
        this.UpdateVisualState();
    }

    private void NextStimulationCacher_ResponseLoaded(NextStimulationResponseModel response, bool? isUpdated)
    {
        // As with the overview handler, only an explicit false is ignored.
        if (isUpdated == false)
        {
            return;
        }
        this.nextStimulation = response;
        this.UpdateVisualState();
    }

    /// <summary>
    /// Sets only the animation's progress, while its visibility stays under UpdateVisualState.
    /// </summary>
    public void UpdateProgress(in float currentStimulationPercentDone)
    {
        this.SimulationAnimation.StimulationPercentDone = currentStimulationPercentDone;
    }

    public void UpdateCurrentStimulationSession(StimulationSessionController currentStimulationSession)
    {
        this.stimulationSession = currentStimulationSession;
        this.UpdateVisualState();
    }

    public void UpdateCurrentSubPage(Flow.Maui.SubPages.BaseSubPage subPage)
    {
        this.isButtonVisible = subPage.ShowToolbarStimulationButton;
        UpdateVisualState();
    }

    private async void UpdateVisualState()
    {
        var isStimulating = this.stimulationSession != null && this.stimulationSession.IsStimulating;
        var isStimulationAllowed = this.nextStimulation?.IsStimulationAllowed ?? false;

        this.TouchArea.IsVisible = this.isButtonVisible;
        this.TouchArea.IsEnabled = this.isButtonVisible;
        this.ButtonImage.IsVisible = this.isButtonVisible;
        this.ButtonBackground.IsVisible = this.isButtonVisible && !isStimulating;
        this.ToolbarCircle.IsEnabled = this.isButtonVisible;
        this.ToolbarCircle.IsVisible = this.isButtonVisible;

        // The animation is hidden on every call and shown again only while stimulating, so a
        // finished session never leaves it on screen.
        this.SimulationAnimation.IsEnabled = false;
        this.SimulationAnimation.IsVisible = false;
        if (this.isButtonVisible == true)
        {
            if (isStimulating == true)
            {
                this.SimulationAnimation.IsVisible = true;

                var isRampingDown = this.stimulationSession?.State == StimulationSessionState.RampingDown;
                var isRampingUp = this.stimulationSession?.State == StimulationSessionState.RampingUp;

                // Ramping down disables the touch area, which also dims the button through the
                // check below. During ramp-up the button stays tappable.
                this.TouchArea.IsEnabled = isRampingDown == false;
                this.ButtonImage.Source = "stimulation_pause.png";
                if (isRampingDown || isRampingUp == true)
                {
                    // The opacity step below runs only after this awaited call completes.
                    await this.SimulationAnimation.StartAnimation(isRampingUp, this.HeadsetRampTimeLeft, this.MeasuredCurrentRatio);
                }
            }
            else
            {
                this.ButtonImage.Source = "play_rounded_white.png";
            }
            
            // Any one condition dims the button to 0.5. For example, a session that is ramping
            // down with stimulation allowed and no mandatory item is still dimmed, because the
            // touch area is disabled.
            if (this.TouchArea.IsEnabled == false || this.existsMandatoryItem == true || isStimulationAllowed == false)
            { 
                this.ButtonImage.Opacity = 0.5F;
                this.ButtonBackground.Opacity = 0.5F;
            }
            else
            {
                this.ButtonImage.Opacity = 1.0F;
                this.ButtonBackground.Opacity = 1.0F;
            }
        }
    }

    private async void StimulationButton_Clicked(object sender, EventArgs e)
    {
        if (this.isClicked == false)
        {
            this.isClicked = true;

            // Clicked fires only for the first tap, and a second tap within the next 1000 ms is
            // ignored.
            this.Clicked?.Invoke(this, EventArgs.Empty);

            await Task.Delay(1000);

            this.isClicked = false;
        }        
    }
}
