/*
 * Sends app analytics events to Segment for the whole app through a single configured `Options`
 * object. The constructor decides once whether tracking is enabled, based on whether a write key
 * was supplied, and initializes the client only in that case. It then attaches one shared context,
 * an anonymous id and integration flags that every later call reuses. The public `Track…` methods
 * only build event names and property dictionaries and pass them to four private helpers. Those
 * helpers check the enabled flag and, for `Identify`, that a user id is set. `UserId` is shared
 * state: sign-up, login and most migration methods set it before tracking, and logout clears it
 * after its event.
 */
using System.Diagnostics;

using CommunityToolkit.Maui.Views;
using Flow.Maui.Headset;
using Flow.Maui.Localization;
using Flow.Maui.Utils;
using Flow.Maui.ViewModels;

using Microsoft.AppCenter.Crashes;

using Segment;
using Segment.Logger;
using Segment.Model;

namespace Flow.Maui.Managers;

public class SegmentManager
{
    private const string FACEBOOK_APP_EVENTS = "Facebook App Events";
    private const string ANONYMOUS_ID_KEY = "AnonymousId";

    /// <summary>
    /// One `Options` instance is passed to every client call, so its context, anonymous id and
    /// integration flags apply to all events, and later changes such as `EnableFacebookTracking`
    /// affect every event sent afterwards.
    /// </summary>
    private readonly Options options = new();

    /// <summary>
    /// Sent as the user id on every Track and Screen call. While it is null, `Identify` sends
    /// nothing, and events carry only the anonymous id from `options`.
    /// </summary>
    public string? UserId { get; set; }

    /// <summary>
    /// Fixed in the constructor. When false, every private helper returns without touching
    /// `Analytics.Client`, which is never initialized in that case.
    /// </summary>
    bool isEnabled = true;

    public SegmentManager(string segmentSourceWriteKey)
    {
        // An empty or missing write key turns the whole manager into a no-op instead of failing.
        isEnabled = segmentSourceWriteKey.HasValue();

        if (isEnabled)
        {
            Analytics.Initialize(segmentSourceWriteKey);
        }

        // We are setting this context only on device info that is not going to change during runtime.
        var deviceModel = DeviceInfo.Model;
        var deviceBrand = DeviceInfo.Manufacturer;
        var deviceManufacturer = DeviceInfo.Manufacturer;

        var osName = DeviceInfo.Platform.ToString();
        var osVersion = DeviceInfo.VersionString;

        var appVersion = VersionTracking.CurrentVersion;
        var locale = LangUtils.GetCurrentUiCulture().Name;

        // Built even when tracking is disabled; it is simply never sent in that case.
        var context = new Context
        {
            { "device", new Dict {
                { "model", deviceModel },
                { "brand", deviceBrand },
                { "manufacturer", deviceManufacturer }
            } },

            { "os", new Dict {
                { "name", osName },
                { "version", osVersion }
            } },

            { "app", new Dict {
                { "version", appVersion }
            } },

            { "locale", locale },
            { "direct", true }
        };

        options.SetContext(context);
        options.SetAnonymousId(GetAnonymousId());
        // Facebook App Events starts switched off for every event until
        // `EnableFacebookTracking(true)` is called.
        options.SetIntegration(FACEBOOK_APP_EVENTS, false);
    }

    /// <summary>
    /// Returns the anonymous id persisted in Preferences. On first run it creates a GUID and stores
    /// it, so the same id is reused after restarts.
    /// </summary>
    string GetAnonymousId()
    {
        var storedId = Preferences.Get(ANONYMOUS_ID_KEY, string.Empty);

        if (storedId.HasValue()) return storedId;

        storedId = Guid.NewGuid().ToString();
        Preferences.Set(ANONYMOUS_ID_KEY, storedId);

        return storedId;
    }

    public void EnableFacebookTracking(bool enableTracking)
    {
        // Clears the entry set in the constructor before writing the new flag, so only the latest
        // choice is kept.
        options.Integrations.Remove(FACEBOOK_APP_EVENTS);
        options.SetIntegration(FACEBOOK_APP_EVENTS, enableTracking);
    }

    public void TrackAppInstalled(string version, string humanReadableVersion)
    {
        Track("Application Installed", new Properties
        {
            { "version", humanReadableVersion },
            { "build", version }
        });
    }

