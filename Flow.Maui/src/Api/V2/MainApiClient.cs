/*
 * Wraps each backend endpoint in a typed async method on top of the inherited PerformRequest, and
 * defines the reply and error models that the JSON is deserialized into. Each method builds a
 * relative path and a body or parameter set (a string dictionary, an anonymous object or a model),
 * then awaits PerformRequest with the HTTP verb and the expected reply type. Authorize stores the
 * returned token on the instance, and DeleteUser temporarily changes the instance's timeout, so
 * both affect later calls on the same client. Some endpoints turn selected HTTP failures into
 * domain exceptions, in two ways: by status code alone, or by reading the error body's error_code
 * and meta.
 */
using System.Collections;
using System.Net;
using System.Net.Http.Headers;
using Flow.Maui.Managers;
using Flow.Maui.Models;
using Newtonsoft.Json;

namespace Flow.Maui.Api.V2;

/// <summary>
/// One instance carries the API version, the auth token and the timeout as shared state, so every
/// method here runs against whatever those were last set to.
/// </summary>
public class MainApiClient : ApiClient
{
    public MainApiClient(string apiUrl): base(apiUrl)
    {
        // The base constructor runs first with apiUrl, and only then is the version set, so it
        // applies to every request made after construction.
        ApiVersion = "v2";
    }
    
    public async Task<AuthResponseModel> Authorize(string email, string password)
    {
        var requestData = new Dictionary<string, string>
        {
            {"username", email},
            {"password", password}
        };

        // If the request throws, the assignment below is skipped and any earlier token on the
        // instance is kept.
        var responseModel = await PerformRequest<AuthResponseModel>( "auth/", "POST", requestData);
        
        AuthToken = responseModel.Token;

        return responseModel;
    }
    
    public async Task<RegisterResponseModel> Register(string email, string password, string lang)
    {
        var requestData = new Dictionary<string, string>
        {
            {"email", email},
            {"password", password},
            {"lang", lang}
        };

        var responseModel = await PerformRequest<RegisterResponseModel>("register/", "POST", requestData);
        
        return responseModel;
    }
    
    public async Task<UserModel> GetUserInfo()
    {
        // The reply is returned as is; a null deserialization result reaches the caller unchanged.
        UserModel? responseModel = await PerformRequest<UserModel>("user/", "GET");
        
        return responseModel;
    }

    public async Task<dynamic> SetAgreement(AgreementType agreementType)
    {
        // Only one consent flag is sent per call; an AgreementType value other than the two listed
        // sends an empty object.
        var requestData = agreementType switch
        {
            AgreementType.Privacy => new Dictionary<string, bool> { { "privacy", true } },
            AgreementType.TermsOfUse => new Dictionary<string, bool> { { "terms_of_use", true } },
            _ => new Dictionary<string, bool>()
        };

        var responseModel = await PerformRequest<dynamic>("agreements/", "POST", requestData);
        
        return responseModel;
    }

    public async Task<dynamic> ResetPassword(string email)
    {
        var requestData = new Dictionary<string, string>
        {
            {"email", email.ToLower()}
        };

        var responseModel = await PerformRequest<dynamic>("reset_password/", "POST", requestData);
        
        return responseModel;
    }
    
    public async Task<TreatmentSessionResponseModel> CreateTreatmentSession(string timezoneName, string lang, string sessionId)
    {
        var requestData = new Dictionary<string, string>
        {
            {"timezone", timezoneName},
            {"lang", lang},
            {"session_id", sessionId}
        };

        try
        {
            TreatmentSessionResponseModel responseModel = await PerformRequest<TreatmentSessionResponseModel>("treatment_session/", "POST", requestData);
            return responseModel;
        }
        catch (RequestException rex)
        {
            // HTTP 412 is the only status turned into StimulationLimitExceededException; it keeps
            // the original URL, message and response, and every other failure is rethrown
            // untouched.
            if(rex.Response.StatusCode == HttpStatusCode.PreconditionFailed)
            {
                throw new StimulationLimitExceededException(rex.ResourceUrl, rex.Message, rex.Response);
            }
            throw;
        }
    }
    
