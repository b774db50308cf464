/*
 * Drives a toolbar view from the current sub page. UpdateCurrentSubPage copies the page's title,
 * button flags, text style and colors into private state, starts a status bar color change, then
 * redraws the controls. The close, back and settings buttons share one left-hand slot in a fixed
 * priority order. Clicks on the back and settings buttons are passed on as events to whatever
 * hosts the toolbar. The current status bar and divider colors are kept in application resources,
 * so each fade starts from wherever the last one left them.
 */
using Flow.Maui.SubPages;
using Microsoft.Maui.Controls.Shapes;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Core.Platform;

namespace Flow.Maui.Views;

public partial class Toolbar : Border
{
    internal event EventHandler? SettingsButtonClicked;
    internal event EventHandler? BackButtonClicked;

    private bool isBackButtonVisible;
    private bool isCloseButtonVisible;
    private bool isSettingsButtonVisible;
    private bool isStimulationButtonVisible;
    private string Title { get; set; } = "";
    private bool useLightButtons;

    public Toolbar()
    {
        InitializeComponent();

        // All flags start false and the title empty, so every button begins hidden until a sub
        // page is applied.
        UpdateToolbarVisualState();
    }

    #region API

    public void UpdateCurrentSubPage(BaseSubPage subPage, uint transitionDuration)
    {
        Title = subPage.Title;
        isStimulationButtonVisible = subPage.ShowToolbarStimulationButton;
        isBackButtonVisible = subPage.ShowToolbarBackButton;
        isCloseButtonVisible = subPage.ShowToolbarCloseButton;
        isSettingsButtonVisible = subPage.ShowBottomNavigationBar;
        useLightButtons = subPage.UseLightToolbarButtons;
        ToolbarTitleLabel.Style = subPage.ToolbarTextStyle;
        // This must come after useLightButtons is copied, because the fade sets the status bar
        // style from that flag.
        FadeColor(subPage.ToolbarColor, subPage.ToolbarDividerColor, transitionDuration);

        UpdateToolbarVisualState();
    }

    #endregion

    #region toolkit events
    private void FadeColor(Color toolbarToColor, Color toolbarDividerToColor, uint duration)
    {
        // With a zero duration, the colors and status bar style are applied at once and no
        // animation is created.
        if (duration == 0)
        {
            Application.Current!.Resources["StatusBarColor"] = toolbarToColor;
            Application.Current.Resources["StatusBarDividerColor"] = toolbarDividerToColor;
            try
            {
                StatusBar.SetColor(toolbarToColor);
            }
            catch (InvalidOperationException) //StatusBar methods throw if page is not yet initialized
            {
            }
            SetStatusBarStyle();
        }
        else
        {
            // The StatusBar must be set on every Page, otherwise the style is changed depending on the style of the previous page
            SetStatusBarStyle();

            // The starting colors are read from the resources, so a new fade begins from the last
            // color written there, even a midway value from an earlier fade.
            var fromColor = (Color)Application.Current!.Resources["StatusBarColor"];
            var fromDividerColor = (Color)Application.Current.Resources["StatusBarDividerColor"];

            var animation = new Microsoft.Maui.Controls.Animation(t =>
            {
                // NaN progress values are ignored, so no invalid color is ever written.
                if (double.IsNaN(t))
                    return;

                Application.Current!.Resources["StatusBarColor"] = GetTransitionColor(fromColor, toolbarToColor, t);
                Application.Current.Resources["StatusBarDividerColor"] = GetTransitionColor(fromDividerColor, toolbarDividerToColor, t);
                
                StatusBar.SetColor(GetTransitionColor(fromColor, toolbarToColor, t));
            });

            // Rate is the frame interval in milliseconds. For example, a duration of 250 gives
            // about 15 color steps.
            animation.Commit(this, "ToolbarColorFade", easing: Easing.Linear,
                length: duration, rate: 16);
        }
    }

    private void SetStatusBarStyle()
    {
        var statusBarStyle = useLightButtons ? StatusBarStyle.LightContent : StatusBarStyle.DarkContent;
        try
        {
            StatusBar.SetStyle(statusBarStyle);
        }
        catch (InvalidOperationException) //StatusBar methods throw if page is not yet initialized
        {
        }
    }

    /// <summary>
    /// Each channel is blended linearly. For example, red going from 0.2 to 0.6 at t = 0.5 gives
    /// 0.2 + 0.5 × 0.4 = 0.4.
    /// </summary>
    private static Color GetTransitionColor(Color fromColor, Color toColor, double t) => Color.FromRgba(
        fromColor.Red + (t * (toColor.Red - fromColor.Red)),
        fromColor.Green + (t * (toColor.Green - fromColor.Green)),
        fromColor.Blue + (t * (toColor.Blue - fromColor.Blue)),
        fromColor.Alpha + (t * (toColor.Alpha - fromColor.Alpha))
    );

    #endregion

    #region methods
    private void UpdateToolbarVisualState()
    {
        ToolbarTitleLabel.Text = Title;
        UpdateStimulationButtonVisualState();
        UpdateLeftButtonVisualState();
    }

    private void UpdateStimulationButtonVisualState()
    {
        ToolbarCircleBase.IsEnabled = isStimulationButtonVisible;
        ToolbarCircleBase.IsVisible = isStimulationButtonVisible;
    }

    private void UpdateLeftButtonVisualState()
    {
        // Close beats back, and back beats settings, so at most one left button shows. These
        // writes replace the copied flags until the next sub page update.
        if (isCloseButtonVisible)
        {
            isBackButtonVisible = false;
            isSettingsButtonVisible = false;
        }

        if (isBackButtonVisible)
        {
            isSettingsButtonVisible = false;
        }

        // The back icon has a light and a dark variant, chosen to match the status bar content
        // style.
        BackButtonImageDark.IsVisible = isBackButtonVisible && !useLightButtons;
        BackButtonImageLight.IsVisible = isBackButtonVisible && useLightButtons;
        CloseButtonImage.IsVisible = isCloseButtonVisible;

        // This one button carries both the back and the close icons, so a close click also raises
        // BackButtonClicked.
        BackButton.IsVisible = isBackButtonVisible || isCloseButtonVisible;
        BackButton.IsEnabled = isBackButtonVisible || isCloseButtonVisible;
        SettingsButton.IsEnabled = isSettingsButtonVisible;
        SettingsButton.IsVisible = isSettingsButtonVisible;
        SettingsButtonImage.IsVisible = isSettingsButtonVisible;
    }

    #endregion

    private void SettingsButton_Clicked(object sender, EventArgs e)
    {
        // The toolbar itself is the sender, and listeners decide what the click does.
        SettingsButtonClicked?.Invoke(this, EventArgs.Empty);
    }

    private void BackButton_Clicked(object sender, EventArgs e)
    {
        BackButtonClicked?.Invoke(this, EventArgs.Empty);
    }
}
