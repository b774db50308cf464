/*
 * Turns headset stimulation and tingle sessions and firmware updates into event records, keeps
 * them in a locally cached list of unsynced events under a single key, and pushes the current
 * user's events to the API. Headset callbacks drive the flow. A session start clears the
 * per-session resistance and current samples and starts a sync. While stimulating, changes in
 * resistance and current are sampled into those lists. A ramp-down or a stop then stores one event
 * and syncs again. Every read-modify-write of the cached list outside the initial read in
 * SyncEvents holds cacheLock, and isSyncing lets only one background sync run at a time.
 */
using Akavache;
using Flow.Maui.Api;
using Flow.Maui.Api.V2;
using Flow.Maui.Headset;
using Flow.Maui.Models;
using Flow.Maui.Utils;
using Segment.Model;
using System.Reactive.Linq;

namespace Flow.Maui.Managers
{
    public class StimulationEventsManager
    {
        // Cache keys
        private const string EVENT_LOG_CACHE_UNSYNCED_KEY = "event-log-unsynced";

        // Dependencies
        private readonly MainApiClient mainApiClient;
        private readonly Akavache.IBlobCache cache;
        private readonly UserManager userManager;
        private readonly SegmentManager trackingManager;
        private readonly BaseHeadset headset;

        // Events
        bool hasStoredStimulationEvent;
        /// <summary>
        /// Set on the caller's thread in SyncEvents and cleared at the end of its background task,
        /// so calls made while a push is in flight return without doing anything.
        /// </summary>
        bool isSyncing = false;
        /// <summary>
        /// Serialises the read, append or filter, and write of the cached event list, so two
        /// writers cannot overwrite each other's additions.
        /// </summary>
        private readonly SemaphoreSlim cacheLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Resistance and current samples for the current session, embedded in the stimulation
        /// event's data and replaced with new lists at each start and after each store.
        /// </summary>
        List<int> resistances = new List<int>();
        List<short> currents = new List<short>();

        public StimulationEventsManager(MainApiClient mainApiClient, UserManager userManager, SegmentManager trackingManager, BaseHeadset headset)
        {
            // All event-log reads and writes go through this persistent local Akavache cache, so
            // unsynced events survive an app restart.
            cache = Akavache.BlobCache.LocalMachine;

            // Dependencies
            this.mainApiClient = mainApiClient;
            this.userManager = userManager;
            this.trackingManager = trackingManager;
            this.headset = headset;

            // Subscribe to user manangement events
            userManager.UserLogin += UserManager_UserLogIn;
            userManager.UserLogOut += UserManager_UserLogOut;

            headset.ResistanceChanged += Headset_ResistanceChanged;
            headset.CurrentChanged += Headset_CurrentChanged;
            
            // Subscribe to headset events.
            headset.StimulationRampDown += Headset_StimulationRampDown;
            headset.StimulationStarted += Headset_StimulationStarted;
            headset.StimulationStopped += Headset_StimulationStopped;
        }

        // Handling events from UserManager
        void UserManager_UserLogIn(UserModel userModel)
        {
            SyncEvents();
        }

        void UserManager_UserLogOut(UserModel userModel)
        {
            SyncEvents();
        }

        /// <summary>
        /// Samples roughly every 10 seconds of elapsed stimulation or tingle time. The Nth sample
        /// is taken once the duration exceeds 5 + N*10 seconds: the first after 5 s, the second
        /// after 15 s, the third after 25 s. No sample is taken when not stimulating or while
        /// ramping down.
        /// </summary>
        void Headset_ResistanceChanged(int resistance)
        {
            if (!this.headset.IsStimulating || this.headset.IsRampingDown) return;

            float currentDuration = this.headset.IsTingling ? this.headset.GetTingleDuration() : this.headset.GetStimulationDuration();
            var expectedDuration = 5 + (this.resistances.Count * 10);
            if (currentDuration > expectedDuration)
            {
                this.resistances.Add(resistance);
            }
        }

        /// <summary>
        /// Uses the same 5 + N*10 second schedule as Headset_ResistanceChanged, but keeps
        /// actualCurrent and ignores reportedCurrent.
        /// </summary>
        void Headset_CurrentChanged(short reportedCurrent, short actualCurrent)
        {
            if (!this.headset.IsStimulating || this.headset.IsRampingDown) return;

            float currentDuration = this.headset.IsTingling ? this.headset.GetTingleDuration() : this.headset.GetStimulationDuration();
            var expectedDuration = 5 + (this.currents.Count * 10);
            if (currentDuration > expectedDuration)
            {
                this.currents.Add(actualCurrent);
            }
        }
        string GetEventLogCacheKey()
        {
            return EVENT_LOG_CACHE_UNSYNCED_KEY;
        }