    public async Task<TreatmentSessionResponseModel> GetChatSession(string userSessionId, string timezoneName)
    {
        var urlParams = new Dictionary<string, string>
        {
            {"timezone", timezoneName},
        };

        try
        {
            // The session id becomes a path segment: userSessionId "abc" gives
            // "treatment_session/abc/", with the timezone passed as request data.
            var url = "treatment_session/" + userSessionId + "/";
            TreatmentSessionResponseModel responseModel = await PerformRequest<TreatmentSessionResponseModel>(url, "GET", urlParams);
            return responseModel;
        }
        catch (RequestException rex)
        {
            // Same 412 mapping as CreateTreatmentSession, so callers can handle both session entry
            // points with one catch.
            if(rex.Response.StatusCode == HttpStatusCode.PreconditionFailed)
            {
                throw new StimulationLimitExceededException(rex.ResourceUrl, rex.Message, rex.Response);
            }
            throw;
        }
    }
    
    public async Task<RespondToTreatmentSessionResponseModel> RespondToChatSessionMessage(string sessionId, string userMessageId, string[]? optionKeys, dynamic? responseValue)
    {
        var url = $"treatment_session/{sessionId}/{userMessageId}/response/";
        // Selected option keys become one extra path segment: sessionId "s1", userMessageId "m2"
        // and keys ["a","b"] give "treatment_session/s1/m2/response/a,b/"; null keys leave the
        // path ending at "response/".
        if(optionKeys != null)
        {
            url += string.Join(",", optionKeys) + "/";
        }

        // responseValue is sent as the PUT body exactly as given, which can be null when only
        // option keys carry the answer.
        RespondToTreatmentSessionResponseModel responseModel = await PerformRequest<RespondToTreatmentSessionResponseModel>(url, "PUT", responseValue);
        return responseModel;
    }
    
    public async Task<ChatSessionStatusResponseModel> PutChatSessionStatus(string sessionId, string status)
    {
        var requestData = new Dictionary<string, string>
        {
            {"status", status}
        };

        var url = "treatment_session/" + sessionId + "/status/";
        ChatSessionStatusResponseModel responseModel = await PerformRequest<ChatSessionStatusResponseModel>(url, "PUT", requestData);
        return responseModel;
    }
    
    public async Task<string> GetResumableChatSession(string? sessionId)
    {
        var url = "treatment_session/resumable/";
        // A null sessionId asks the generic resumable endpoint; otherwise the id is appended, e.g.
        // "treatment_session/resumable/x1/".
        if(sessionId != null)
        {
            url += sessionId + "/";
        }
        ResumableChatSessionResponseModel responseModel = await PerformRequest<ResumableChatSessionResponseModel>(url, "GET");
        // Only the id is handed back, so callers must treat null as "nothing to resume".
        return responseModel.SessionId;
    }

    
    public async Task<ScheduleResponseModel> GetSchedule()
    {
        ScheduleResponseModel responseModel = await PerformRequest<ScheduleResponseModel>("schedule/", "GET");
        return responseModel;
    }
    
    public async Task<EventsResponseModel> PutEvents(List<EventModel> events)
    {
        // The event list is the whole PUT body; EventsResponseModel has no members, so the reply
        // carries nothing the caller can read.
        EventsResponseModel responseModel = await PerformRequest<EventsResponseModel>("events/", "PUT", events);
        return responseModel;
    }
    
    public async Task<AppVersionCheckResponseModel> RegisterAppInstance(AppInstanceModel appInstance)
    {
        // All four fields are copied from the model as strings; the reply tells the caller whether
        // an update exists and whether it is forced.
        var requestData = new Dictionary<string, string>
        {
            {"platform", appInstance.Platform},
            {"app_version", appInstance.AppVersion},
            {"app_id", appInstance.AppId},
            {"fcm_token", appInstance.FcmToken}
        };
            
        AppVersionCheckResponseModel responseModel = await PerformRequest<AppVersionCheckResponseModel>("app_instance/", "POST", requestData);
        return responseModel;
    }
    
    public async Task<ArchiveResponseModel> GetArchive(string? lang = null)
    {
        var url = "archive/";
        // With lang "de" the path becomes "archive/?lang=de"; null leaves the path without a
        // query.
        if(lang != null)
            url += "?lang=" + lang;

        ArchiveResponseModel responseModel = await PerformRequest<ArchiveResponseModel>(url, "GET");
        return responseModel;
    }
    
    
    /// <summary>
    /// Used to check if the scheduled stimulation can be started
    /// </summary>
    /// <param name="timezoneName">IANA timezone</param>
    /// <returns>Earliest stimulation time from api</returns>
    /// <exception cref="RequestException"></exception>
    public async Task<NextStimulationResponseModel> GetNextStimulation(string timezoneName)
    {
        // The timezone is sent with the GET so the server can compute the earliest allowed time
        // for the user's zone.
        var requestData = new Dictionary<string, string>
        {
            {"timezone", timezoneName}
        };
        
        NextStimulationResponseModel responseModel = await PerformRequest<NextStimulationResponseModel>("next_stimulation/", "GET", requestData);

        return responseModel;
    }
    
