/*
 * Shows local notifications about stimulation and asks for notification permission, using
 * Plugin.LocalNotification. It also turns notification taps into events.
 * RegisterNotificationActions must run first, because it registers the Pause action and subscribes
 * the tap handler. Every show method first checks permission and returns silently unless
 * notifications are Authorized. All three stimulation notifications share one id, so each replaces
 * the one before it and one cancel call removes whichever is showing. OnPushNotificationTapped
 * parses a JSON item, tracks the open and raises an event chosen by the item's Type.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Flow.Maui.Localization;
using Flow.Maui.Models;
using Flow.Maui.Utils;
using Newtonsoft.Json;
using Plugin.LocalNotification;
using Plugin.LocalNotification.AndroidOption;
using Plugin.LocalNotification.EventArgs;
using Microsoft.Maui.ApplicationModel;

namespace Flow.Maui.Managers
{
	public class NotificationManager
	{
		public const string OVERVIEW_ITEM_KEY = "overview_item";

		/// <summary>
		/// Raised when the user taps the Pause action, which only Message-category notifications
		/// carry.
		/// </summary>
		public event Action PauseStimulationAction;

		/// <summary>
		/// Receives the order and cancellation URLs taken from the tapped item's Meta.
		/// </summary>
		public delegate void PaymentFailedNotificationEventHandler(string orderUrl, string cancellationUrl);
		public event PaymentFailedNotificationEventHandler PaymentFailedNotificationTapped;

		public event Action AdherenceAlertNotificationTapped;

		/// <summary>
		/// Each call subscribes the handlers again, so after two calls one tap would raise
		/// PauseStimulationAction twice.
		/// </summary>
		public void RegisterNotificationActions()
		{
			RegisterBackgroundStimulationNotificationActions();
		}

		/// <summary>
		/// Shared by the background, paused and finished notifications, so showing any of them
		/// replaces the others.
		/// </summary>
		private const int NOTIFICATION_ID_BACKGROUND_STIMULATION = 1;
		/// <summary>
		/// Action ids are matched separately from notification ids, so sharing the value 1 with the
		/// notification id does no harm.
		/// </summary>
		private const int NOTIFICATION_ACTION_PAUSE = 1;

		/// <summary>
		/// In seconds; the background notification gets NotifyTime = DateTime.Now + 3 s.
		/// </summary>
		private const int NOTIFICATION_DELAY_BACKGROUND_STIMULATION = 3;

		private void RegisterBackgroundStimulationNotificationActions()
		{
			// Create notification action to allow the user to pause stimulation from the notification
			var notificationCategories = new HashSet<NotificationCategory>
			{
				new NotificationCategory(NotificationCategoryType.Message)
				{
					// The Pause action belongs only to the Message category, so the paused and
					// finished notifications, which use Alarm, show no Pause button.
					ActionList = [

						new(NOTIFICATION_ACTION_PAUSE)
						{
							Title = Lang.StimulationNotification_PauseAction,
							iOS =
							{
								Action = Plugin.LocalNotification.iOSOption.iOSActionType.None,
							}
						}
					]
				}
			};

			LocalNotificationCenter.Current.RegisterCategoryList(new HashSet<NotificationCategory>(notificationCategories));

			LocalNotificationCenter.Current.NotificationActionTapped += NotificationCenter_NotificationActionTapped;
			LocalNotificationCenter.Current.NotificationReceived += NotificationCenter_NotificationReceived;

		}

		public async Task ShowBackgroundStimulationNotification()
		{
			bool allowed = await NotificationsAllowed();
			if (!allowed)
			{
				return;
			}

			var notification = new NotificationRequest()
			{
				NotificationId = NOTIFICATION_ID_BACKGROUND_STIMULATION,
				CategoryType = NotificationCategoryType.Message,
				Title = Lang.BackgroundStimulationNotification_Title,
				Description = Lang.BackgroundStimulationNotification_Description,
				Schedule =
				{
					NotifyTime = DateTime.Now + TimeSpan.FromSeconds(NOTIFICATION_DELAY_BACKGROUND_STIMULATION),
				},
				iOS =
				{
					Priority = Plugin.LocalNotification.iOSOption.iOSPriority.TimeSensitive,
				}
			};

			await LocalNotificationCenter.Current.Show(notification);
		}
		/// <summary>
		/// Uses the shared id with no Schedule, so it takes the place of the pending or shown
		/// background notification.
		/// </summary>
		public async Task ShowStimulationPausedNotification()
		{
			bool allowed = await NotificationsAllowed();
			if (!allowed)
			{
				return;
			}

			var notification = new NotificationRequest()
			{
				NotificationId = NOTIFICATION_ID_BACKGROUND_STIMULATION,
				CategoryType = NotificationCategoryType.Alarm,
				Title = Lang.StimulationPausedNotification_Title,
				Description = Lang.StimulationPausedNotification_Description,
				iOS =
				{
					Priority = Plugin.LocalNotification.iOSOption.iOSPriority.TimeSensitive,
				}
			};

			await LocalNotificationCenter.Current.Show(notification);
		}

		public async Task ShowStimulationFinishedNotification()
		{
			bool allowed = await NotificationsAllowed();
			if (!allowed)
			{
				return;
			}

			var notification = new NotificationRequest()
			{
				NotificationId = NOTIFICATION_ID_BACKGROUND_STIMULATION,
				CategoryType = NotificationCategoryType.Alarm,
				Title = Lang.StimulationFinishedNotification_Title,
				Description = Lang.StimulationFinishedNotification_Description,
				iOS =
				{
					Priority = Plugin.LocalNotification.iOSOption.iOSPriority.TimeSensitive,
				}
			};

			await LocalNotificationCenter.Current.Show(notification);
		}

		/// <summary>
		/// Because the id is shared, this removes whichever stimulation notification is current.
		/// </summary>
		public void CancelBackgroundStimulationNotification()
		{
			LocalNotificationCenter.Current.Cancel(NOTIFICATION_ID_BACKGROUND_STIMULATION);
		}

		/// <summary>
		/// Only a JsonException is caught and tracked; any other exception reaches the caller.
		/// </summary>
		public void OnPushNotificationTapped(string itemString)
		{
			// This is called when tapping a notification from the background (web push and notification).

			try
			{
				var item = JsonConvert.DeserializeObject<ItemModel>(itemString);
				// A JSON literal null deserializes to null, and nothing is tracked in that case.
				if (item == null)
					return;

				App.AppManager.TrackingManager.TrackPushNotificationOpened(item.Type);

				// Without Meta no event is raised, though the open has already been tracked.
				if (item.Type == "subscription-payment-failed" && item.Meta != null)
				{
					this.PaymentFailedNotificationTapped?.Invoke(item.Meta.OrderUrl, item.Meta.CancellationUrl);
				}

				if (item.Type == "adherence-alert")
				{
					this.AdherenceAlertNotificationTapped?.Invoke();
				}
			}
			catch (JsonException ex)
			{
				App.AppManager.TrackingManager.TrackError(ex, true);
			}
		}

		private void NotificationCenter_NotificationActionTapped(NotificationActionEventArgs e)
		{
			// Any other action id is ignored.
			if (e.ActionId == NOTIFICATION_ACTION_PAUSE)
			{
				this.PauseStimulationAction?.Invoke();
			}
		}

		private void NotificationCenter_NotificationReceived(NotificationEventArgs e)
		{
		}

		/// <summary>
		/// Denied and NotDetermined both return false, so no notification is shown until the user
		/// has granted access.
		/// </summary>
		private async Task<bool> NotificationsAllowed()
		{
			var settingsDetector = new SettingsDetector();
			var permission = await settingsDetector.AreLocalNotificationsEnabled();
			return permission == NotificationPermission.Authorized;
		}

		/// <summary>
		/// The status is read once, so at most one branch runs; when Authorized, nothing happens.
		/// For NotDetermined, the info alert (unless asked before) is shown before the system
		/// prompt.
		/// </summary>
		public async Task AttemptAskForPermission(string message, bool hasAskedBefore)
		{
			var settingsDetector = new SettingsDetector();
			var permission = await settingsDetector.AreLocalNotificationsEnabled();

			if (permission == NotificationPermission.NotDetermined)
			{
				await ShowNotificationPermissionInfoFirstTime(message, hasAskedBefore);
				await settingsDetector.AskLocalNotificationPermission();
			}
			if (permission == NotificationPermission.Denied)
			{
				bool showSettings = await ShowNotificationPermissionInfoWhenDenied(message, hasAskedBefore);
				if (showSettings)
				{
					AppInfo.ShowSettingsUI();
				}
			}
		}

		/// <summary>
		/// Returning early skips only the explanation; the caller still asks the system afterwards.
		/// </summary>
		private async Task ShowNotificationPermissionInfoFirstTime(string message, bool hasAskedBefore)
		{
			if (hasAskedBefore)
			{
				return;
			}
			await Alert.ShowAsyncSafe(message, Lang.Permission_notfications_title, Lang.Alert_ok);
		}

		/// <summary>
		/// Returns false when asked before, so the settings screen is not opened again.
		/// </summary>
		private async Task<bool> ShowNotificationPermissionInfoWhenDenied(string message, bool hasAskedBefore)
		{
			if (hasAskedBefore)
			{
				return false;
			}

			// Two newlines leave a blank line between the caller's message and the settings hint.
			message += Environment.NewLine + Environment.NewLine + Lang.Permission_notfications_settings;
			return await Confirm.ShowAsyncSafe(message, Lang.Permission_notfications_title, Lang.Permission_notfications_goto_settings, Lang.Permission_notfications_maybe_later);
		}
	}
}
