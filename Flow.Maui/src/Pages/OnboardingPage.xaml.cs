/*
 * Steps the user through the shared onboarding items in a carousel. The back, next and hardware
 * back buttons move the selected index; going back from the first item pops this page, and going
 * forward from the last item pushes the account-creation page.
 */
using Flow.Maui.Localization;
using Flow.Maui.ViewModels;
using PanCardView.Controls;

namespace Flow.Maui.Pages;

public partial class OnboardingPage : BasePage
{
	int onboardingItemIndex = 0;
	public OnboardingPage()
	{
		InitializeComponent();
		NavigationPage.SetBackButtonTitle(this, "");
		NavigationPage.SetHasNavigationBar(this, false);

		Carousel.ItemsSource = OnboardingItemViewModel.OnboardingItems;
		Carousel.SelectedIndex = onboardingItemIndex;

		BindingContext = OnboardingItemViewModel.OnboardingItems[Carousel.SelectedIndex];
	}

	async void BackButton_Clicked(object sender, EventArgs e)
	{
		// Dims the button briefly as press feedback before acting.
		await BackButton.FadeTo(0.5, 50);
		if (Carousel.SelectedIndex == 0)
		{
			await Navigation.PopAsync();
		}
		else
		{
			Carousel.SelectedIndex--;
			onboardingItemIndex -= 1;
			BackButton.FadeTo(1, 50);
		}
	}

	protected override bool OnBackButtonPressed()
	{
		if (Carousel.SelectedIndex == 0)
		{
			Navigation.PopAsync();
		}
		else
		{
			Carousel.SelectedIndex--;
			onboardingItemIndex -= 1;
		}
		// Returning true consumes the hardware back press so the page handles the navigation
		// itself.
		return true;
	}

	async void NextButton_Clicked(object sender, EventArgs e)
	{
		if (Carousel.SelectedIndex == OnboardingItemViewModel.OnboardingItems.Count - 1)
		{
			await Navigation.PushAsync(new CreateAccountPage());
		}
		else
		{
			Carousel.SelectedIndex++;
			onboardingItemIndex += 1;
		}
	}
}
