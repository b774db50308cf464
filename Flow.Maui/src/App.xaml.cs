/*
 * Sets up the application object and routes its lifecycle and user events into the shared
 * AppManager. The constructor builds AppManager, picks the first page from the login state and
 * subscribes to log-out and schedule-update events. The lifecycle overrides start analytics and
 * crash reporting, then pass start, resume and (on Android only) sleep to AppManager. On each
 * schedule update, every unfinished item marked for reminding gets a local notification whose id
 * is derived from the item id. Instance, AppManager and PageController are static so other code
 * reaches them through App.
 */
using Acr.UserDialogs;
using CommunityToolkit.Maui.Storage;
using Flow.Maui.Api.V2;
using Flow.Maui.Localization;
using Flow.Maui.Managers;
using Flow.Maui.Models;
using Flow.Maui.Pages;
using Flow.Maui.Services;
using Flow.Maui.Views;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using Plugin.LocalNotification;
using Plugin.StoreReview;
using System;
using System.Text;
using System.Linq;
using System.Threading.Tasks;
using Thread = System.Threading.Thread;
using CommunityToolkit.Maui.Extensions;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Device = Microsoft.Maui.Controls.Device;
using Application = Microsoft.Maui.Controls.Application;

namespace Flow.Maui
{
	public partial class App : Application
	{
		/// <summary>
		/// Assigned before InitializeComponent runs, so anything reached during construction can
		/// already use App.Instance.
		/// </summary>
		public static App Instance { get; private set; }

		public static AppManager AppManager { get; private set; }
		public static PageController PageController { get; private set; }

		/// <summary>
		/// Every reminder built in UpdateReminder is posted to this Android channel id.
		/// </summary>
		public const string AndroidNotificationsChannelId = "flow-app-channel";

		public App()
		{
			Instance = this;

			InitializeComponent();

			string overrideUiCulture = LangUtils.GetCurrentUiCulture().Name;

			// AppManager must exist before SetStartPageFromLoginState, which reads its
			// UserManager, and before the two event subscriptions below.
			AppManager = new AppManager(Config.MainApiUrl, Config.TicketApiUrl, Config.SegmentToken, overrideUiCulture);

			SetStartPageFromLoginState();

			AppManager.UserManager.UserLogOut += UserManager_UserLogOut;
			AppManager.ScheduleManager.ScheduleUpdated += ScheduleManager_ScheduleUpdated;

			Current.UserAppTheme = AppTheme.Light;
		}

		/// <summary>
		/// An incoming app link re-runs the start page choice, which replaces PageController and
		/// with it the whole navigation stack.
		/// </summary>
		protected override void OnAppLinkRequestReceived(Uri uri)
		{
			SetStartPageFromLoginState();
		}

		/// <summary>
		/// Chooses one of three roots: MainPage for a logged-in user with a confirmed email,
		/// ConfirmEmailPage for one without, and StartPage when nobody is logged in.
		/// </summary>
		private void SetStartPageFromLoginState()
		{
			if (AppManager.UserManager.IsLoggedIn)
			{
				if (AppManager.UserManager.IsEmailAddressConfirmed)
					PageController = new PageController(new MainPage());
				else
					PageController = new PageController(new ConfirmEmailPage());
			}
			else
				PageController = new PageController(new StartPage());

			MainPage = PageController;
		}

		private async void UserManager_UserLogOut(UserModel user)
		{
			Type[] allowedLogoutPages = [typeof(LoginPage), typeof(CreateAccountPage), typeof(StartPage)];

			// If the page from Peek(0) is already a logged-out page, nothing is shown, so logging
			// out from the login or sign-up flow does not stack another StartPage.
			if (!allowedLogoutPages.Contains(PageController.Peek(0).GetType()))
				await PageController.ShowPage(new StartPage());
		}

		protected override void OnStart()
		{
			// App Center takes one string holding a key per platform, each written as
			// platform=key; and picks the entry for the running platform.
			string appCenterSecret = $"android={Config.AndroidAppCenterToken};ios={Config.iOSAppCenterToken};";

			AppCenter.Start(appCenterSecret, [typeof(Analytics), typeof(Crashes)]);

			AppManager.OnAppStarted(Microsoft.Maui.Controls.Device.RuntimePlatform, Microsoft.Maui.ApplicationModel.AppInfo.PackageName, Microsoft.Maui.ApplicationModel.AppInfo.BuildString, Microsoft.Maui.ApplicationModel.VersionTracking.CurrentVersion);
		}

		private static async void AppManager_NewVersionAvailable(string updateLink, bool forceUpdate)
		{
		}

		protected override async void OnResume()
		{
			await AppManager.OnAppResumed(Device.RuntimePlatform, AppInfo.PackageName, AppInfo.BuildString, VersionTracking.CurrentVersion);
		}

		protected override async void OnSleep()
		{
			// Closing is reported only on Android; on other platforms sleeping does not call
			// OnAppClosed.
			if (Device.RuntimePlatform == Device.Android)
				await AppManager.OnAppClosed();
		}