    public void TrackAppUpdated(string previousVersion, string previousHumanReadableVersion, string currentVersion, string currentHumanReadableVersion)
    {
        Track("Application Updated", new Properties
        {
            { "previous_version", previousHumanReadableVersion },
            { "previous_build", previousVersion },

            { "version", currentHumanReadableVersion },
            { "build", currentVersion }
        });
    }

    /// <summary>
    /// Sends the open event first, then copies the platform and version details onto the user's
    /// traits. The traits part takes effect only if `UserId` is already set.
    /// </summary>
    public void TrackAppOpened(string platform, string appId, string version, string humanReadableVersion, bool fromBackground)
    {
        Track("Application Opened", new Properties
        {
            { "platform", platform },
            { "app-id", appId },
            { "version", humanReadableVersion },
            { "build", version },
            { "from_background", fromBackground }
        });

        Identify(new Traits
        {
            { "app-platform", platform },
            { "app-version", humanReadableVersion },
            { "app-build", version },
            { "appid", appId }
        });
    }

    public void TrackAppBackgrounded()
    {
        Track("Application Backgrounded");
    }

    /// <summary>
    /// Checks the enabled flag itself, unlike other public methods, because it calls
    /// `Analytics.Client.Flush` directly, and the client exists only when enabled.
    /// </summary>
    public void TrackAppCrashed(bool isTerminating, string? message = null, string? stackTrace = null)
    {
        if (isEnabled)
        {
            Track("Application Crashed", new Properties
            {
                { "isTerminating", isTerminating },
                { "message", message },
                { "stackTrace", stackTrace}
            });

            // Flushes queued events right away so the crash event is sent immediately rather than
            // waiting for the client's normal send cycle.
            Analytics.Client.Flush();
        }
    }

    /// <summary>
    /// `UserId` is assigned before tracking, so both the event and the `Identify` call are
    /// attributed to the new user. Both the name and email traits receive the email value.
    /// </summary>
    public void TrackUserSignup(string? userId, string? email)
    {
        UserId = userId;
        Track("user-signed-up", new Properties
        {
        });

        Identify(new Traits
        {
            { "name", email },
            { "email", email }
        });
    }

    /// <summary>
    /// Same order as sign-up. It also records which API base URL the user logged in against as a
    /// trait.
    /// </summary>
    public void TrackUserLogin(string? userId, string? email, string apiUrlBase)
    {
        UserId = userId;
        Track("user-login", new Properties
        {
        });

        Identify(new Traits
        {
            { "name", email },
            { "email", email },
            { "api-url-base", apiUrlBase }
        });
    }

    /// <summary>
    /// Tracks before clearing `UserId` so the logout event is still attributed to the user who is
    /// leaving.
    /// </summary>
    public void TrackUserLogout()
    {
        Track("user-logout", new Properties
        {
        });

        UserId = null;
    }

    /// <summary>
    /// The screen name is turned to kebab case, then `-ios` and then `-android` are passed to
    /// `RemoveFromEnd`. The result is sent with an empty property set.
    /// </summary>
    public void TrackScreenShown(string screenName)
    {
        var name = screenName.ToKebabCase().RemoveFromEnd("-ios").RemoveFromEnd("-android");
        Screen(name, new Properties());
    }

    public void TrackSessionStatusChanged(string sessionKey, string status, int? index)
    {
        Track("session-status-changed", new Properties
        {
            { "status", status },
            { "session", sessionKey },
            { "index", index }
        });
    }

    /// <summary>
    /// The App Center report is sent when `appCenter` is true, with no extra properties and no
    /// attachments, whether or not Segment tracking is enabled. The Segment event then carries the
    /// full exception text and the stack trace separately.
    /// </summary>
    public void TrackError(Exception ex, bool appCenter = true)
    {
        if (appCenter)
        {
            Crashes.TrackError(ex, null, Array.Empty<ErrorAttachmentLog>());
        }

        Track("error", new Properties {
          { "exception", ex.ToString() },
          { "stacktrace", ex.StackTrace },
        });
    }

