/*
 * Page with back navigation turned off that identifies itself by a session id, closes with a
 * horizontal slide, and shares a text message and link through the platform share sheet, wrapped
 * in an exit-warning call, before recording the share click.
 */
using Flow.Maui.Localization;
using Flow.Maui.Utils;
using System;
using System.Runtime.CompilerServices;
using Flow.Maui.Views;
using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace Flow.Maui.SubPages;

public partial class ChatFinishedSubPage : BaseSubPage
{
    string sessionKey;
    string sessionId;

    public ChatFinishedSubPage(string sessionKey, string sessionId)
    {
        InitializeComponent();
        this.sessionKey = sessionKey;
        this.sessionId = sessionId;

        ShowToolbarBackButton = false;

        ShowToolbarBackButton = false;
        // With both toolbar and native back navigation off, the close button handler is how this
        // page is dismissed.
        AllowNativeBackButton = false;

        Title = Lang.FinishedSessionSubPage_Title;
    }

    public override void OnAppearing()
    {
        base.OnAppearing();
    }
   
    public override bool IsTreatmentSessionPage(string treatmentSessionId)
    {
        // Plain ordinal string equality, so "A1" does not match "a1".
        return sessionId == treatmentSessionId;
    }

    async void CloseButton_Clicked(object sender, EventArgs e)
    {
        await Dismiss(SubPageTransition.SlideHorizontal);
    }

    async void ShareButton_Clicked(object sender, EventArgs e)
    {
        await ExitWarning.ExecuteWithExitWarning(() => Share.RequestAsync(new ShareTextRequest { Text = Lang.SharedMessage, Uri = Lang.WebsiteAppUrl }), false, true);

        // Runs only after the awaited share call returns; if it throws, no click is tracked.
        App.AppManager.TrackingManager.TrackShareAppClicked();
    }
}