		private async void ScheduleManager_ScheduleUpdated(ScheduleResponseModel schedule)
		{
			// The handler is async void, so this catch keeps a failure from escaping to the event
			// raiser; the user sees a generic alert and the error is tracked.
			try
			{
				bool hasJustAskedForReminderPermission = await AttemptUpdateReminders(schedule);
			}
			catch (Exception ex)
			{
				await Alert.ShowAsyncSafe(Lang.UnexpectedErrorAlert_text, Lang.UnexpectedErrorAlert_title, Lang.Alert_ok);
				AppManager.TrackingManager.TrackError(ex, true);
			}
		}

		private async Task<bool> AttemptUpdateReminders(ScheduleResponseModel schedule)
		{
			bool hasJustAskedForReminderPermission = false;

			if (schedule.ScheduleItems != null)
			{
				foreach (ScheduleItemModel item in schedule.ScheduleItems)
				{
					if (!item.Completed && item.Remind)
						hasJustAskedForReminderPermission = await UpdateReminder(item) || hasJustAskedForReminderPermission;
				}
			}

			return hasJustAskedForReminderPermission;
		}

		private async Task<bool> UpdateReminder(ScheduleItemModel scheduleItem)
		{
			await AppManager.NotificationManager.AttemptAskForPermission(Lang.Permission_reminders, AppManager.UserManager.CurrentUserSettings.HasAskedAboutReminderNotifications);

			// Read after the prompt but before being set below, so this is true only on the call
			// that first flips the stored flag.
			bool hasJustAskedForReminderPermission = !AppManager.UserManager.CurrentUserSettings.HasAskedAboutReminderNotifications;
			AppManager.UserManager.CurrentUserSettings.HasAskedAboutReminderNotifications = true;

			try
			{
				// The id's ASCII bytes, zero-padded to four, give the notification id from the
				// first four bytes in machine byte order; for example "ab" becomes 61 62 00 00,
				// which is 25185 on a little-endian device.
				byte[] idBytes = Encoding.ASCII.GetBytes(scheduleItem.id);
				if (idBytes.Length < sizeof(int))
					Array.Resize(ref idBytes, sizeof(int));
				int integerId = BitConverter.ToInt32(idBytes, 0);

				NotificationRequest notification = new NotificationRequest
				{
					NotificationId = integerId,
					Title = scheduleItem.Title,
					Description = scheduleItem.Text,
					Schedule =
					{
						NotifyTime = scheduleItem.LocalDateScheduled.DateTime
					},
					Android =
								{
									IconSmallName = new("flow_white_icon"),
									ChannelId = AndroidNotificationsChannelId,
									Priority = Plugin.LocalNotification.AndroidOption.AndroidPriority.Max
								},
					iOS =
								{
									Priority = Plugin.LocalNotification.iOSOption.iOSPriority.TimeSensitive
								}
				};

				await LocalNotificationCenter.Current.Show(notification);
			}
			catch (Exception ex)
			{
				// A failure for one item is only tracked, so the loop in AttemptUpdateReminders
				// carries on with the remaining items.
				AppManager.TrackingManager.TrackError(ex, true);
			}

			return hasJustAskedForReminderPermission;
		}

		private async Task<bool> ShallAddScheduledItemsToCalendar()
		{
			// The question is asked once; the answer and the asked flag are saved, and later calls
			// just return the stored choice.
			if (!AppManager.UserManager.CurrentUserSettings.HasAskedAboutCalendar)
			{
				bool wantsToAddToCalendar = await Alert.Show(PageController.CurrentPage, Lang.AddToCalendar_Title, Lang.AddToCalendar_Message,
					Lang.AddToCalendar_YesButton, Lang.AddToCalendar_NoButton);

				AppManager.TrackingManager.TrackAddToCalendarQuestion(wantsToAddToCalendar);

				AppManager.UserManager.CurrentUserSettings.AddScheduledItemsToCalendar = wantsToAddToCalendar;
				AppManager.UserManager.CurrentUserSettings.HasAskedAboutCalendar = true;
				AppManager.UserManager.SaveUserSettings();
			}

			return AppManager.UserManager.CurrentUserSettings.AddScheduledItemsToCalendar;
		}

		private async Task<bool> AttemptEnableCalendarPermissions()
		{
			return false;
		}

		/// <summary>
		/// Checks the permission, shows the rationale alert when the platform says to, then
		/// requests it; the result is true only when the final status is Granted.
		/// </summary>
		private async Task<bool> AttemptEnableCalendarPermission<TPermission>() where TPermission : Permissions.BasePermission, new()
		{
			var status = await Permissions.CheckStatusAsync<TPermission>();

			//If the permission was not granted, but user has not said "Don't ask again", we show an rationale in an alert and ask for permission again
			if (status != PermissionStatus.Granted)
			{
				bool shouldShowRationale = Permissions.ShouldShowRationale<TPermission>();

				if (shouldShowRationale)
				{
					await Alert.ShowAsyncSafe(Lang.Calendar_reminders, Lang.Permission_required_alert_title, Lang.Alert_ok);
				}

				PermissionStatus requestResponse = await Permissions.RequestAsync<TPermission>();

				status = await Task.FromResult(requestResponse);
			}

			return status == PermissionStatus.Granted;
		}
	}
}
