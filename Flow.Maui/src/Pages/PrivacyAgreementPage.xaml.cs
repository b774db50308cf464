/*
 * Shows the privacy text in a web view and keeps Next disabled until the checkbox is ticked. Next
 * records the privacy agreement and opens MainPage. Each time the page appears it refreshes user
 * data and opens MainPage directly if privacy is already approved. The isMainPageLoading flag is
 * shared by both paths.
 */
using Flow.Maui.Localization;
using Microsoft.Maui.Controls;
using Application = Microsoft.Maui.Controls.Application;
using CheckBox = Microsoft.Maui.Controls.CheckBox;

namespace Flow.Maui.Pages;

public partial class PrivacyAgreementPage
{
	/// <summary>
	/// Set once either path starts opening MainPage; both paths check it so MainPage is pushed at
	/// most once.
	/// </summary>
	bool isMainPageLoading;
	public PrivacyAgreementPage()
	{
		InitializeComponent();
		UseBottomSafeAreaiOS = true;
		NextButton.IsEnabled = false;
		// The app's language value is appended as the final URL segment.
		WebView.Source = App.AppManager.ApiUrlBase + "app/sign_up/privacy/" + App.AppManager.Language;
		WebView.Navigated += WebView_Navigated;
		AcceptPolicyCheckBox.Color = (Color)Application.Current.Resources["FlowBlueLightColor"];
	}

	protected override void OnAppearing()
	{
		base.OnAppearing();
		CheckIsPrivacyApproved();
	}

	/// <summary>
	/// After each navigation, the checkbox label takes the loaded document's title.
	/// </summary>
	private async void WebView_Navigated(object sender, WebNavigatedEventArgs e)
	{
		var pageTitle = await WebView.EvaluateJavaScriptAsync("document.title");
		CheckBoxLabel.Text = pageTitle;
	}

	void OnCheckBoxLabelClicked(object sender, EventArgs e)
	{
		var isChecked = AcceptPolicyCheckBox.IsChecked;
		AcceptPolicyCheckBox.IsChecked = !isChecked;
	}
	async void NextButton_OnClicked(object sender, EventArgs e)
	{
		if (AcceptPolicyCheckBox.IsChecked)
		{
			NextButton.IsActivityIndicatorVisible = true;
			await App.AppManager.UserManager.SetAgreement(Managers.AgreementType.Privacy);
			// The check comes after the agreement call, so a repeated tap still records agreement
			// but does not open MainPage again.
			if (isMainPageLoading) return;
			isMainPageLoading = true;

			await App.PageController.ShowPage(new MainPage());
		}
	}

	private void AcceptPolicyCheckBox_CheckedChanged(object sender, EventArgs e)
	{
		NextButton.IsEnabled = AcceptPolicyCheckBox.IsChecked;
	}

	protected override bool OnBackButtonPressed()
	{
		int stackCount = Navigation.NavigationStack.Count;
		// Returning true consumes the back press when this page is alone on the stack.
		if (stackCount == 1)
		{
			return true;
		}
		return false;
	}

	private async Task CheckIsPrivacyApproved()
	{
		if (isMainPageLoading) return;
		await App.AppManager.UserManager.UpdateUserData();

		if (App.AppManager.UserManager.HasApprovedAgreement(Managers.AgreementType.Privacy))
		{
			if (isMainPageLoading) return;
			isMainPageLoading = true;
            // Runs through the app dispatcher; the returned task is not awaited.
            App.Instance.Dispatcher.Dispatch(() => App.PageController.ShowPage(new MainPage()));
        }
	}
}