    public async Task<StimulationScheduleResponseModel> GetStimulationSchedule()
    {
        var url = "stimulation-schedule/v2/";
        StimulationScheduleResponseModel responseModel = await PerformRequest<StimulationScheduleResponseModel>(url, "GET");

        return responseModel;
    }

    public async Task<dynamic> PutNextStimulation(DateTimeOffset datetime, string lang, string timezoneName, bool remind)
    {
        // The anonymous type's member names (datetime, lang, timezone, remind) are the field names
        // sent; renaming a local or parameter here changes the payload.
        var requestData = new
        {
            datetime, lang, timezone = timezoneName, remind
        };
        
        var responseModel = await PerformRequest<dynamic>("next_stimulation/", "PUT", requestData);
        
        return responseModel;
    }
        
    public async Task<UserProfileResponseModel> GetUserProfile()
    {
        UserProfileResponseModel responseModel = await PerformRequest<UserProfileResponseModel>("profile/", "GET");
        
        return responseModel;
    }
    
    public async Task<ResetTreatmentSessionResponseModel> ResetChatSession(string sessionId, string messageId)
    {
        // Both ids are path segments: session "s1" and message "m3" give
        // "treatment_session/s1/m3/reset/", posted without a body.
        var url = $"treatment_session/{sessionId}/{messageId}/reset/";
        ResetTreatmentSessionResponseModel responseModel = await PerformRequest<ResetTreatmentSessionResponseModel>(url, "POST");
        return responseModel;
    }

    public async Task ResendEmailConfirmation()
    {
        var url = $"resend_confirmation_email/";
        await PerformRequest<dynamic>(url, "POST");
    }

    /// <summary>
    /// Method to check if the session is allowed given the serial number headset version and api calls restrictions for current user.
    /// Meta tag of response contains the settings of the stimulation, set in api.
    /// </summary>
    /// <param name="headsetSerialNumber"></param>
    /// <param name="headsetFirmwareRevision"></param>
    /// <param name="timezoneName"></param>
    /// <returns></returns>
    public async Task<InitStimulationResponseModel> InitStimulation(string headsetSerialNumber, string headsetFirmwareRevision,
        string timezoneName, string platform, string appId, string appVersion, string headsetModel, bool stimulationInClinic)
    {
        try
        {
            // The headset serial number is a path segment, and everything else travels as request
            // data with the GET.
            var url = "stimulation/init/" + headsetSerialNumber + "/";
            var requestData = new Dictionary<string, string>
            {
                {"firmware", headsetFirmwareRevision},
                {"timezone", timezoneName},
                {"platform", platform},
                {"app_id", appId},
                {"app_version", appVersion},
                {"device_type", headsetModel},
                { "stimulation_in_clinic", stimulationInClinic.ToString().ToLower() },
            };
            
            var responseModel = await PerformRequest<InitStimulationResponseModel>(url, "GET", requestData);

            return responseModel;
        }
        catch (RequestException rex)
        {
            // Every status except 403 is tracked as an error and rethrown as the original
            // RequestException.
            if (rex.Response.StatusCode != HttpStatusCode.Forbidden)
            {
                App.AppManager.TrackingManager.TrackError(rex);
                throw;
            }
            
            try
            {
                // A 403 body is parsed for an error code; this string matches
                // InitStimulationErrorResponseModel.ErrorCodes.STIMULATION_BLOCKED.
                InitStimulationErrorResponseModel? errorResponse = JsonConvert.DeserializeObject<InitStimulationErrorResponseModel>(rex.ResponseString);
                if(errorResponse?.ErrorCode == "stimulation-blocked")
                {
                    // The block type falls back to an empty string when meta is missing, so
                    // tracking always gets a value.
                    App.AppManager.TrackingManager.TrackStimulationNotAllowed(errorResponse?.Meta?.BlockType ?? "", headsetSerialNumber, headsetFirmwareRevision);
                    // StimulationBlockedException is not a JsonException, so it escapes the inner
                    // catch and replaces the RequestException.
                    throw new StimulationBlockedException(rex.ResourceUrl, rex.Message, rex.Response, errorResponse?.Meta);
                }
            }
            catch (JsonException ex)
            {
                // An unparsable 403 body is tracked, then falls through to the rethrow below.
                App.AppManager.TrackingManager.TrackError(ex);
            }
            // Reached for a 403 with any other error code, or with a body that could not be
            // parsed; the original RequestException is rethrown.
            throw;
        }
    }
    