        /// <summary>
        /// Either ramp-down or stop can finish a session. The shared flag lets whichever fires
        /// first store the event, and the other returns early. Nothing is stored when no user is
        /// logged in.
        /// </summary>
        async void Headset_StimulationRampDown()
        {
            if (!userManager.IsLoggedIn) return;

            if (hasStoredStimulationEvent) return;
            hasStoredStimulationEvent = true;

            float duration = headset.IsTingling ? headset.GetTingleDuration() : headset.GetStimulationDuration();
            TrackStimulationStopped(duration);
            await StoreStimulationEvent(duration);
        }

        void Headset_StimulationStarted()
        {
            // Sync runs before the flag and sample lists are reset, so events from earlier
            // sessions are pushed when a new one begins.
            SyncEvents();
            hasStoredStimulationEvent = false;
            resistances = new List<int>();
            currents = new List<short>();
        }

        async void Headset_StimulationStopped()
        {
            if (!userManager.IsLoggedIn) return;

            if (hasStoredStimulationEvent) return;
            hasStoredStimulationEvent = true;

            float duration = headset.IsTingling ? headset.GetTingleDuration() : headset.GetStimulationDuration();
            TrackStimulationStopped(duration);
            await StoreStimulationEvent(duration);
        }

        void TrackStimulationStopped(float duration)
        {
            // A zero or negative duration is still tracked and stored, but it is first reported as
            // a debug event.
            if (duration <= 0)
            {
                trackingManager.TrackDebugEvent("stimulation-stopwatch-not-started", new Properties
                {
                    { "StimulationOrTingle", headset.IsTingling ? "Tingle" : "Stimulation" },
                });
            }

            // Tingle wins over clinic. A tingle is tracked as a tingle even inside a clinic
            // session, matching GetStimulationEventType.
            if (headset.IsTingling)
            {
                trackingManager.TrackTingle(headset.DeviceSerialNumber, headset.DeviceFirmwareRevision, duration);
            }
            else if (App.AppManager.CurrentStimulationSession?.IsInClinicSession ?? false)
            {
                trackingManager.TrackStimulationInClinic(headset.DeviceSerialNumber, headset.DeviceFirmwareRevision, duration, headset.StimulationModeString);
            }
            else
            {
                trackingManager.TrackStimulation(headset.DeviceSerialNumber, headset.DeviceFirmwareRevision, duration, headset.StimulationModeString);
                trackingManager.TrackDebugEvent("legacy-stimulation-timer", new Properties
                {
                    { "LegacySecondsLeft", App.AppManager.CurrentStimulationSession?.LegacySecondsLeft },
                    { "SecondsLeft", App.AppManager.CurrentStimulationSession?.SecondsLeft },
                });
            }
        }
        /// <summary>
        /// Appends under the lock, then clears the settings backup and saves it. Once the event is
        /// in the cache, the backup is no longer needed for HandleUnsavedStimulation to recover it.
        /// </summary>
        async Task StoreStimulationEvent(float duration)
        {
            await cacheLock.WaitAsync();
            try
            {
                // 1. get events from log
                var eventLogCacheKey = GetEventLogCacheKey();
                var existingEvents = await GetUnsyncedEvents();

                // 2. transform session into Dto
                var eventModel = CreateStimulationEvent(duration);

                // 3. append to log
                existingEvents.Add(eventModel);

                // 4. store
                await cache.InsertObject(eventLogCacheKey, existingEvents);
            }
            finally
            {
                cacheLock.Release();
            }

            // 5. clear backup of last stimulation session, since it's now been stored
            userManager.CurrentUserSettings.CurrentStimulationEventBackup = null;
            userManager.SaveUserSettings();

            // 6. sync-events
            SyncEvents();

            // Reset resistances and currents
            resistances = new List<int>();
            currents = new List<short>();
        }

        /// <summary>
        /// The data object holds references to the current sample lists. StoreStimulationEvent
        /// later assigns new lists instead of clearing these ones, so a stored event's samples are
        /// left unchanged.
        /// </summary>
        public EventModel CreateStimulationEvent(float duration)
        {
            return new EventModel
            {
                event_id = Guid.NewGuid().ToString(),
                device = headset.DeviceSerialNumber,
                value = duration,
                type = GetStimulationEventType(), 
                user = userManager.CurrentUser?.Id,
                date_logged = DateTime.UtcNow.ToIsoDateTimeString(),
                data = new { headset.StimulationModeString, headset.DeviceFirmwareRevision, resistances, currents }
            };
        }

        /// <summary>
        /// Example: not tingling in a clinic session gives "stimulation-in-clinic". With no current
        /// session the null check yields false, giving "stimulation".
        /// </summary>
        private string GetStimulationEventType()
        {
            if (headset.IsTingling)
                return "tingle";

            var isInClinicSession = App.AppManager.CurrentStimulationSession?.IsInClinicSession ?? false;
            return isInClinicSession ? "stimulation-in-clinic" : "stimulation";
        }