    /// <summary>
    /// The name is prefixed so debug events are easy to tell apart, for example `sync` is sent as
    /// `DEBUG: sync`.
    /// </summary>
    public void TrackDebugEvent(string eventName, Properties data)
    {
        Track($"DEBUG: {eventName}", data);
    }

    /// <summary>
    /// Also stores the device and firmware on the user's traits, so the latest headset used is
    /// visible on the profile when `UserId` is set.
    /// </summary>
    public void TrackStimulation(string deviceId, string deviceFirmwareRevision, float duration, string mode)
    {
        Track("stimulation", new Properties
        {
            { "device", deviceId},
            { "device-firmware-revision", deviceFirmwareRevision },
            { "stimulation-duration", duration },
            { "mode", mode }
        });

        Identify(new Traits
        {
            { "device", deviceId},
            { "device-firmware-revision", deviceFirmwareRevision }
        });
    }

    /// <summary>
    /// Sends the same properties and traits as `TrackStimulation`, differing only in the event
    /// name.
    /// </summary>
    public void TrackStimulationInClinic(string deviceId, string deviceFirmwareRevision, float duration, string mode)
    {
        Track("stimulation-in-clinic", new Properties
        {
            { "device", deviceId},
            { "device-firmware-revision", deviceFirmwareRevision },
            { "stimulation-duration", duration },
            { "mode", mode }
        });

        Identify(new Traits
        {
            { "device", deviceId},
            { "device-firmware-revision", deviceFirmwareRevision }
        });
    }

    public void TrackTingle(string deviceId, string deviceFirmwareRevision, float duration)
    {
        Track("tingle", new Properties
        {
            { "device", deviceId},
            { "device-firmware-revision", deviceFirmwareRevision },
            { "stimulation-duration", duration }
        });

        // The `tingle-` prefixed trait keys keep these values from overwriting the `device` traits
        // written by the stimulation methods.
        Identify(new Traits
        {
            { "tingle-device", deviceId},
            { "tingle-device-firmware-revision", deviceFirmwareRevision }
        });
    }

    public void TrackNotificationsAllowed(bool allowed)
    {
        Track("notifications-allowed", new Properties
        {
            { "allowed", allowed }
        });
    }

    public void TrackVideoStart(string videoId)
    {
        Track("video-started", new Properties
        {
            { "video-id", videoId }
        });
    }

    public void TrackVideoEnd(string videoId)
    {
        Track("video-finished", new Properties
        {
            { "video-id", videoId }
        });
    }

    /// <summary>
    /// Sends the error code both as its integer value and as its enum name.
    /// </summary>
    public void TrackHeadsetError(string deviceId, HeadsetErrorCode errorCode, string message)
    {
        Track("headset-error", new Properties
        {
            { "device-id", deviceId },
            { "error-code", (int)errorCode },
            { "error-name", errorCode.ToString() },
            { "message", message }
        });
    }

    public void TrackHeadsetStatus(string deviceId, HeadsetStimulationStatus status)
    {
        Track("headset-status", new Properties
        {
            { "status", status.ToString() },
            { "device-id", deviceId },
        });
    }

    public void TrackHeadsetSeen(BasePeripheral device)
    {
        Track("headset-seen", new Properties
        {
            { "device-id", device.Id },
            { "rssi", device.Rssi }
        });
    }

    public void TrackHeadsetConnected(string deviceId, string deviceModel)
    {
        Track("headset-connected", new Properties
        {
            { "device-id", deviceId },
            { "device-model", deviceModel }
        });
    }

    /// <summary>
    /// A null reason is sent as an empty string rather than null.
    /// </summary>
    public void TrackHeadsetDisconnected(string deviceId, HeadsetDisconnectReason? reason)
    {
        Track("headset-disconnected", new Properties
        {
            { "device-id", deviceId },
            { "reason", reason?.ToString() ?? "" }
        });
    }

    /// <summary>
    /// `ToString()` with no format uses the current culture, so the text format depends on the
    /// device locale.
    /// </summary>
    public void TrackAskToRate(DateTimeOffset lastTimeAsked)
    {
        Track("ask-to-rate", new Properties
        {
            {"last-time-asked", lastTimeAsked.ToString()}
        });
    }

    public void TrackUpdatedDayInActivityChart(DateTime day)
    {
        Track("updated-day-in-activity-chart", new Properties()
        {
            {"entry-date-time", day.ToString(System.Globalization.CultureInfo.CurrentCulture)}
        });
    }

