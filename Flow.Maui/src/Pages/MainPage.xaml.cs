/*
 * Hosts the signed-in shell: a toolbar, a stimulation button and a bottom bar around a sub-page
 * container whose current sub-page they track. The constructor hooks app-wide events for
 * stimulation buttons, popups, notifications and logout; the logout handler detaches them again.
 * Headset errors are only handled while the page is visible. A stimulation button click pauses,
 * refuses, resumes or starts a session. Each new session's state changes then drive the ramping,
 * paused, finished and check-in sub-pages. The static Instance lets outside code reach the page,
 * for example for OnAppResumed.
 */
#nullable disable
using System;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using Flow.Maui.Api.V2;
using Flow.Maui.Headset;
using Flow.Maui.Localization;
using Flow.Maui.Managers;
using Flow.Maui.Models;
using Flow.Maui.SubPages;
using Flow.Maui.SubPages.ClinicConnection;
using Flow.Maui.SubPages.FirstStimulationCheckIn;
using Flow.Maui.SubPages.Headset;
using Flow.Maui.SubPages.Licensing;
using Flow.Maui.SubPages.Stimulation;
using Flow.Maui.Utils;
using Flow.Maui.ViewModels;
using Flow.Maui.Views;
using Microsoft.AppCenter.Crashes;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using Microsoft.Maui.Devices;
using Page = Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific.Page;

namespace Flow.Maui.Pages;

public partial class MainPage : BasePage
{
    /// <summary>
    /// Each constructor overwrites this, so it holds the most recently built MainPage, and it is
    /// not cleared when that page goes away.
    /// </summary>
    public static MainPage Instance { get; private set; }

    /// <summary>
    /// Read from AppManager on each access, so after InitNewStimulationSession it yields the new
    /// session; it can be null.
    /// </summary>
    private static StimulationSessionController CurrentStimulationSession =>
        App.AppManager.CurrentStimulationSession;

    /// <summary>
    /// Captured once at construction; the error subscription in OnAppearing uses this instance.
    /// </summary>
    private readonly BaseHeadset headset = App.AppManager.Headset;
    /// <summary>
    /// Blocks a second tap on settings while the first presentation is still running.
    /// </summary>
    private bool isSettingsTapped;
    
