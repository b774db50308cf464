using Akavache;
using Flow.Maui.Api;
using Flow.Maui.Api.V2;
using Flow.Maui.Headset;
using Flow.Maui.Models;
using Flow.Maui.Pages;
using Flow.Maui.SessionControllers;
using Flow.Maui.Utils;
using Microsoft.AppCenter;
using Microsoft.Maui.Storage;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Flow.Maui.Managers
{
    public class AppManager
    {
        public delegate void NewVersionAvailableEventHandler(string updateLink, bool forceUpdate);
        public event NewVersionAvailableEventHandler? NewVersionAvailable;

        public delegate void AppUpdatedEventHandler(string newVersion, string newHumanReadableVersion);
        public event AppUpdatedEventHandler? AppUpdated;
        public event EventHandler? StimulationButtonClicked;
        public event EventHandler? InClinicStimulationButtonClicked;

        private const string FcmTokenStorageKey = "FcmToken";


        public AppInstanceModel? AppInstance { get; private set; } = null;
        public string Language { get; private set; }
        public string ApiUrlBase { get; private set; }
        public string TicketApiUrlBase { get; private set; }
        public bool RunningInSimulator => DeviceInfo.DeviceType == DeviceType.Virtual;

        public bool AllowScreenRotationiOS { get; set; }

        public BaseHeadset Headset { get; private set; }
        public MainApiClient MainApiClient { get; private set; }
        public UserManager UserManager { get; private set; }
        public ChatSessionManager ChatSessionManager { get; private set; }
        public ScheduleManager ScheduleManager { get; private set; }
        public StimulationEventsManager StimulationEventsManager { get; private set; }
        public SegmentManager TrackingManager { get; private set; }
        public AppRatingManager AppRatingManager { get; private set; }
        public StimulationSessionController? CurrentStimulationSession { get; private set; }

        public bool RunningInBackground { get; private set; } = false;

        private const string LAST_STARTED_VERSION = "AppManager_LastStartedVersion";
        private LifecycleTrackingManager LifecycleTrackingManager { get; set; }
        public NotificationManager NotificationManager { get; private set; }
        public PopupsManager PopupsManager { get; private set; }
        public StimulationTimeSafeguard StimulationTimeSafeguard { get; private set; }


        public AppManager(string apiBaseUrl, string ticketApiUrlBase, string segmentToken, string language)
        {
            Headset = RunningInSimulator ? new MockHeadset() : new CrossHeadset();
            Language = language;
            ApiUrlBase = apiBaseUrl;
            TicketApiUrlBase = ticketApiUrlBase;
            MainApiClient = new MainApiClient(ApiUrlBase + "api/");

            CacheManager.InitCache();

            TrackingManager = new SegmentManager(segmentToken);
            UserManager = new UserManager(this, MainApiClient, Headset, TrackingManager, language);
            ScheduleManager = new ScheduleManager(this, MainApiClient, UserManager, language);
            ChatSessionManager = new ChatSessionManager(MainApiClient, ScheduleManager, TrackingManager, language);
            StimulationEventsManager = new StimulationEventsManager(MainApiClient, UserManager, TrackingManager, Headset);
            AppRatingManager = new AppRatingManager(UserManager, TrackingManager);
            LifecycleTrackingManager = new LifecycleTrackingManager(TrackingManager);
            NotificationManager = new NotificationManager();
            PopupsManager = new PopupsManager(this, UserManager);
            StimulationTimeSafeguard = new StimulationTimeSafeguard(Headset, TrackingManager);

            if ( this.IsAppUpdated(AppInfo.BuildString) ) {
                AppUpdated?.Invoke(AppInfo.BuildString, VersionTracking.CurrentVersion);
            }

            var isLoggedIn = Task
                .Run(async () => await UserManager.Init())
                .Result;

            if ( UserManager.IsLoggedIn ) {
                MainApiClient.AuthToken = UserManager.AuthToken;
                TrackingManager.UserId = UserManager.CurrentUser?.Id ?? "";

                AppCenter.SetUserId(UserManager.CurrentUser?.Email);
            }

            UserManager.UserLogin += UserManager_UserLogin;
            UserManager.UserLogOut += UserManager_UserLogOut;
            MainApiClient.ApiRequestError += MainApiClient_ApiRequestError;
            MainApiClient.UnauthorizedError += MainApiClient_UnauthorizedError;

            Headset.OnError += Headset_OnError;
            Headset.DeviceDiscovered += Headset_DeviceDiscovered;
            Headset.StimulationStatusChanged += Headset_StimulationStatusChanged;

            Headset.StimulationStarted += () => TrackingManager.TrackStimulationStartBatteryLevel(Headset.DeviceSerialNumber, Headset.BatteryLevel);
            Headset.StimulationStopped += () => TrackingManager.TrackStimulationStopBatteryLevel(Headset.DeviceSerialNumber, Headset.BatteryLevel);
        }

        public async void OnAppStarted(string platform, string appId, string version, string humanReadableVersion)
        {
            LifecycleTrackingManager.OnApplicationOpened(platform, appId, version, humanReadableVersion, false);

            AppInstance = new AppInstanceModel {
                Platform = platform,
                AppId = appId,
                AppVersion = version
            };

            await StimulationEventsManager.HandleUnsavedStimulation();
            StimulationEventsManager.SyncEvents();

            await this.RegisterAppInstance();

            if ( IsNewInstall() ) {
                this.TrackScreenResolution();
            }

            this.StoreCurrentAppVersion(version);

            NotificationManager.RegisterNotificationActions();
        }


        public async Task OnAppClosed()
        {
            LifecycleTrackingManager.OnApplicationBackgrounded();

            await this.HandleHeadsetOnAppClosed();

            UserManager.SaveUserSettings();
            this.RunningInBackground = true;
        }

        private async Task HandleHeadsetOnAppClosed()
        {
            if ( !this.Headset.IsConnected ) {
                return;
            }

            if ( this.Headset.IsStimulating ) {
                if ( PlatformUtils.AllowStimulationInBackground() ) {
                    if ( PlatformUtils.ShallUseBackgroundStimulationNotifications() ) {
                        NotificationManager.ShowBackgroundStimulationNotification();
                    }
                }
                else if ( !this.Headset.IsRampingDown ) {
                    TrackingManager.TrackStimulationPausedAppBackgrounded(CurrentStimulationSession?.SecondsLeft);
                    await this.Headset.RampDown();
                }
            }
            else if ( (this.CurrentStimulationSession == null || !this.CurrentStimulationSession.IsRunning) ) {
                await this.Headset.Disconnect();
            }
        }

        public async Task OnAppResumed(string platform, string appId, string version, string humanReadableVersion)
        {
            this.RunningInBackground = false;
            LifecycleTrackingManager.OnApplicationOpened(platform, appId, version, humanReadableVersion, true);

            if ( this.Headset != null && this.Headset.IsConnected ) {
                await this.Headset.ReadStimulationStatus();
            }
            NotificationManager.CancelBackgroundStimulationNotification();

            MainPage.Instance?.OnAppResumed();
        }

        #region User Events
        private async void UserManager_UserLogin(UserModel userModel)
        {
            Console.WriteLine("User logged in " + userModel.Email);

            TrackingManager.TrackUserLogin(userModel.Id, userModel.Email, ApiUrlBase);

            AppCenter.SetUserId(userModel.Email);

            await RegisterAppInstance();
        }

        private void UserManager_UserLogOut(UserModel userModel)
        {
            TrackingManager.TrackUserLogout();
        }
        #endregion

        #region API Events
        private void MainApiClient_ApiRequestError(RequestException ex)
        {   
            TrackingManager.TrackError(ex, true);
        }

        private void MainApiClient_UnauthorizedError(UnauthorizedException exception)
        {
            TrackingManager.TrackError(exception, true);
        }
        #endregion

        public async void SetFcmToken(string fcmToken)
        {
            if ( !string.IsNullOrEmpty(fcmToken) && this.AppInstance != null ) {
			    var storedToken = await GetStoredFcmToken();

				if (!fcmToken.Equals(storedToken)) {
                    this.AppInstance.FcmToken = fcmToken;
                    await BlobCache.Secure.InsertObject(FcmTokenStorageKey, fcmToken);
				    await this.RegisterAppInstance();
                }
            }
        }

        private async Task<string?> GetStoredFcmToken() {
            try {
                return await BlobCache.Secure.GetObject<string>(FcmTokenStorageKey);
            }
            catch (KeyNotFoundException) {
                return null;
            }
        }

        private bool IsAppUpdated(string currentVersion)
        {
            var lastStartedVersionStr = Preferences.Get(LAST_STARTED_VERSION, "0");
            int lastStartedVersion = Int32.Parse(lastStartedVersionStr);
            int current = Int32.Parse(currentVersion);

            return lastStartedVersion > 0 && current > lastStartedVersion;
        }

        private bool IsNewInstall()
        {
            return !Preferences.ContainsKey(LAST_STARTED_VERSION);
        }
        
        private void TrackScreenResolution()
        {
            double width = DeviceDisplay.MainDisplayInfo.Width;
            double height = DeviceDisplay.MainDisplayInfo.Height;
            double widthDips = width / DeviceDisplay.MainDisplayInfo.Density;
            double heighthDips = height / DeviceDisplay.MainDisplayInfo.Density;

            TrackingManager.TrackScreenResolution((int)width, (int)height, (int)widthDips, (int)heighthDips);
        }
        
        private void StoreCurrentAppVersion(string appVersion)
        {
            Preferences.Set(LAST_STARTED_VERSION, appVersion);
        }

        public async Task<AppVersionCheckResponseModel?> RegisterAppInstance()
        {
			if (string.IsNullOrWhiteSpace(this.AppInstance?.FcmToken)) {
				var storedToken = await GetStoredFcmToken();
				if (this.AppInstance != null) {
					this.AppInstance.FcmToken = storedToken;
				}
			}

			if ( this.UserManager.IsLoggedIn && !string.IsNullOrWhiteSpace(this.AppInstance?.FcmToken) ) {
                try {
                    var response = await MainApiClient.RegisterAppInstance(this.AppInstance);

                    if ( response.NewVersionAvailable ) {
                        NewVersionAvailable?.Invoke(response.UpdateLink, response.ForceUpdate);
                    }

                    return response;
                }
                catch ( ApiClientException ) {
                }
            }

            return null;
        }

        #region Headset Events
        private void Headset_StimulationStatusChanged(HeadsetStimulationStatus status)
        {
            TrackingManager.TrackHeadsetStatus(Headset.DeviceSerialNumber, status);
        }

        private void Headset_OnError(HeadsetErrorCode error, string message)
        {
            TrackingManager.TrackHeadsetError(Headset.DeviceSerialNumber, error, message);
        }

        private void Headset_DeviceDiscovered(BasePeripheral peripheral)
        {
            TrackingManager.TrackHeadsetSeen(peripheral);
        }
        #endregion

        public void InitNewStimulationSession()
        {   
            if ( this.CurrentStimulationSession != null ) {
                if ( this.CurrentStimulationSession.IsRunning ) {
                    this.CurrentStimulationSession.Abort();
                }

                this.CurrentStimulationSession.Dispose();
            }

            this.CurrentStimulationSession = new StimulationSessionController(Headset, NotificationManager, UserManager, StimulationEventsManager, TrackingManager);
        }

        public void NotifyStimulationButtonClicked()
        {
            StimulationButtonClicked?.Invoke(this, EventArgs.Empty);
        }

        public void NotifyInClinicStimulationButtonClicked()
        {
            InClinicStimulationButtonClicked?.Invoke(this, EventArgs.Empty);
        }

        public bool CanSeeHeadsetInfo()
        {
#if ANDROID || IOS
            return Config.ShowShop 
                && !Headset.IsStimulating
                && !UserManager.CurrentUserSettings.HasHeadset;
#else
                return false;
#endif
        }

        public bool HasApprovedTermsOfUse()
        {
            return UserManager.HasApprovedAgreement(AgreementType.TermsOfUse);
        }
    }
}