    /// <summary>
    /// The battery level is sent as text, not as a number; the stop variant below does the same.
    /// </summary>
    public void TrackStimulationStartBatteryLevel(string headsetDeviceSerialNumber, byte batteryLevel)
    {
        Track("stimulation-start-battery-level", new Properties()
        {
            {"device-id", headsetDeviceSerialNumber},
            {"battery-level", batteryLevel.ToString()}
        });
    }

    public void TrackStimulationStopBatteryLevel(string headsetDeviceSerialNumber, byte batteryLevel)
    {
        Track("stimulation-stop-battery-level", new Properties()
        {
            {"device-id", headsetDeviceSerialNumber},
            {"battery-level", batteryLevel.ToString()}
        });
    }

    public void TrackShareAppClicked()
    {
        Track("share-app-button-clicked");
    }

    public void TrackHeadsetInformationClicked()
    {
        Track("headset-information-button-clicked");
    }

    public void TrackBatteryLowInfoShown()
    {
        Track("battery-low-info-shown");
    }

    public void TrackStimulationNotAllowed(string reason, string headsetSerialNumber, string headsetFirmwareRevision)
    {
        Track("stimulation-not-allowed", new Properties()
        {
            {"reason", reason},
            {"headset-serial-number", headsetSerialNumber},
            {"headset-firmware-revision", headsetFirmwareRevision}
        });
    }

    public void TrackAddToCalendarQuestion(bool answer)
    {
        Track("add-to-calendar-question", new Properties()
        {
            { "answer", answer}
        });
    }

    public void TrackEnterPictureInPicture()
    {
        Track("enter-picture-in-picture");
    }

    public void TrackExitPictureInPicture()
    {
        Track("exit-picture-in-picture");
    }

    /// <summary>
    /// Sets `UserId` before tracking so the migration event is attributed to that user. The
    /// settings and auth-token variants do the same. The activity-chart variant takes no user id
    /// and uses whatever `UserId` is currently set.
    /// </summary>
    public void TrackMigratingCurrentUserToV2(string userId)
    {
        UserId = userId;
        Track("migrating-data", new Properties()
        {
            { "data", "current-user" },
            { "to-version", "v2" },
        });
    }

    public void TrackMigratingUserSettingsToV2(string userId)
    {
        UserId = userId;
        Track("migrating-data", new Properties()
        {
            { "data", "user-settings" },
            { "to-version", "v2" }
        });
    }

    /// <summary>
    /// All four migration methods share the event name `migrating-data` and differ only in the
    /// `data` property.
    /// </summary>
    public void TrackMigratingActivityChartToV2()
    {
        Track("migrating-data", new Properties()
        {
            { "data", "activity-chart" },
            { "to-version", "v2" }
        });
    }

    public void TrackMigratingAuthTokenToV2(string userId)
    {
        UserId = userId;
        Track("migrating-data", new Properties()
        {
            { "data", "auth-token" },
            { "to-version", "v2" }
        });
    }

    public void TrackHeadsetFirmwareUpdateStarted(string serialNumber, string fromRevision, string toRevision)
    {
        Track("headset-firmware-update-started",
            new Properties()
            {
                {"device-id", serialNumber},
                {"from-revision", fromRevision},
                {"to-revision", toRevision}
            });
    }

    public void TrackHeadsetFirmwareUpdated(string serialNumber, string fromRevision, string toRevision)
    {
        Track("headset-firmware-updated",
            new Properties()
            {
                {"device-id", serialNumber},
                {"from-revision", fromRevision},
                {"to-revision", toRevision}
            });
    }

    public void TrackHeadsetFirmwareUpdateFailed(string serialNumber, string fromRevision, string toRevision, string error)
    {
        Track("headset-firmware-update-failed", new Properties()
        {
            {"device-id", serialNumber},
            {"from-revision", fromRevision},
            {"to-revision", toRevision},
            {"error", error}
        });
    }

    public void TrackHeadsetFirmwareRecoveryStarted(string toRevision)
    {
        Track("headset-firmware-recovery-started", new Properties()
        {
            {"to-revision", toRevision},
        });
    }

