/*
 * Base class for chat-activity subpages that work with the headset. It listens for headset
 * disconnect and stimulation-status events only while the page is visible. It offers helpers that
 * put the headset into its waiting states and that ask for notification and Android
 * Bluetooth/location permissions. On failure it sends a headset error back through the respond
 * callback and closes the headset preparation pages. It can also attempt recovery by fetching
 * recovery firmware from the API and showing a firmware update page. Subclasses supply the
 * reaction to stimulation status changes.
 */
using Flow.Maui.Api;
using Flow.Maui.Api.V2;
using Flow.Maui.Headset;
using Flow.Maui.Localization;
using Flow.Maui.Managers;
using Flow.Maui.Models;
using Flow.Maui.Utils;
using Flow.Maui.Views;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using System;
using System.Threading.Tasks;

namespace Flow.Maui.SubPages.Headset
{
	public abstract class HeadsetChatActivitySubPage : ChatActivitySubPages.BaseChatActivitySubPage
	{
		/// <summary>
		/// Reads the app-wide headset on every access, so handlers are attached to whichever
		/// instance is current at that moment.
		/// </summary>
		protected BaseHeadset Headset
		{
			get
			{
				return App.AppManager.Headset;
			}
		}

		/// <summary>
		/// Subclasses implement this; it is subscribed only between OnAppeared and OnDisappearing.
		/// </summary>
		protected abstract void OnStimulationStatusChanged(HeadsetStimulationStatus status);

		public bool OnlyTingle { get; set; }
		
		public StimulationSessionController StimulationSession { get; set; }


		public override void OnAppeared()
		{
			base.OnAppeared();

			// Removing before adding keeps repeated appearances from subscribing a handler twice,
			// which would make it run once per extra subscription.
			Headset.Disconnected	         -= OnHeadsetDisconnected;
			Headset.StimulationStatusChanged -= OnStimulationStatusChanged;
			Headset.Disconnected             += OnHeadsetDisconnected;
			Headset.StimulationStatusChanged += OnStimulationStatusChanged;
		}

		public override void OnDisappearing()
		{
			base.OnDisappearing();
			// Unsubscribing stops a hidden page from responding or dismissing pages when the
			// headset disconnects.
			Headset.Disconnected -= OnHeadsetDisconnected;
			Headset.StimulationStatusChanged -= OnStimulationStatusChanged;
		}


		/// <summary>
		/// Charger-connected and stimulation-status exceptions are swallowed, so callers carry on
		/// as if the wait had started.
		/// </summary>
		protected async Task EnterWaitForElectrodes()
		{
			try
			{
				await Headset.StartWaitingForElectrodes();
			}
			catch (ChargerConnectedException e)
			{
				// No need for handling
			}
			catch (StimulationStatusException e)
			{
				// No need for handling
			}
		}

		protected async Task EnterWaitForUser()
		{
			try
			{
				await Headset.StartWaitingForUser();
			}
			catch (ChargerConnectedException e)
			{
				// No need for handling
			}
			catch (StimulationStatusException e)
			{
				// No need for handling
			}
		}

		/// <summary>
		/// If a respond callback exists, sends a not-connected response with the error code cast to
		/// int. Separately, if the page is in a container, both preparation page types are
		/// dismissed.
		/// </summary>
		protected async Task RespondWithHeadsetError(HeadsetErrorCode errorCode)
		{
			if (RespondCallback != null)
			{
				var responseValue = new ConnectHeadsetResponseValueModel()
				{
					Connected = false,
					ErrorCode = (int)errorCode
				};

				Respond(responseValue);
			}



			if (ParentContainer != null)
			{
				await ParentContainer.DismissPageTypes(new[]
				{
					typeof(PrepareHeadsetSequenceSubPage),
					typeof(PrepareHeadsetSimpleSubPage)
				}, SubPageTransition.SlideHorizontal);
			}
		}

		/// <summary>
		/// Passes whether the user was already asked, then sets the flag whatever the outcome, so
		/// every later call passes true.
		/// </summary>
		protected async Task HandleStimulationNotificationPermissions()
		{
			await App.AppManager.NotificationManager.AttemptAskForPermission(Lang.Permission_notfications_stimulation, App.AppManager.UserManager.CurrentUserSettings.HasAskedAboutStimulationNotifications);

			App.AppManager.UserManager.CurrentUserSettings.HasAskedAboutStimulationNotifications = true;
		}

		/// <summary>
		/// Android only. A denied status is explained first. Any status other than granted triggers
		/// a request, and a failed request shows a second, denial-specific alert. The wording
		/// depends on whether BLE needs location permission.
		/// </summary>
		protected async Task HandleAndroidLocationPermissions()
		{
			if (DeviceInfo.Platform == DevicePlatform.Android)
            {
				var detector = new SettingsDetector();

				var blePermissionStatus = await detector.CheckBlePermissionStatus();
				if (blePermissionStatus == PermissionStatus.Denied)
                {
					if (detector.NeedLocationPermissionForBle())
                    {
						await Application.Current.MainPage.DisplayAlert(Localization.Lang.Permission_required_alert_title, Localization.Lang.Permission_access_location, Localization.Lang.Alert_ok);
					}
					else
                    {
						await Application.Current.MainPage.DisplayAlert(Localization.Lang.Permission_required_alert_title, Localization.Lang.Permission_access_bluetooth, Localization.Lang.Alert_ok);
					}
				}

				if (blePermissionStatus != PermissionStatus.Granted)
				{
					var requestResponse = await detector.RequestBlePermission();
					if (requestResponse != PermissionStatus.Granted)
                    {
						if (detector.NeedLocationPermissionForBle())
						{
							await Application.Current.MainPage.DisplayAlert(Localization.Lang.Permission_required_alert_title, Localization.Lang.Permission_access_location_denied, Localization.Lang.Alert_ok);
						}
						else
						{
							await Application.Current.MainPage.DisplayAlert(Localization.Lang.Permission_required_alert_title, Localization.Lang.Permission_access_bluetooth_denied, Localization.Lang.Alert_ok);
						}
					}
				}
			}
		}

		/// <summary>
		/// Because this handler is async void, the event raiser does not wait for the response and
		/// dismissal to finish.
		/// </summary>
		protected virtual async void OnHeadsetDisconnected()
		{
			await RespondWithHeadsetError(HeadsetErrorCode.Disconnected);
		}

		/// <summary>
		/// On success the firmware page is shown only if the page still has a container, and a null
		/// version is tracked as an empty string. On an API error the error is shown and the
		/// preparation pages are dismissed.
		/// </summary>
		protected async void AttemptRecoverHeadset()
		{
			try
			{
				GetRecoveryFirmwareResponseModel recoveryFirmwareResponse = await App.AppManager.MainApiClient.GetRecoveryFirmware();

				if (ParentContainer != null)
				{
					App.AppManager.TrackingManager.TrackHeadsetFirmwareRecoveryStarted(recoveryFirmwareResponse.FirmwareUpdate.Version ?? string.Empty);
					await ParentContainer.PresentSubPage(new FirmwareUpdateSubPage(recoveryFirmwareResponse.FirmwareUpdate), SubPageTransition.SlideHorizontal);
				}
			}
			catch (ApiClientException e)
			{
				await Alert.ShowFromException(e);

				if (ParentContainer != null)
				{
					await ParentContainer.DismissPageTypes(new[]
					{
						typeof(PrepareHeadsetSequenceSubPage),
						typeof(PrepareHeadsetSimpleSubPage)
					}, SubPageTransition.SlideHorizontal);
				}
			}
		}
	}
}
