/*
 * A modal page shows headset connection progress, first as a message with or without a cancel
 * option and then as a done message with a checkmark. The cancel button appears only after a
 * delay, and only if no later call has hidden it or restarted the timer. Pressing it pops the
 * modal and raises Dismissed.
 */
using System;
using System.Threading.Tasks;
using Flow.Maui.Localization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Flow.Maui.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class HeadsetConnectionPage : BasePage
{
    private const int cancelButtonDelay = 3000;

    public event Action? Dismissed;

    private bool shallShowCancelButton = false;

    /// <summary>
    /// Each delayed show increments this, so a timer that finishes after a newer call leaves the
    /// button alone.
    /// </summary>
    private int cancelButtonDelayVersion = 0;

    public HeadsetConnectionPage()
    {
        InitializeComponent();
    }

    protected override bool OnBackButtonPressed()
    {
        // Returning true swallows the hardware back button, so it cannot close this page.
        return true;
    }

    public void ShowProgressWithCancel(string text)
    {
        ProgressLabel.Text = text;
        Spinner.IsVisible = true;
        ShowCancelButtonAfterDelay();
    }

    public void ShowProgressWithoutCancel(string text)
    {
        ProgressLabel.Text = text;
        Spinner.IsVisible = true;
        HideCancelButton();
    }

    public void ShowDone(string text)
    {
        ProgressLabel.IsVisible = false;
        DoneLabel.IsVisible = true;
        DoneLabel.Text = text;
        Checkmark.IsVisible = true;
        Spinner.IsVisible = false;
        HideCancelButton();
    }

    private async Task ShowCancelButtonAfterDelay()
    {
        var version = ++cancelButtonDelayVersion;
        shallShowCancelButton = true;
        await Task.Delay(cancelButtonDelay);
        if (version == cancelButtonDelayVersion)
            CancelButton.IsVisible = shallShowCancelButton;
    }

    private void HideCancelButton()
    {
        shallShowCancelButton = false;
        CancelButton.IsVisible = false;
    }

    public async Task Dismiss()
    {
        await Navigation.PopModalAsync(true);
    }

    private async void CancelButton_Clicked(object sender, EventArgs e)
    {
        await Navigation.PopModalAsync(true);
        // Raised after the pop completes, so listeners see the modal already gone.
        Dismissed?.Invoke();
    }
}