    public void TrackClinicInvitationResponse(string clinicName, bool accepted)
    {
        Track("clinic-invitation-response", new Properties
        {
            { "clinic-name", clinicName },
            { "accepted", accepted }
        });
    }

    public void TrackShareClinicClicked()
    {
        Track("share-clinic-button-clicked");
    }

    public void TrackPushNotificationOpened(string type)
    {
        Track("push-notification-opened", new Properties()
        {
            { "notification-type", type}
        });
    }

    public void TrackNornezaInvitationResponse(bool accepted)
    {
        Track("norneza-invitation-response", new Properties()
        {
            {"accepted", accepted}
        });
    }

    public void TrackUpNextCardRemoved(string cardType)
    {
        Track("up-next-card-removed", new Properties()
        {
            {"card-type", cardType}
        });
    }

    public void TrackScreenResolution(int pixelWidth, int pixelHeight, int logicalWidth, int logicalHeight)
    {
        Track("screen-resolution", new Properties()
        {
            {"pixel-width", pixelWidth},
            {"pixel-height", pixelHeight},
            {"logical-width", logicalWidth},
            {"logical-height", logicalHeight}
        });
    }

    /// <summary>
    /// `secondsLeft` is sent under the key `session-time-left`.
    /// </summary>
    public void TrackStimulationTimeSafeguardActivated(double secondsLeft, double eventDuration)
    {
        Track("stimulation-time-safeguard-activated", new Properties()
        {
            { "session-time-left", secondsLeft },
            { "current-event-duration", eventDuration }
        }); 
    }

    /// <summary>
    /// The argument is sent under the key `page-type`.
    /// </summary>
    public void TrackFindAClinicianButtonClick(string overviewItemType)
    {
        Track("find-a-clinician-button-click", new Properties
        {
            { "page-type", overviewItemType}
        });
    }

    public void TrackStimulationPausedAppBackgrounded(double? secondsLeft)
    {
        Track("stimulation-paused-app-backgrounded", new Properties()
        {
            { "session-time-left", secondsLeft }
        });
    }

    /// <summary>
    /// Joins each filter's `ToString` into one bracketed string. For example, filters A and B
    /// become `[A, B]`, and an empty list becomes `[]`.
    /// </summary>
    public void TrackMadrsFiltersChanged(List<MadrsFiltersViewModel.Filter> madrsFilters)
    {
        var madrsFiltersCombination = $"[{string.Join(", ", madrsFilters.Select(filter => filter.ToString()))}]";
        Track("madrs-filters-changed", new Properties()
        {
            { "filters_combination", madrsFiltersCombination }
        });
    }

    public void TrackPausedStimulationSource(StimulationSessionPausedSource stimulationPausedSource)
    {
        Track("stimulation-paused-from", new Properties()
        {
            { "source", stimulationPausedSource.ToString() }
        });
    }

    /// <summary>
    /// Overload for events without properties. Like every helper, it passes the shared `options`
    /// and the current `UserId`, which may be null.
    /// </summary>
    void Track(string eventName)
    {
        if (isEnabled)
        {
            Analytics.Client.Track(UserId, eventName, options);
        }
    }

    void Track(string eventName, IDictionary<string, object> properties)
    {
        if (isEnabled)
        {
            Analytics.Client.Track(UserId, eventName, properties, options);
        }
    }

    /// <summary>
    /// Skipped while `UserId` is null, so traits collected before login or after logout are not
    /// sent.
    /// </summary>
    void Identify(IDictionary<string, object> traits)
    {
        if (isEnabled && UserId != null)
        {
            Analytics.Client.Identify(UserId, traits, options);
        }
    }

    /// <summary>
    /// Screens go through the client's Screen call rather than Track, with the same user id and
    /// options as events.
    /// </summary>
    void Screen(string name, IDictionary<string, object> properties)
    {
        if (isEnabled)
        {
            Analytics.Client.Screen(UserId, name, properties, options);
        }
    }

    void Logging_Handler(Level level, string message, IDictionary<string, object>? dictionary)
    {
        if (dictionary != null)
        {
            message = dictionary.Keys.Aggregate(message, (current, key) => $"{current} {key ?? ""}: {dictionary[key]?.ToString() ?? ""},");
        }
    }
}
