/*
 * Creates or resumes treatment chat sessions through the API client and wraps each server response
 * in a ChatSessionController. CreateSession and ResumeSession both pass their response to
 * InitCurrentSession. That method rejects responses that lack the user session or the messages,
 * seeds the controller with the messages and subscribes to its state changes. Every state change
 * is reported to the SegmentManager, and a Finished state first reloads the schedule through
 * ScheduleManager's cacher. Completion is announced separately, when callers invoke
 * NotifyChatSessionCompleted.
 */
using Flow.Maui.Api;
using Flow.Maui.Api.V2;
using Flow.Maui.SessionControllers;
using System;
using System.Threading.Tasks;

namespace Flow.Maui.Managers
{
    public class ChatSessionManager
    {
        public delegate void ChatSessionCompletedHandler(string sessionId);
        public event ChatSessionCompletedHandler? ChatSessionCompleted;

        public SegmentManager SegmentManager { get; private set; }
        public ScheduleManager ScheduleManager { get; private set; }

        private readonly MainApiClient mainApiClient;
        private readonly string language;

        public ChatSessionManager(MainApiClient apiClient, ScheduleManager scheduleManager, SegmentManager segmentManager, string language)
        {   
            this.mainApiClient = apiClient;   
            this.language = language;
            this.SegmentManager = segmentManager;
            this.ScheduleManager = scheduleManager;
        }

        /// <summary>
        /// Throws instead of building a half-filled controller; because callers are async, the
        /// exception surfaces as a faulted task from CreateSession or ResumeSession.
        /// </summary>
        private ChatSessionController InitCurrentSession(TreatmentSessionResponseModel sessionResponse)
        {
            if ( sessionResponse.UserSession == null || sessionResponse.Messages == null ) {
                throw new ArgumentException("Invalid parameter sessionResponse in ChatSessionManager.InitCurrentSession()");
            }

            var sessionController = new ChatSessionController(sessionResponse.UserSession, mainApiClient);
            sessionController.AddMessages(sessionResponse.Messages, true);

            // Runs on each state change. The schedule reload happens only for Finished, while
            // tracking runs for every state, after any reload has been awaited.
            sessionController.StateChanged += async (state) => {
                if(state == ChatSessionControllerState.Finished) {
                    // Both callbacks ignore their arguments, so nothing here uses the loaded
                    // schedule.
                    await ScheduleManager.Cacher.LoadResponse((cachedSchedule) => {}, (loadedSchedule, isUpdated) => {});
                }

                // Key and Index are sent as null when the UserSession has no Session.
                this.SegmentManager.TrackSessionStatusChanged(sessionController.UserSession.Session?.Key, state.ToString(), sessionController.UserSession.Session?.Index);
            };

            return sessionController;
        }

        /// <summary>
        /// Passes the API result through unchanged; a non-null id is what ResumeSession expects as
        /// userSessionId.
        /// </summary>
        public async Task<string?> GetResumableSession(string sessionId)
        {
            var userSessionId = await mainApiClient.GetResumableChatSession(sessionId);

            return userSessionId;
        }

        public async Task<ChatSessionController> ResumeSession(string userSessionId, string timezoneName)
        {
            var resumeSessionResponse = await mainApiClient.GetChatSession(userSessionId, timezoneName);
            return InitCurrentSession(resumeSessionResponse);
        }

        /// <summary>
        /// Takes timezone before sessionId, while the API call takes timezone, language and
        /// sessionId; the language is the one given to the constructor.
        /// </summary>
        public async Task<ChatSessionController> CreateSession(string timezoneName, string sessionId)
        {
            var createSessionResponse = await mainApiClient.CreateTreatmentSession(timezoneName, language, sessionId);
            return InitCurrentSession(createSessionResponse);
        }

        /// <summary>
        /// Only raises the event; nothing in this class reacts to completion.
        /// </summary>
        public void NotifyChatSessionCompleted(string sessionId)
        {
            ChatSessionCompleted?.Invoke(sessionId);
        }
    }
}
