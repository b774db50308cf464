using Flow.Maui.Localization;
using Flow.Maui.Managers;
using Flow.Maui.Views;
using Microsoft.Maui.Controls.Xaml;

namespace Flow.Maui.SubPages.Licensing;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class HeadsetAccountInvitationAcceptedPopup {
	bool isDisappearing = false;

	public HeadsetAccountInvitationAcceptedPopup() {
		InitializeComponent();

		AllowNativeBackButton = false;
		DimBackground = true;

		// Show stim button
		ShowToolbarStimulationButton = App.AppManager.Headset.IsStimulating;
	}


	public override void OnDisappearing() {
		if (isDisappearing)
			return;

		isDisappearing = true;

		base.OnDisappearing();

		Dismiss(SubPageTransition.SlideVertical);
	}


	async void ClosePopup(object sender, EventArgs e) {
		isDisappearing = true;

		// Dismiss popup
		await Dismiss(SubPageTransition.SlideVertical);

		// Ensure to free up space for more popups to be appended from the queue
		App.AppManager.PopupsManager.IsPopupPresenting(false, PopupType.HeadsetAccountInvitation);
	}
}