    /// <summary>
    /// This method should be omitted as a patient can misuse the device
    /// </summary>
    /// <exception cref="RequestException"></exception>
    // ReSharper disable once UnusedMember.Global
    // ReSharper disable once MemberCanBePrivate.Global
    public async Task ResetStimulationSchedule()
    {
        var url = "reset-stimulation/";
        await PerformRequest<dynamic>(url, "POST");
    }
    
    public async Task<PatientClinicConnectionsResponseModel> GetPatientClinicConnections()
    {
        var url = "clinic/patient/";
        PatientClinicConnectionsResponseModel responseModel = await PerformRequest<PatientClinicConnectionsResponseModel>(url, "GET");
        return responseModel;
    }

    /// <summary>
    /// Setting connection status for patient
    /// </summary>
    /// <param name="clinicId">ID of clinic requesting connection</param>
    /// <param name="accept">Setting the status to accepted or declined</param>
    public async Task SetClinicConnection(string clinicId, bool accept)
    {
        // The anonymous members become the fields clinic_id and is_accepted, with accept choosing
        // accepted or declined.
        var requestData = new
        {
            clinic_id = clinicId,
            is_accepted = accept
        };
        
        await PerformRequest<dynamic>("clinic/patient/", "POST", requestData);
    }
    
    public async Task<ClinicianClinicConnectionsResponseModel> GetClinicianClinicConnections()
    {
        var url = "clinic/clinician/";
        ClinicianClinicConnectionsResponseModel responseModel = await PerformRequest<ClinicianClinicConnectionsResponseModel>(url, "GET");
        return responseModel;
    }

    public async Task<NornezaResponseModel> GetNornezaStatus()
    {
        var url = "norneza/user/";
        NornezaResponseModel responseModel = await PerformRequest<NornezaResponseModel>(url, "GET");
        return responseModel;
    }

    public async Task SetNornezaStatus(bool accept)
    {
        // The member name "accepted" is the field sent, so the same endpoint both reads and sets
        // this status.
        var requestData = new
        {
            accepted = accept
        };
        await PerformRequest<dynamic>("norneza/user/", "POST", requestData);
    }
    
    public async Task DismissOverviewItem(string itemType, string? key = null)
    {
        // key is sent even when null, so the server receives the field with no value for item
        // types that need no key.
        var requestData = new
        {
            item_type = itemType,
            key = key
        };
        
        await PerformRequest<dynamic>("overview/dismiss/", "POST", requestData);
    }

    public async Task DeleteUser(string password)
    {
        // deleting the user should take longer than the usual timeout
        SetTimeout(TimeSpan.FromSeconds(35));
            
        var requestData = new
        {
            password
        };
        // The finally puts back DefaultTimeout even when the request fails, so later calls on this
        // shared client do not keep the 35-second limit.
        try
        {
            await PerformRequest<dynamic>("user/delete/", "POST", requestData);
        }
        finally
        {
            SetTimeout(DefaultTimeout);
        }
    }

    public async Task SetUserFeature(UserFeatureModel userFeatureModel)
    {
        // The model is posted as the body, and the echoed UserFeatureModel is discarded.
        await PerformRequest<UserFeatureModel>("user/feature/", "POST", userFeatureModel);
    }

    /// <summary>
    /// We need to make a request each time the user connects to the headset
    /// because we can't use the cache here.
    /// The recovery firmware may be updated in the meantime
    /// so caching would risk flashing the headset with an outdated recovery firmware.
    /// </summary>
    /// <returns>Firmware that should be used as a base for the update process when headset is in recovery mode</returns>
    public async Task<GetRecoveryFirmwareResponseModel> GetRecoveryFirmware()
    {
        var url = "firmware/recovery/";
        // Called fresh on each headset connection, as the doc comment requires; there is no
        // caching here.
        GetRecoveryFirmwareResponseModel responseModel = await PerformRequest<GetRecoveryFirmwareResponseModel>(url, "GET");
        return responseModel;
    }

