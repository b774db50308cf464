/*
 * Base for screens hosted in a SubPageContainer, holding the toolbar and navigation flags that
 * subclasses set, plus overridable lifecycle hooks. OnAppeared and OnDisappearing toggle Displayed
 * and DisableLayout, and Dismiss checks that state, so it only acts after OnAppeared has run and
 * before OnDisappearing. Helpers run async work behind a loading indicator, show alerts, and apply
 * iOS safe-area padding taken from the parent container.
 */
using Flow.Maui.Pages;
using Flow.Maui.Utils;
using Flow.Maui.Views;

namespace Flow.Maui.SubPages;

public abstract class BaseSubPage : ContentView
{
    /// <summary>
    /// Defaults to false; UpdateSafeAreaiOS reads it to decide whether to add bottom inset padding.
    /// </summary>
    private static readonly BindableProperty UseBottomSafeAreaiOSProperty =
        BindableProperty.Create(nameof(UseBottomSafeAreaiOS), typeof(bool), typeof(BaseSubPage), false,
            propertyChanged: UseBottomSafeAreaiOSPropertyChanged);
    
    public string Title { get; set; } = "";

    public bool AllowNativeBackButton { get; protected set; } = true;

    public bool ShowBottomNavigationBar { get; protected set; } = false;

    public bool ShowToolbarBackButton { get; protected set; } = false;

    public bool ShowToolbarCloseButton { get; protected set; } = false;

    public bool ShowToolbarStimulationButton { get; protected set; } = true;

    public bool UseLightToolbarButtons { get; protected set; } = false;
    
    public bool DimBackground { get; protected set; } = false;

    public bool Displayed { get; set; } = false;

    public Flow.Maui.Views.SubPageContainer? ParentContainer { get; set; }

    public bool UseBottomSafeAreaiOS
    {
        get => (bool)GetValue(UseBottomSafeAreaiOSProperty);
        set => SetValue(UseBottomSafeAreaiOSProperty, value);
    }

    private static void UseBottomSafeAreaiOSPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var basePage = (BaseSubPage)bindable;
        basePage.UseBottomSafeAreaiOS = (bool)newValue;
    }

    public Color ToolbarColor { get; protected set; } = Colors.White;

    /// <summary>
    /// Read from application resources when each instance is constructed, so Application.Current
    /// and this key must exist before any sub page is created.
    /// </summary>
    public Color ToolbarDividerColor { get; protected set; } = (Color)Application.Current!.Resources["StatusBarDividerColor"];
    
    public Style ToolbarTextStyle { get; protected set; } = (Style)Application.Current!.Resources["ToolbarTitleLabelFont"];

    public bool AdjustBottomMarginWhenKeyboardOpeniOS { get; set; } = false;

    /// <summary>
    /// One recognizer per instance; the Contains check in OnAppearing keeps repeated appearances
    /// from adding it twice.
    /// </summary>
    private readonly TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();

    public virtual void OnAppearing()
    {
        if (!GestureRecognizers.Contains(tapGestureRecognizer))
            GestureRecognizers.Add(tapGestureRecognizer);
    }

    public virtual void OnAppeared()
    {
        // Uses the runtime type name, so each subclass is tracked under its own class name.
        App.AppManager.TrackingManager.TrackScreenShown(GetType().Name);
        DisableLayout = false;
        // Set before OnReopen so overrides already see the page as displayed.
        Displayed = true;
        OnReopen();
    }

    /// <summary>Called each time the sub page becomes the current one.</summary>
    public virtual void OnReopen()
    {
    }

    public virtual Task LoadDataAsync() => Task.CompletedTask;

    /// <summary>Runs the action behind the loading indicator; a failure is shown as an alert.</summary>
    protected async Task WithBusy(Func<Task> action)
    {
        // The indicator stays up until the using block ends, which includes any error alert.
        using (Acr.UserDialogs.UserDialogs.Instance.Loading(string.Empty, maskType: Acr.UserDialogs.MaskType.None))
        {
            try
            {
                await action();
            }
            catch (Exception ex)
            {
                await HandleErrorAsync(Localization.Lang.UnexpectedErrorAlert_text, ex);
            }
        }
    }

    protected Task HandleErrorAsync(string message, Exception exception)
    {
        // Logged before the alert so the details are kept even though the user sees only a generic
        // message.
        Console.WriteLine(exception);
        return Alert.ShowAsyncSafe(message, Localization.Lang.UnexpectedErrorAlert_title, Localization.Lang.Alert_ok);
    }

    protected Task DisplayAlert(string title, string message, string cancel) => Alert.ShowAsyncSafe(message, title, cancel);

    public virtual void OnDisappearing()
    {
        // After this, Dismiss does nothing until OnAppeared runs again.
        DisableLayout = true;
        Displayed = false;
    }

    public virtual void OnRemoved()
    {
    }

    public virtual bool OnBackButton(bool nativeButton)
    {
        return true;
    }

    public virtual bool IsTreatmentSessionPage(string sessionId)
    {
        return false;
    }

    protected async Task Dismiss(SubPageTransition transition = SubPageTransition.SlideHorizontal)
    {
        // Calls from a page that is hidden or no longer current do nothing.
        if (ParentContainer?.CurrentSubPage != null && ParentContainer.CurrentSubPage == this && Displayed)
        {
            await ParentContainer.DismissCurrentSubPage(transition);
        }
    }

    protected void RemoveFromParentContainer()
    {
        ParentContainer?.RemoveSubPage(this);
    }

    protected async Task WaitForTransitionIn()
    {
        await SubPageSynchronizer.WaitForTransition();
    }

    public void UpdateSafeAreaiOS()
    {
        if (MainPage.Instance == null || ParentContainer == null)
            return;

        // The top inset goes on the main page's root layout, which all sub pages share; the bottom
        // inset below goes on this page only.
        MainPage.Instance.RootLayout.Padding = new Thickness(0, ParentContainer.SafeAreaInsetsiOS.Top, 0, 0);

        // When this is false, the existing Padding is left unchanged rather than reset.
        if (UseBottomSafeAreaiOS && !ShowBottomNavigationBar)
        {
            Padding = new Thickness(0, 0, 0, ParentContainer.SafeAreaInsetsiOS.Bottom);
        }
    }

    private void SetBottomPadding(double topBottomPadding)
    {
        // Calls for a page that is not the container's current one are ignored.
        if (this != ParentContainer?.CurrentSubPage)
            return;

        Padding = new Thickness(0, 0, 0, topBottomPadding);
    }
}