        /// <summary>
        /// Uses the same locked append as stimulation events but does not touch the settings
        /// backup. The event has no value field set.
        /// </summary>
        public async Task StoreFirmwareUpdatedEvent(string fromRevision, string toRevision)
        {
            await cacheLock.WaitAsync();
            try
            {
                // 1. get events from log
                var eventLogCacheKey = GetEventLogCacheKey();
                var existingEvents = await GetUnsyncedEvents();

                // 2. transform session into Dto
                var eventModel = CreateFirmwareUpdateEvent(fromRevision, toRevision);

                // 3. append to log
                existingEvents?.Add(eventModel);

                // 4. store
                await cache.InsertObject(eventLogCacheKey, existingEvents);
            }
            finally
            {
                cacheLock.Release();
            }

            // 5. sync-events
            SyncEvents();
        }

        private EventModel CreateFirmwareUpdateEvent(string fromRevision, string toRevision)
        {
            return new EventModel
            {
                event_id = Guid.NewGuid().ToString(),
                device = headset.DeviceSerialNumber,
                type = "device-firmware-updated",
                user = userManager.CurrentUser?.Id,
                date_logged = DateTime.UtcNow.ToIsoDateTimeString(),
                data = new { fromRevision, toRevision }
            };
        }

        /// <summary>
        /// Fire-and-forget. The push runs on a background task, and callers cannot await it or see
        /// its outcome.
        /// </summary>
        public void SyncEvents()
        {
            if (isSyncing)
                return;
            isSyncing = true;

            Task.Run(async () =>
            {
                var eventLogCacheKey = GetEventLogCacheKey();
                var events = await GetUnsyncedEvents();

                // Only the logged-in user's events are sent. Events logged by other users stay in
                // the cache until that user is current.
                var currentUserEvents = GetCurrentUserEvents(events);

                if (currentUserEvents.Any())
                {
                    try
                    {
                        // 1. push events

                        await mainApiClient.PutEvents(currentUserEvents);

                        // 2. if success, remove events from log cache
                        await cacheLock.WaitAsync();
                        try
                        {
                            // The cache is re-read under the lock and filtered by event_id, not
                            // overwritten with an empty list, so events appended while PutEvents
                            // was running are kept for the next sync.
                            var pushedIds = currentUserEvents.Select(e => e.event_id).ToHashSet();
                            var remainingEvents = (await GetUnsyncedEvents()).Where(e => !pushedIds.Contains(e.event_id)).ToList();
                            await cache.InsertObject(eventLogCacheKey, remainingEvents);
                        }
                        finally
                        {
                            cacheLock.Release();
                        }
                    }
                    catch (ApiClientException)
                    {
                        // Nothing to do here
                    }
                }
                // Cleared on every path that completes, including when there is nothing to push.
                isSyncing = false;
            });
        }

        /// <summary>
        /// Reads the user from App.AppManager, not the injected userManager. With no current user
        /// it returns an empty list, so nothing is synced.
        /// </summary>
        List<EventModel> GetCurrentUserEvents(List<EventModel> eventModels)
        {
            if (App.AppManager.UserManager.CurrentUser == null)
                return new List<EventModel>();

            var currentUserId = App.AppManager.UserManager.CurrentUser?.Id;
            var currentUserEvents = eventModels.Where(eventModel => eventModel.user == currentUserId).ToList();
            return currentUserEvents;
        }

        /// <summary>
        /// Moves a stimulation event held in user settings into the cached log and then clears it
        /// from settings. It does not start a sync, so the event waits for the next SyncEvents
        /// call.
        /// </summary>
        public async Task HandleUnsavedStimulation()
        {
            if (userManager.CurrentUserSettings.CurrentStimulationEventBackup != null)
            {
                await cacheLock.WaitAsync();
                try
                {
                    // 1. get events from log
                    var eventLogCacheKey = GetEventLogCacheKey();
                    var existingEvents = await GetUnsyncedEvents();

                    // 2. append the current stimulation event
                    existingEvents.Add(userManager.CurrentUserSettings.CurrentStimulationEventBackup);

                    // 3. store
                    await cache.InsertObject(eventLogCacheKey, existingEvents);
                }
                finally
                {
                    cacheLock.Release();
                }

                // 4. clear the stored event
                userManager.CurrentUserSettings.CurrentStimulationEventBackup = null;
                userManager.SaveUserSettings();
            }
        }

        /// <summary>
        /// A missing key or a null stored value both yield a new empty list, so callers can append
        /// without a null check. This method does not take cacheLock itself.
        /// </summary>
        async Task<List<EventModel>> GetUnsyncedEvents()
        {
            var eventLogCacheKey = GetEventLogCacheKey();
            List<EventModel>? events = null;
            try
            {
                events = await cache.GetObject<List<EventModel>>(eventLogCacheKey);
            }
            catch (KeyNotFoundException)
            {
            }
            return events ?? new List<EventModel>();
        }
    }
}