    public async Task<IList<MadrsResultModel>> SetMadrsResult(MadrsResultModel result)
    {
        // Only scores and seconds spent are sent, under snake_case names.
        var requestData = new
        {
            scores = result.Scores,
            seconds_spent = result.SecondsSpent
        };
        
        MadrsResponseModel responseModel = await PerformRequest<MadrsResponseModel>("form/madrs/", "POST", requestData);
        
        // The caller gets the updated result list, and the reply's TotalScore is dropped.
        return responseModel.MadrsResults;
    }

    public async Task SetPhq9Result(Phq9ResultModel result)
    {
        var requestData = new
        {
            scores = result.Scores,
            seconds_spent = result.SecondsSpent
        };
        
        // Same payload shape as SetMadrsResult, but nothing from the reply is returned.
        await PerformRequest<dynamic>("form/phq9/", "POST", requestData);
    }
    
    public async Task RegisterLicenseOwner(string activationCode)
    {
        try
        {
            // The activation code is sent under the field name license_token.
            var requestData = new
            {
                license_token = activationCode
            };

            await PerformRequest<dynamic>("license/register_owner/", "POST", requestData);
        }
        catch (RequestException rex)
        {
            // Only 400, 403 and 404 bodies are parsed for an error code; any other status goes
            // straight to tracking and rethrow.
            if (rex.Response.StatusCode == HttpStatusCode.BadRequest ||
                rex.Response.StatusCode == HttpStatusCode.Forbidden ||
                rex.Response.StatusCode == HttpStatusCode.NotFound) // while supporting legacy apps
            {
                try
                {
                    RegisterLicenseOwnerErrorResponseModel? errorResponse = JsonConvert.DeserializeObject<RegisterLicenseOwnerErrorResponseModel>(rex.ResponseString);
                    // Any non-null error code produces LicenseException, and the caller compares
                    // it with RegisterLicenseOwnerErrorResponseModel.ErrorCodes.
                    if (errorResponse?.ErrorCode != null)
                    {
                        // Throwing here skips the tracking below, because LicenseException is not
                        // caught by the JsonException handler.
                        throw new LicenseException(rex.ResourceUrl, rex.Message, rex.Response, errorResponse.ErrorCode, errorResponse.Meta);
                    }
                }
                catch (JsonException ex)
                {
                    App.AppManager.TrackingManager.TrackError(ex);
                }
            }
            // Reached when there is no error code or the body failed to parse; the original
            // RequestException is tracked and rethrown.
            App.AppManager.TrackingManager.TrackError(rex);
            throw;
        }
    }

    public async Task ResendActivationCode(string email)
    {
        var requestData = new
        {
            email
        };

        await PerformRequest<dynamic>("license/resend_activation_code/", "POST", requestData);
    }

    public async Task SetNetPromoterScore(int score, string feedback)
    {
        var requestData = new
        {
            score, 
            feedback
        };

        // Score and feedback are posted as given; the reply is received but not used.
        object responseModel = await PerformRequest<dynamic>("form/promoter_score/", "POST", requestData);
    }
    
    public async Task<MainLicenseResponseModel> GetMainLicense()
    {
        MainLicenseResponseModel responseModel = await PerformRequest<MainLicenseResponseModel>("license/main/", "GET");
        return responseModel;
    }
    
    /// <summary>
    /// Invite and remove send the same one-field body and differ only in path.
    /// </summary>
    public async Task InviteLicenseMember(string email)
    {
        var requestData = new
        {
            email
        };

        await PerformRequest<dynamic>("license/member/invite/", "POST", requestData);
    }
    
    public async Task RemoveLicenseMember(string email)
    {
        var requestData = new
        {
            email
        };

        await PerformRequest<dynamic>("license/member/remove/", "POST", requestData);
    }
    
