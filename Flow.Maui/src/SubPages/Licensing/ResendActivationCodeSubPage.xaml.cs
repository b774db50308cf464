/*
 * Collects an email address twice, asks the API to resend the activation code, then returns to the
 * page that opened this one. The send button is enabled only when both fields have text. On send,
 * the two trimmed entries must match ignoring case. On success, the activation pages are
 * dismissed, the source page is flagged with the address, re-presented, and this page is removed.
 * On an API error, an alert is shown and this page is dismissed.
 */
using Flow.Maui.Api;
using Flow.Maui.Localization;
using Flow.Maui.Views;

namespace Flow.Maui.SubPages.Licensing;

public partial class ResendActivationCodeSubPage : BaseSubPage
{
	private readonly ActivateHeadsetBaseSubPage sourcePage;

	/// <summary>
	/// Both the button and completing the second field call the send handler, so this flag stops
	/// overlapping sends; the finally block clears it.
	/// </summary>
	private bool isResendingCode = false;

	public ResendActivationCodeSubPage(ActivateHeadsetBaseSubPage sourcePage)
	{
		InitializeComponent();

		this.sourcePage = sourcePage;

		ShowToolbarBackButton = true;
		ShowToolbarStimulationButton = false;

		SendButton.IsEnabled = false;

        AdjustBottomMarginWhenKeyboardOpeniOS = true;
    }

    public override void OnAppearing()
    {
        base.OnAppearing();

        Email1Entry.Focus();
    }

    private void EmailEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        // A null Text makes the comparison false, so an empty field keeps the button disabled.
        SendButton.IsEnabled = (Email1Entry.Text?.Length > 0)
            && (Email2Entry.Text?.Length > 0);
    }

	private void Email1Entry_Completed(object sender, EventArgs e)
	{
		Email2Entry.Focus();
	}

	private void Email2Entry_Completed(object sender, EventArgs e)
	{
        SendButton_Clicked(sender, e);
    }

    private async void SendButton_Clicked(object sender, EventArgs e)
    {
		try
		{
			if (isResendingCode)
			{
				return;
			}

			isResendingCode = true;

			string email1 = Email1Entry.Text?.Trim() ?? "";
			string email2 = Email2Entry.Text?.Trim() ?? "";

			if (email1.ToLower() != email2.ToLower())
			{
				EmailsDontMatchFrame.IsVisible = true;
				return;
			}

			SendButton.IsActivityIndicatorVisible = true;

			await App.AppManager.MainApiClient.ResendActivationCode(email1);

			await ShowActivateHeadsetPageWithEmailSentInfo(email1);
		}
		catch (ApiClientException ex)
		{
			SendButton.IsActivityIndicatorVisible = true;

			await Alert.ShowFromException(ex);
			ParentContainer?.DismissCurrentSubPage(SubPageTransition.None);
		}
		finally
		{
			isResendingCode = false;
		}
    }

	private async Task ShowActivateHeadsetPageWithEmailSentInfo(string email)
	{
		var parentContainer = ParentContainer;

		if (parentContainer == null)
		{
			return;
		}

		await parentContainer.DismissPageTypes([typeof(ActivateHeadsetSubPage), typeof(InactiveHeadsetAccountSubPage)], SubPageTransition.None);

		// These flags are set before the source page is presented again.
		sourcePage.ShowActivationCodeResentInfo = true;
		sourcePage.ActivationCodeResentToEmail = email;

		await parentContainer.PresentSubPage(sourcePage, SubPageTransition.SlideHorizontal);

		// This page is removed only after the presentation has finished.
		parentContainer.RemoveSubPage(this);
	}

	private async void CancelButton_Clicked(object sender, EventArgs e)
	{
		if (ParentContainer == null)
		{
			return;
		}

		await ParentContainer.DismissCurrentSubPage(SubPageTransition.SlideHorizontal);
	}
}
