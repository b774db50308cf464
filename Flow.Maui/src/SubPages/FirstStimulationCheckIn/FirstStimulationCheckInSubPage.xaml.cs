/*
 * Collects a 1–5 discomfort rating after a first stimulation through five mutually exclusive
 * tappable options, and keeps Next disabled until one is chosen. Ratings 1 and 2 are submitted on
 * the first Next click. Ratings 3 to 5 first reveal an explanation with only the chosen option
 * left visible, relabel Next as Done and rewire its handler, so that the second click submits.
 * Submission stores the rating as a user feature through the API and then moves to a splash
 * sub-page, or dismisses this page if the API call throws.
 */
using Flow.Maui.Api;
using Flow.Maui.Localization;
using Flow.Maui.Models;
using Flow.Maui.Views;

namespace Flow.Maui.SubPages.FirstStimulationCheckIn;

public partial class FirstStimulationCheckInSubPage : BaseSubPage
{
	/// <summary>
	/// Stays 0 until an option is tapped; Next is disabled until then, so 0 is never sent.
	/// </summary>
	private int selectedPainRating;

	public FirstStimulationCheckInSubPage()
	{
		InitializeComponent();

		// Both back routes are turned off, so leaving the page goes through the rating flow.
		ShowToolbarBackButton = false;
		AllowNativeBackButton = false;

		Title = Lang.FirstStimulation_Checkin_Toolbar;

		ShowToolbarStimulationButton = App.AppManager.Headset.IsStimulating;
		NextButton.IsEnabled = false;

		YourAnswer.IsVisible = false;
		WhyIsThat.IsVisible = false;
		Because_1.IsVisible = false;
		Because_2.IsVisible = false;
	}

	/// <summary>
	/// Every tap handler routes through here, so Next becomes clickable only after the first
	/// choice.
	/// </summary>
	private void UpdateButtonsState(int rating)
	{
		selectedPainRating = rating;
		NextButton.IsEnabled = true;
	}

	/// <summary>
	/// Each handler sets all five options explicitly, which keeps exactly one checked.
	/// </summary>
	private void NotUncomfortable_Tapped(object? sender, EventArgs e)
	{
		UpdateButtonsState(1);
		NotUncomfortableOption.IsChecked = true;
		LittleUncomfortableOption.IsChecked = false;
		UncomfortableOption.IsChecked = false;
		VeryUncomfortableOption.IsChecked = false;
		ExtremelyUncomfortableOption.IsChecked = false;
	}
	
	private void LittleUncomfortable_Tapped(object? sender, EventArgs e)
	{
		UpdateButtonsState(2);
		NotUncomfortableOption.IsChecked = false;
		LittleUncomfortableOption.IsChecked = true;
		UncomfortableOption.IsChecked = false;
		VeryUncomfortableOption.IsChecked = false;
		ExtremelyUncomfortableOption.IsChecked = false;
	}
	
	private void Uncomfortable_Tapped(object? sender, EventArgs e)
	{
		UpdateButtonsState(3);
		NotUncomfortableOption.IsChecked = false;
		LittleUncomfortableOption.IsChecked = false;
		UncomfortableOption.IsChecked = true;
		VeryUncomfortableOption.IsChecked = false;
		ExtremelyUncomfortableOption.IsChecked = false;
	}

	private void VeryUncomfortable_Tapped(object? sender, EventArgs e)
	{
		UpdateButtonsState(4);
		NotUncomfortableOption.IsChecked = false;
		LittleUncomfortableOption.IsChecked = false;
		UncomfortableOption.IsChecked = false;
		VeryUncomfortableOption.IsChecked = true;
		ExtremelyUncomfortableOption.IsChecked = false;
	}
	
	private void ExtremelyUncomfortable_Tapped(object? sender, EventArgs e)
	{
		UpdateButtonsState(5);
		NotUncomfortableOption.IsChecked = false;
		LittleUncomfortableOption.IsChecked = false;
		UncomfortableOption.IsChecked = false;
		VeryUncomfortableOption.IsChecked = false;
		ExtremelyUncomfortableOption.IsChecked = true;
	}

	private async void NextButton_Clicked(object? sender, EventArgs e)
	{
		// Next is disabled before awaiting, so repeated clicks cannot send the rating again while
		// the request is pending.
		if (selectedPainRating == 1 || selectedPainRating == 2)
		{
			NextButton.IsEnabled = false;
			await SendResponse(selectedPainRating);
		}
		else
		{
			ShowPainExplanationContent();
			
			NextButton.Text = Lang.FirstStimulation_Checkin_Done;
			
			// Removing the old handler matters: without it, clicking Done would also rerun this
			// method.
			NextButton.Clicked -= NextButton_Clicked;
			NextButton.Clicked += CloseButton_Clicked;
		}
	}

	private void CloseButton_Clicked(object? sender, EventArgs e)
	{
		SendResponse(selectedPainRating);
	}

	private async void ShowPainExplanationContent()
	{
		await Task.WhenAll([Task.Delay(250)]);
		
		YourAnswer.IsVisible = true;
		NextButton.IsEnabled = true;

		// For example, rating 4 hides every option except VeryUncomfortableOption under the "your
		// answer" heading.
		if (selectedPainRating != 1)
		{
			NotUncomfortableOption.IsVisible = false;
		}
		if (selectedPainRating != 2)
		{
			LittleUncomfortableOption.IsVisible = false;
		}
		if (selectedPainRating != 3)
		{
			UncomfortableOption.IsVisible = false;
		}
		if (selectedPainRating != 4)
		{
			VeryUncomfortableOption.IsVisible = false;
		}
		if (selectedPainRating != 5)
		{
			ExtremelyUncomfortableOption.IsVisible = false;
		}
		
		WhyIsThat.IsVisible = true;
		Because_1.IsVisible = true;
		Because_2.IsVisible = true;
	}

	private async Task SendResponse(int painRating)
	{
		try
		{
			var stimulationPainRatingUserFeature = new StimulationPainRatingModel(painRating);
			await App.AppManager.MainApiClient.SetUserFeature(stimulationPainRatingUserFeature);
		   
			// Navigation happens only after the API call succeeds; with no parent container
			// nothing is presented.
			ParentContainer?.PresentSubPage(new FirstStimulationCheckInSplashSubPage(), SubPageTransition.SlideHorizontal);
		}
		catch (ApiClientException)
		{
			// On an API failure the page is dismissed instead of moving to the splash.
			if (ParentContainer == null)
			{
				return;
			}
			
			await ParentContainer.DismissCurrentSubPage(SubPageTransition.SlideHorizontal);
		}
	}
}