    public MainPage()
    {
        Instance = this;
        InitializeComponent();
        HideTopNavigationBar();

        // Runs after InitializeComponent because it uses the named controls.
        InitializeMainPageState();

        // Only iOS reports safe-area insets, so only there are they forwarded to the container and
        // bottom bar.
        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            PropertyChanged += BasePage_PropertyChanged;
        }
    }

    private void InitializeMainPageState()
    {
        SetupToolbar();
        // Subscribed before SetupSubPage, so the toolbar, stimulation button and bottom bar can
        // follow the first sub-page too.
        SubPageContainer.CurrentSubPageWillChange += SubPageContainer_OnCurrentSubPageWillChange;
        App.AppManager.PopupsManager.NewPopup += PopupsManager_NewPopup;
        App.AppManager.StimulationButtonClicked += OnStimulationButtonClicked;
        App.AppManager.InClinicStimulationButtonClicked += OnInClinicStimulationButtonClicked;
        App.AppManager.NotificationManager.PaymentFailedNotificationTapped += NotificationManager_PaymentFailedNotificationTapped;
        App.AppManager.NotificationManager.AdherenceAlertNotificationTapped += NotificationManager_AdherenceAlertNotificationTapped;
        App.AppManager.UserManager.UserLogOut += UserManager_UserLogOut;
        
        SetupSubPage();
    }

    /// <summary>
    /// Passes the incoming sub-page to all three chrome controls before it changes; the toolbar
    /// also gets the transition length for its own animation.
    /// </summary>
    private void SubPageContainer_OnCurrentSubPageWillChange(BaseSubPage subPage, uint transitionDuration)
    {
        Toolbar.UpdateCurrentSubPage(subPage, transitionDuration);
        StimulationButton.UpdateCurrentSubPage(subPage);
        BottomNavigationBar.UpdateCurrentSubPage(subPage);
    }

    /// <summary>
    /// Forwards the full insets to the sub-page container and only the bottom inset to the bottom
    /// bar, so they apply the insets instead of this page's padding.
    /// </summary>
    private void BasePage_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "SafeAreaInsets")
        {
            SubPageContainer.SafeAreaInsetsiOS = Page.SafeAreaInsets(On<iOS>());
            BottomNavigationBar.SafeAreaBottomInset = Page.SafeAreaInsets(On<iOS>()).Bottom;
        }
    }

    /// <summary>
    /// The error handler is added here and removed in OnDisappearing, so alerts only show while the
    /// page is visible and repeated appearances do not stack subscriptions. The next-stimulation
    /// response is then reloaded before checking for clinic invitations.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        headset.OnError += Headset_OnError;
        await App.AppManager.UserManager.NextStimulationCacher.LoadResponse();
        App.AppManager.PopupsManager.CheckForClinicInvitations();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        headset.OnError -= Headset_OnError;
    }

    private void SetupToolbar()
    {
        Toolbar.SettingsButtonClicked += Toolbar_SettingsButtonClicked;
        StimulationButton.Clicked += OnStimulationButtonClicked;
        Toolbar.BackButtonClicked += Toolbar_BackButtonClicked;
    }

    private void SetupSubPage()
    {
        // The home sub-page is the first content and appears without animation; the task is not
        // awaited.
        SubPageContainer.PresentSubPage(new HomeSubPage(), SubPageTransition.None);
    }

    private async void Toolbar_SettingsButtonClicked(object sender, EventArgs e)
    {
        if (isSettingsTapped) return;
        isSettingsTapped = true;
        try {
            // The finally block clears the flag even when the presentation throws, so the settings
            // button cannot stay locked.
            await SubPageContainer.PresentSubPage(new SettingsSubPage(),
                SubPageTransition.SlideHorizontal);
        } finally {
            isSettingsTapped = false;
        }
    }
    
    private async void Toolbar_BackButtonClicked(object sender, EventArgs e)
    {
       // Passes false for the toolbar button; the hardware back button passes true.
       await SubPageContainer.OnBackButton(false);
    }

    /// <summary>
    /// Always returns true, so the platform never handles back itself. The current sub-page is told
    /// only when it allows the native back button.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        if (SubPageContainer.CurrentSubPage != null && SubPageContainer.CurrentSubPage.AllowNativeBackButton)
        {
            SubPageContainer.OnBackButton(true);    
        }
        
        return true;
    }

    /// <summary>
    /// Checks run in a fixed order. A stimulating session is paused whatever the schedule says. A
    /// mandatory item, then a disallowed schedule, refuses with an alert. A paused session is
    /// resumed; otherwise a new session is prepared. When no next-stimulation times are cached,
    /// isStimulationAllowed is false and the inner null check shows nothing, so the click has no
    /// effect.
    /// </summary>
    private async void OnStimulationButtonClicked(object sender, EventArgs e)
    {
        // Both lookups read cached responses; a missing cache counts as no mandatory item and as
        // stimulation not allowed.
        var overview = await App.AppManager.UserManager.OverviewCacher.LoadCachedResponse();
        bool hasMandatoryItem = overview?.MandatoryItem != null;
        
        var nextStimulationTimes = await App.AppManager.UserManager.NextStimulationCacher.LoadCachedResponse();
        bool isStimulationAllowed = nextStimulationTimes?.IsStimulationAllowed ?? false;
        
        if (CurrentStimulationSession != null && CurrentStimulationSession.IsStimulating)
        {
           await CurrentStimulationSession.PauseStimulation(StimulationSessionPausedSource.StimulationButton);
        }
        else if (hasMandatoryItem)
        {
            Alert.ShowSafe(
                Lang.MainPage_CantStimulateMandatorySession_Message,
                Lang.MainPage_CantStimulateMandatorySession_Title,
                Lang.Alert_ok
            );
        }
        else if (!isStimulationAllowed)
        {
            if (nextStimulationTimes != null)
            {
                // The alert names the day of the earliest allowed stimulation in local time.
                string humanizedNextStimulationDay = nextStimulationTimes.LocalEarliestStimulation.GetNameOfTheDay();
                Alert.ShowSafe(
                    string.Format(Lang.Toolbar_CantStimulateScheduledStimulation_Message, humanizedNextStimulationDay),
                    Lang.Toolbar_CantStimulateScheduledStimulation_Title,
                    Lang.Alert_ok
                );
            }
        }
        else if (CurrentStimulationSession != null && CurrentStimulationSession.State == StimulationSessionState.Paused)
        {
            await CurrentStimulationSession.Start();
        }
        else
        {
            await PrepareNewStimulationSession(nextStimulationTimes);
        }
        
    }

    /// <summary>
    /// Creates the session first, then picks the first sub-page. Without approved terms of use, the
    /// flow starts at headset information leading to precautions, or at precautions directly when
    /// headset information may not be shown. With approved terms, the short wizard is used when
    /// IsShortWizard is set; null times give the full sequence.
    /// </summary>
    private async Task PrepareNewStimulationSession(NextStimulationResponseModel nextStimulationTimes)
    {
        InitStimulationSession();

        BaseSubPage subPage;

        if (!App.AppManager.HasApprovedTermsOfUse())
        {
            if (App.AppManager.CanSeeHeadsetInfo())
            {
                subPage = new HeadsetInformationSubPage(HeadsetInformationSubPage.NextSubPage.PrecautionsAgreementSubPage);
            }
            else
            {
                subPage = new PrecautionsAgreementSubPage();
            }
        }
        else
        {
            if (nextStimulationTimes?.IsShortWizard ?? false)
                subPage = new PrepareHeadsetSimpleSubPage {StimulationSession = CurrentStimulationSession};
            else
                subPage = new PrepareHeadsetSequenceSubPage() { StimulationSession = CurrentStimulationSession };
        }

        await SubPageContainer.PresentSubPage(subPage, SubPageTransition.SlideHorizontal);
    }

    // clinician session
    private async void OnInClinicStimulationButtonClicked(object sender, EventArgs e)
    {
        // An in-clinic start is ignored while any session is stimulating.
        if (CurrentStimulationSession != null && CurrentStimulationSession.IsStimulating) return;
        
        // just in case
        var clinicConnections = await App.AppManager.UserManager.ClinicianClinicConnectionsResponseCacher.LoadCachedResponse();
        // A missing cached response also fails this test, because null is not true.
        if (clinicConnections?.IsActiveClinician != true)
        {
            App.AppManager.TrackingManager.TrackError(new Exception("Non-clinician tried to start an in-clinic stimulation."));
            return;
        }
        
        InitStimulationSession();
        // InitNewStimulationSession may leave no session, in which case nothing is presented.
        if (CurrentStimulationSession == null) return;
        CurrentStimulationSession.IsInClinicSession = true;
        
        // In-clinic sessions always use the simple wizard and skip the terms-of-use and schedule
        // checks made for the user's own sessions.
        BaseSubPage subPage = new PrepareHeadsetSimpleSubPage { StimulationSession = CurrentStimulationSession };
        await SubPageContainer.PresentSubPage(subPage, SubPageTransition.SlideHorizontal);
    }

    /// <summary>
    /// Hooks this page to each new session; StimulationSession_Disposed removes the same three
    /// handlers when that session is disposed.
    /// </summary>
    private void InitStimulationSession()
    {
        App.AppManager.InitNewStimulationSession();
        if (CurrentStimulationSession == null) return;
        CurrentStimulationSession.Disposed += StimulationSession_Disposed;
        CurrentStimulationSession.StateChanged += StimulationSession_StateChanged;
        CurrentStimulationSession.StimulationTimer.Elapsed += StimulationTimer_Elapsed;
    }

    private void StimulationSession_Disposed(object sender, EventArgs e)
    {
        // Unhooks the sender rather than CurrentStimulationSession, which may already be a newer
        // session.
        if (sender is StimulationSessionController controller)
        {
            controller.Disposed -= StimulationSession_Disposed;
            controller.StateChanged -= StimulationSession_StateChanged;
            controller.StimulationTimer.Elapsed -= StimulationTimer_Elapsed;
        }
    }

    /// <summary>
    /// Acts on CurrentStimulationSession rather than the sender, and keeps the screen awake exactly
    /// while it is stimulating.
    /// </summary>
    private async void StimulationSession_StateChanged(object sender, StimulationSessionState state)
    {
        try
        {
            if (CurrentStimulationSession == null) return;

            DeviceDisplay.KeepScreenOn = CurrentStimulationSession.IsStimulating;

            switch (state)
            {
                case StimulationSessionState.RampingUp:
                case StimulationSessionState.RampingDown:
                {
                    var rampingSubPage = new RampingStimulationSubPage();
                    await SubPageContainer.PresentSubPage(rampingSubPage, SubPageTransition.Fade);

                    // Checked after the ramping page is shown: the paused page underneath is
                    // removed unless the session has returned to Paused meanwhile.
                    if (CurrentStimulationSession.State != StimulationSessionState.Paused)
                    {
                        await SubPageContainer.DismissPageTypes([typeof(PausedStimulationSubPage)],
                            SubPageTransition.None);
                    }

                    break;
                }
                case StimulationSessionState.CurrentHold:
                {
                    var subPageTypes = new[] {typeof(RampingStimulationSubPage), typeof(PausedStimulationSubPage)};

                    // Dismisses only when one of these pages is on top. IndexOf returns -1 when no
                    // sub-page is current, so nothing is dismissed then.
                    if (Array.IndexOf(subPageTypes, SubPageContainer.CurrentSubPage?.GetType()) > -1)
                    {
                        await SubPageContainer.DismissPageTypes(subPageTypes, SubPageTransition.Fade);
                    }

                    break;
                }
                case StimulationSessionState.Paused:
                    // The paused page is presented before the ramping page is removed without a
                    // transition, so a stimulation page stays on screen throughout.
                    await SubPageContainer.PresentSubPage(
                        new PausedStimulationSubPage(CurrentStimulationSession), SubPageTransition.Fade);
                    await SubPageContainer.DismissPageTypes([typeof(RampingStimulationSubPage)],
                        SubPageTransition.None);
                    break;
                case StimulationSessionState.Finished:
                    // Starts a schedule reload without awaiting it, then shows the finished page
                    // and clears the ramping and paused pages behind it.
                    App.AppManager.UserManager.StimulationScheduleResponseCacher.LoadResponse();
                    await SubPageContainer.PresentSubPage(
                        new FinishedStimulationSubPage(), SubPageTransition.Fade);
                    await SubPageContainer.DismissPageTypes(
                        [typeof(RampingStimulationSubPage), typeof(PausedStimulationSubPage)],
                        SubPageTransition.None);
                    await HandleCheckInSessionAfterStimulation(state);

                    break;
                // No finished page here; the ramping and paused pages slide away to whatever lies
                // beneath.
                case StimulationSessionState.Aborted:
                    App.AppManager.UserManager.StimulationScheduleResponseCacher.LoadResponse();
                    await SubPageContainer.DismissPageTypes(
                        [typeof(RampingStimulationSubPage), typeof(PausedStimulationSubPage)],
                        SubPageTransition.SlideHorizontal);
                    await HandleCheckInSessionAfterStimulation(state);
                    break;
            }

            // Refreshes the button after every state, including states with no case above.
            StimulationButton.UpdateCurrentStimulationSession(CurrentStimulationSession);
        }
        catch (NullReferenceException e)
        {
            Crashes.TrackError(e);
        }
    }

    /// <summary>
    /// Each timer tick pushes the session's completion percentage to the button.
    /// </summary>
    private void StimulationTimer_Elapsed(object sender, EventArgs e)
    {
        if (CurrentStimulationSession == null) return;
        StimulationButton.UpdateProgress(CurrentStimulationSession.PercentDone);
    }

    /// <summary>
    /// The headset handling starts only after the alert task has completed.
    /// </summary>
    private async void Headset_OnError(HeadsetErrorCode error, string exceptionMessage)
    {
        await ShowStimulationErrorAlert(error);
        await HandleHeadsetError(error);
    }

    private async Task ShowStimulationErrorAlert(HeadsetErrorCode errorCode)
    {
        switch (errorCode)
        {
            case HeadsetErrorCode.ChargerConnected:
                await Alert.Show(this, Lang.PositionHeadsetScreen_Charger_connected, Lang.PositionHeadsetScreen_Charger_connected_message, Lang.Alert_close);
                break;
            case HeadsetErrorCode.BatteryLow:
                await Alert.Show(this, Lang.App_low_battery, Lang.PositionHeadsetScreen_Low_battery_message, Lang.Alert_close);
                break;
            case HeadsetErrorCode.CrOverResistance:
                await Alert.Show(this, Lang.PositionHeadsetScreen_Head_connection_lost, Lang.PositionHeadsetScreen_Head_connection_lost_message, Lang.Alert_close);
                break;
            case HeadsetErrorCode.NotEnoughTicketTime:
                await Alert.Show(this, Lang.App_Headset_error, Lang.PositionHeadsetScreen_NotEnoughTicketTime_Message, Lang.Alert_close);
                break;
            case HeadsetErrorCode.SelfTestFault:
            case HeadsetErrorCode.SelfTestFaultChargePump:
            case HeadsetErrorCode.SelfTestFaultCrDriver:
            case HeadsetErrorCode.SelfTestFaultSinkOverCurrentProtection:
            case HeadsetErrorCode.SelfTestFaultBoostDriver:
            case HeadsetErrorCode.SelfTestFaultVrefDisableOnEstop:
            case HeadsetErrorCode.SelfTestFaultNpnCrBjt:
            case HeadsetErrorCode.SelfTestFaultCr2v5NotShorted:
            case HeadsetErrorCode.SelfTestFaultCr22v5NotShorted:
                // Self-test faults share one alert: two localized paragraphs separated by a blank
                // line, followed by the error code's name.
                var message = $"{Lang.PositionHeadsetScreen_Headset_error_selftestfault_1}{Environment.NewLine}{Environment.NewLine}{Lang.PositionHeadsetScreen_Headset_error_selftestfault_2} {errorCode.ToString()}";
                await Alert.Show(this, Lang.App_Headset_error, message, Lang.Alert_close);
                break;
            // No alert is shown for this code here.
            case HeadsetErrorCode.StimulationTimeExceeded:
                // we ignore this error here
                break;
            default:
                // Any other code shows the generic message with the enum name appended directly.
                await Alert.Show(this, Lang.App_Headset_error, Lang.PositionHeadsetScreen_Headset_error_message + errorCode.ToString(), Lang.Alert_close);
                break;
        }
    }

    /// <summary>
    /// Only BatteryLow leads to a follow-up action: the headset disconnects once taken off.
    /// </summary>
    private async Task HandleHeadsetError(HeadsetErrorCode errorCode)
    {
        if (errorCode == HeadsetErrorCode.BatteryLow)
        {
            await App.AppManager.Headset.DisconnectWhenTakenOff();
        }
    }

    /// <summary>
    /// Called from outside the page when the app resumes: the current sub-page is told it appeared
    /// again. The final reload is not awaited.
    /// </summary>
    public void OnAppResumed()
    {
        SubPageContainer.CurrentSubPage?.OnAppeared();
        BottomNavigationBar.OnAppResumed();
        App.AppManager.PopupsManager.CheckForClinicInvitations();
        App.AppManager.UserManager.NextStimulationCacher.LoadResponse();
    }

    /// <summary>
    /// A popup is shown only when the headset is not stimulating, no popup is presenting and the
    /// home sub-page is on top; otherwise the request is dropped. Each shown popup is then recorded
    /// as presenting, which blocks later ones through the IsPresenting check.
    /// </summary>
    private void PopupsManager_NewPopup(PopupType popUpType)
    {
        if (App.AppManager.Headset.IsStimulating) return;
        if (App.AppManager.PopupsManager.IsPresenting) return;
        
        var container = SubPageContainer; // creating a local variable protects from any race conditions
        if (container == null) return;
        
        if (container.CurrentSubPage is not HomeSubPage) return;
        
        switch (popUpType)
        {
            case PopupType.ClinicInvitation:
            {
                if (container.CurrentSubPage is ClinicInvitationPopup) return;

                // Without a clinic to describe, no invitation popup is shown.
                if (App.AppManager.PopupsManager.ClinicModel != null)
                {
                    var vm = new ClinicViewModel(App.AppManager.PopupsManager.ClinicModel, SubPageContainer);
                    container?.PresentSubPage(new ClinicInvitationPopup(vm), SubPageTransition.SlideVertical);
                    App.AppManager.PopupsManager.IsPopupPresenting(true, PopupType.ClinicInvitation);
                }

                break;
            }
            case PopupType.HeadsetAccountInvitation:
            {
                if (App.AppManager.PopupsManager.OwnerEmail != null)
                {
                    container.PresentSubPage(new HeadsetAccountInvitationPopup(App.AppManager.PopupsManager.OwnerEmail), SubPageTransition.SlideVertical);
                    App.AppManager.PopupsManager.IsPopupPresenting(true, PopupType.HeadsetAccountInvitation);
                }
               
                break;
            }
            case PopupType.StimulationResetAvailable:
            {
                container.PresentSubPage(new StimulationResetAvailablePopup(), SubPageTransition.SlideVertical);
                App.AppManager.PopupsManager.IsPopupPresenting(true, PopupType.StimulationResetAvailable);
                break;
            }
            // WhatsNew shows nothing from this page.
            case PopupType.WhatsNew:
            break;
        }
    }

    private void NotificationManager_PaymentFailedNotificationTapped(string orderUrl, string cancellationUrl)
    {
    }

    private void NotificationManager_AdherenceAlertNotificationTapped()
    {
    }

    /// <summary>
    /// Asks only when the session wants a pain rating. After Finished, the check-in is slotted
    /// behind the finished page so it appears once that page is left. After Aborted, it is
    /// presented at once.
    /// </summary>
    private async Task HandleCheckInSessionAfterStimulation(StimulationSessionState state)
    {
        var stimulationSession = App.AppManager.CurrentStimulationSession;

        if (SubPageContainer == null)
        {
            return;
        }
        
        if (stimulationSession != null && stimulationSession.ShouldAskPainRating)
        {
            if (state == StimulationSessionState.Finished)
            {
                SubPageContainer.AddSubPageBehindCurrent(new FirstStimulationCheckInSubPage());
            }
            else
            {
                await SubPageContainer.PresentSubPage(new FirstStimulationCheckInSubPage(), SubPageTransition.SlideHorizontal);
            }
        }
    }

    /// <summary>
    /// Detaches this page's handlers from the sub-page container and the app-wide managers, so a
    /// logged-out page stops reacting to their events.
    /// </summary>
    private void UserManager_UserLogOut(UserModel user)
    {
        SubPageContainer.CurrentSubPageWillChange -= SubPageContainer_OnCurrentSubPageWillChange;
        App.AppManager.StimulationButtonClicked -= OnStimulationButtonClicked;
        App.AppManager.InClinicStimulationButtonClicked -= OnInClinicStimulationButtonClicked;
        App.AppManager.NotificationManager.PaymentFailedNotificationTapped -= NotificationManager_PaymentFailedNotificationTapped;
        App.AppManager.NotificationManager.AdherenceAlertNotificationTapped -= NotificationManager_AdherenceAlertNotificationTapped;
        App.AppManager.UserManager.UserLogOut -= UserManager_UserLogOut;
    }
}