    public async Task RespondToLicenseMemberInvitation(string ownerEmail, bool isAccepted, bool isSwitchingPlans = false)
    {
        try
        {
            var requestData = new
            {
                owner_email = ownerEmail,
                is_accepted = isAccepted,
                is_switching_plans = isSwitchingPlans
            };

            await PerformRequest<dynamic>("license/member/invite/respond/", "POST", requestData);
        }
        catch (RequestException rex)
        {
            // Only a 403 is inspected, and LicenseInvitationException needs both an error code and
            // meta to be present.
            if (rex.Response.StatusCode == HttpStatusCode.Forbidden)
            {
                try
                {
                    LicenseInvitationErrorResponseModel? errorResponse = JsonConvert.DeserializeObject<LicenseInvitationErrorResponseModel>(rex.ResponseString);
                    if (errorResponse?.ErrorCode != null && errorResponse?.Meta != null)
                    {
                        throw new LicenseInvitationException(rex.ResourceUrl, rex.Message, rex.Response, errorResponse.ErrorCode, errorResponse.Meta);
                    }
                }
                catch (JsonException ex)
                {
                    App.AppManager.TrackingManager.TrackError(ex);
                }
            }
            throw;
        }
    }
    
    public async Task<BehaviouralTherapyProgramResponseModel> GetBehaviouralTherapyProgram(string lang, string timezoneName)
    {
        // Same lang and timezone request data as GetOverview, sent to the behavioural therapy
        // overview path.
        var requestData = new Dictionary<string, string>
        {
            {"lang", lang},
            {"timezone", timezoneName}
        };

        var url = "bt/overview/";
        BehaviouralTherapyProgramResponseModel responseModel = await PerformRequest<BehaviouralTherapyProgramResponseModel>(url, "GET", requestData);
        return responseModel;
    }

    public async Task<OverviewResponseModel> GetOverview(string lang, string timezoneName)
    {
        var requestData = new Dictionary<string, string>
        {
            {"lang", lang},
            {"timezone", timezoneName}
        };

        var url = "overview/";
        OverviewResponseModel responseModel = await PerformRequest<OverviewResponseModel>(url, "GET", requestData);
        return responseModel;
    }
}

/// <summary>
/// Returned by Authorize, which reads Token from it to authenticate this client.
/// </summary>
public class AuthResponseModel
{
    [JsonProperty("user")]
    public UserModel User { get; set; }
    
    [JsonProperty("token")]
    public string Token { get; set; }
}

public class RegisterResponseModel
{
    [JsonProperty("email")]
    public string Email { get; set; }
}

/// <summary>
/// Shared reply shape of session creation and retrieval: the session state plus its message list.
/// </summary>
public class TreatmentSessionResponseModel
{
    [JsonProperty("user_session")]
    public UserSessionModel UserSession { get; set; }
    
    [JsonProperty("messages")]
    public IList<UserMessageModel> Messages { get; set; }
}

/// <summary>
/// A reply to an answer carries only the messages that follow it, not the session state.
/// </summary>
public class RespondToTreatmentSessionResponseModel
{
    [JsonProperty("messages")]
    public IList<UserMessageModel> Messages { get; set; }
}

public class ChatSessionStatusResponseModel
{
    [JsonProperty("user_session")]
    public UserSessionModel UserSession { get; set; }
}

/// <summary>
/// A reset returns a single message.
/// </summary>
public class ResetTreatmentSessionResponseModel
{
    [JsonProperty("message")]
    public UserMessageModel Message { get; set; }
}

/// <summary>
/// The list comes from the JSON field schedule_items.
/// </summary>
public class ScheduleResponseModel : ComparableResponseModel
{
    [JsonProperty("schedule_items")]
    public IList<ScheduleItemModel> ScheduleItems { get; set; }
}

public class EventsResponseModel
{

}

/// <summary>
/// Read only for SessionId by GetResumableChatSession.
/// </summary>
public class ResumableChatSessionResponseModel
{
    [JsonProperty("session_id")]
    public string SessionId { get; set; } // will be null if non is resumable 
}

/// <summary>
/// Both flags default to false when the fields are absent.
/// </summary>
public class AppVersionCheckResponseModel
{
    [JsonProperty("new_version_available")] 
    public bool NewVersionAvailable { get; set; }
    
    [JsonProperty("update_link")]
    public string UpdateLink { get; set; }
    
    [JsonProperty("force_update")] 
    public bool ForceUpdate { get; set; }
}

/// <summary>
/// Holds two lists from one reply: sessions and videos.
/// </summary>
public class ArchiveResponseModel : ComparableResponseModel
{
    [JsonProperty("sessions")]
    public IList<ItemModel> Sessions { get; set; }
    
    [JsonProperty("videos")]
    public IList<MessageMediaContent> Videos { get; set; }
}

/// <summary>
/// Times are kept as the server sends them, and the Local* properties convert them on each read.
/// </summary>
public class NextStimulationResponseModel
{
    // An edge case handling: indicates if user can start stimulation
    // for example if earliest datetime is in the future user can schedule stimulation
    // and we need to display the proper message in Next Stimulation view (Schedule)
    // and in home button.
    public bool IsStimulationAllowed => LocalEarliestStimulation < DateTimeOffset.Now;
    
    /// <summary>
    /// DateTimeOffset compares absolute instants, so IsStimulationAllowed gives the same answer
    /// before and after ToLocalTime: earliest 10:00Z against now 09:30Z gives false.
    /// </summary>
    [JsonProperty("earliest_stimulation")]
    public DateTimeOffset EarliestStimulation { get; set; }

    public DateTimeOffset LocalEarliestStimulation => EarliestStimulation.ToLocalTime();

    [JsonProperty("scheduled_stimulation")]
    public DateTimeOffset? ScheduledStimulation { get; set; }
    
    /// <summary>
    /// Stays null when the server has no scheduled stimulation.
    /// </summary>
    public DateTimeOffset? LocalScheduledStimulation => ScheduledStimulation?.ToLocalTime();
    
    /// <summary>
    /// Defaults to empty when the field is absent, which makes IsShortWizard false.
    /// </summary>
    [JsonProperty("wizard_type")]
    public string WizardType { get; set; } = "";
    
    public bool IsShortWizard => WizardType == WizardTypes.SHORT;

    /// <summary>
    /// Wire values for wizard_type; IsShortWizard compares against SHORT exactly, so a case
    /// difference counts as not short.
    /// </summary>
    public static class WizardTypes
    {
        public const string DEFAULT = "default";
        public const string SHORT = "short";
    }
    
}

public class StimulationScheduleResponseModel : ComparableResponseModel
{
    [JsonProperty("periods")]
    public IList<StimulationSchedulePeriodModel> Periods { get; set; }
    
    /// <summary>
    /// An integer count whose unit the model does not fix.
    /// </summary>
    [JsonProperty("stimulated_time")]
    public int StimulatedTime { get; set; }
    
    [JsonProperty("can_reset")]
    public bool CanReset { get; set; }
    
    /// <summary>
    /// Empty when the field is absent; otherwise one of the ResetBlockTypes strings, which explains
    /// a false CanReset.
    /// </summary>
    [JsonProperty("reset_block_type")]
    public string ResetBlockType { get; set; } = "";

    /// <summary>
    /// Must match the server's strings character for character, hyphens included.
    /// </summary>
    public static class ResetBlockTypes
    {
        public const string DISABLED = "disabled";
        public const string ACTIVE_PATIENT = "active-patient";
        public const string NEVER_STIMULATED = "never-stimulated";
        public const string NOT_ENOUGH_TIME_SINCE_RESET = "not-enough-time-since-reset";
        public const string STIMULATED_TOO_MUCH = "stimulated-too-much";
    }
}

public class UserProfileResponseModel : ComparableResponseModel
{
    [JsonProperty("completed_tasks")]
    public int CompletedTasks { get; set; }

    [JsonProperty("completed_sessions")]
    public int CompletedSessions { get; set; }

    [JsonProperty("stimulated_time")]
    public int StimulatedTime { get; set; }

    [JsonProperty("stimulation_weeks")]
    public IList<ProfileStimulationWeekModel> StimulationWeeks { get; set; }

    /// <summary>
    /// MadrsResults stays null when the field is absent, so readers must check for null.
    /// </summary>
    [JsonProperty("madrs_results")]
    public IList<MadrsResultModel> MadrsResults { get; set; } = null;
}

/// <summary>
/// Every part is nullable because the server may leave any of them out.
/// </summary>
public class InitStimulationResponseModel
{
    [JsonProperty("stimulation_parameters")]
    public StimulationParametersModel? StimulationParameters { get; set; }
    
    /// <summary>
    /// The JSON field "sessions" maps to StimulationCheckInSessions.
    /// </summary>
    [JsonProperty("sessions")]
    public StimulationCheckInSessionsModel? StimulationCheckInSessions { get; set; }

    [JsonProperty("firmware_update")]
    public FirmwareUpdateModel? FirmwareUpdate { get; set; }
    
    [JsonProperty("license")]
    public InitStimulationLicenseModel? License { get; set; }
}

public class PatientClinicConnectionsResponseModel : ComparableResponseModel
{
    [JsonProperty("clinic_connections")]
    public IList<ClinicConnectionModel> ClinicConnections { get; set; }
}

/// <summary>
/// The JSON field clinic_connections fills Clinicians here, the same field name that the patient
/// model maps to ClinicConnections.
/// </summary>
public class ClinicianClinicConnectionsResponseModel : ComparableResponseModel
{
    [JsonProperty("clinic_connections")]
    public IList<ClinicianModel> Clinicians { get; set; }
    
    /// <summary>
    /// True when at least one clinician has the status "active"; a null or empty list gives false.
    /// </summary>
    public bool IsActiveClinician => Clinicians?.Any(clinician => clinician.Status == "active") ?? false;
}

public class NornezaResponseModel : ComparableResponseModel
{
    [JsonProperty("accepted")]
    public bool Accepted { get; set; }
}

/// <summary>
/// Parsed from a failed deletion's body by callers, who compare ErrorCode with the constants below.
/// </summary>
public class DeleteUserErrorResponseModel
{
    [JsonProperty("error_code")]
    public string ErrorCode { get; set; }
    
    [JsonProperty("error_msg")]
    public string ErrorMessage { get; set; }
    
    [JsonProperty("meta")]
    public DeleteUserErrorMetaModel? Meta { get; set; }
    
    public static class ErrorCodes
    {
        public const string PASSWORD_MISMATCH = "password-mismatch";
        public const string DELETION_BLOCKED = "deletion-blocked";
    }
}

/// <summary>
/// InitStimulation deserializes 403 bodies into this model and acts only on STIMULATION_BLOCKED.
/// </summary>
public class InitStimulationErrorResponseModel
{
    [JsonProperty("error_code")]
    public string ErrorCode { get; set; }
    
    [JsonProperty("error_msg")]
    public string ErrorMessage { get; set; }
    
    [JsonProperty("meta")]
    public InitStimulationErrorMetaModel? Meta { get; set; }
    
    public static class ErrorCodes
    {
        public const string MISSING_OR_INVALID_VALUE = "missing-invalid-value";
        public const string STIMULATION_BLOCKED = "stimulation-blocked"; 
    }
}

public class GetRecoveryFirmwareResponseModel
{
    /// <summary>
    /// Starts as a new instance, so FirmwareUpdate is non-null when the field is missing from the
    /// reply.
    /// </summary>
    [JsonProperty("firmware_update")]
    public FirmwareUpdateModel FirmwareUpdate { get; set; } = new FirmwareUpdateModel();
}


/// <summary>
/// SetMadrsResult returns only MadrsResults from this model.
/// </summary>
public class MadrsResponseModel
{
    [JsonProperty("total_score")]
    public int TotalScore { get; set; }
    
    [JsonProperty("madrs_results")]
    public IList<MadrsResultModel> MadrsResults { get; set; }
}

public class RegisterLicenseOwnerErrorResponseModel
{
    [JsonProperty("error_code")]
    public string ErrorCode { get; set; }
    
    [JsonProperty("error_msg")]
    public string ErrorMessage { get; set; }
    
    [JsonProperty("meta")]
    public RegisterLicenseOwnerErrorMetaModel? Meta { get; set; }
    
    /// <summary>
    /// Constant names differ from their wire values (for example INVALID_LICENSE_CODE is
    /// "not-found"), so the comparison is always on the value.
    /// </summary>
    public static class ErrorCodes
    {
        public const string INVALID_LICENSE_CODE = "not-found";
        public const string NO_ATTEMPTS_REMAINING = "user-not-allowed";
        public const string LICENSE_EXPIRED = "license-expired";
        public const string ALREADY_USED = "already-used";
    }
}

/// <summary>
/// RespondToLicenseMemberInvitation throws a domain exception from this model only when both
/// ErrorCode and Meta are present.
/// </summary>
public class LicenseInvitationErrorResponseModel
{
    [JsonProperty("error_code")]
    public string ErrorCode { get; set; }

    [JsonProperty("error_msg")]
    public string ErrorMessage { get; set; }

    [JsonProperty("meta")]
    public LicenseInvitationErrorMetaModel? Meta { get; set; }

    public static class ErrorCodes
    {
        /// <summary>
        /// This is the same string as
        /// RegisterLicenseOwnerErrorResponseModel.ErrorCodes.NO_ATTEMPTS_REMAINING, but it is
        /// scoped to invitations.
        /// </summary>
        public const string USER_NOT_ALLOWED = "user-not-allowed";
    }
}
