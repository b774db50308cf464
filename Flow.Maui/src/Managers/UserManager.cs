/*
 * Manages the signed-in user's session: it restores the stored user and token at startup, handles
 * login, registration, agreements, logout and account deletion through the API client, and turns
 * API exceptions into result enums. CurrentUser, AuthToken and CurrentUserSettings are the shared
 * state. IsLoggedIn requires all three of a user, a user id and a token. The constructor builds
 * one response cacher per endpoint and subscribes to the client's unauthorized event, so that
 * event logs the user out. Init should run before the state is read. Otherwise CurrentUser stays
 * null and AuthToken stays empty.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Flow.Maui.Api;
using Flow.Maui.Api.V2;
using Flow.Maui.Database;
using Flow.Maui.Headset;
using Flow.Maui.Models;
using Flow.Maui.Utils;

namespace Flow.Maui.Managers;

public class UserManager
{
    private readonly Akavache.IBlobCache cache;
    private readonly MainApiClient mainApiClient;
    private readonly BaseHeadset headset;
    private readonly string language;
    /// <summary>
    /// Created as the last step of the constructor. It persists the current user, the auth token
    /// and per-user settings, and every load and save in this class goes through it.
    /// </summary>
    private SettingsStorage settingsStorage;

    public UserModel CurrentUser { get; private set; }
    /// <summary>
    /// A stored user without a token counts as logged out, and so does a token without a user. Both
    /// the user's Id and AuthToken must pass HasValue.
    /// </summary>
    public bool IsLoggedIn => CurrentUser != null
                              && CurrentUser.Id.HasValue()
                              && AuthToken.HasValue();
    public bool IsEmailAddressConfirmed => CurrentUser != null && CurrentUser.IsEmailConfirmed;
    public UserSettings CurrentUserSettings { get; private set; }
    /// <summary>
    /// Starts as an empty string rather than null, so IsLoggedIn is false until Init or LoginUser
    /// sets a token.
    /// </summary>
    public string AuthToken { get; private set; } = "";

    public ResponseCacher<UserProfileResponseModel> ProfileResponseCacher { get; }
    public ResponseCacher<ArchiveResponseModel> ArchiveResponseCacher { get; }
    public ResponseCacher<NextStimulationResponseModel> NextStimulationCacher { get; }
    public ResponseCacher<StimulationScheduleResponseModel> StimulationScheduleResponseCacher { get; }
    public ResponseCacher<PatientClinicConnectionsResponseModel> PatientClinicConnectionsResponseCacher { get; }
    public ResponseCacher<ClinicianClinicConnectionsResponseModel> ClinicianClinicConnectionsResponseCacher { get; }
    public ResponseCacher<NornezaResponseModel> NornezaResponseCacher { get; }
    public ResponseCacher<MainLicenseResponseModel> MainLicenseResponseCacher { get; }
    public ResponseCacher<BehaviouralTherapyProgramResponseModel> BehaviouralTherapyProgramCacher { get; }
    public ResponseCacher<OverviewResponseModel> OverviewCacher { get; }
        
    public event UserLogOutEventHandler UserLogOut;
    public event UserUserLogInEventHandler UserLogin;
    public delegate void UserLogOutEventHandler(UserModel userModel);
    public delegate void UserUserLogInEventHandler(UserModel userModel);

    /// <summary>
    /// Each cacher gets this manager, the app manager, a distinct cache key and a fetch delegate.
    /// The delegates capture language once. They read TimeZoneInfo.Local.Id each time they run, so
    /// a device time zone change reaches the next request.
    /// </summary>
    public UserManager(AppManager appManager, MainApiClient mainApiClient, BaseHeadset headset, SegmentManager trackingManager, string language)
    {
        cache = Akavache.BlobCache.Secure;
        this.mainApiClient = mainApiClient;
        this.headset = headset;
        this.language = language;
        CurrentUserSettings = new UserSettings();

        // Any unauthorized error raised by the client runs LogoutUser. LogoutUser throws
        // UserIsStimulatingException while the headset is stimulating, and that exception then
        // surfaces wherever the client raises the event.
        mainApiClient.UnauthorizedError += OnUnauthorizedError;

        ProfileResponseCacher = new ResponseCacher<UserProfileResponseModel>(this, appManager, "user-profile",
            async () => await mainApiClient.GetUserProfile());

        ArchiveResponseCacher = new ResponseCacher<ArchiveResponseModel>(this, appManager, "user-archive",
            async () => await mainApiClient.GetArchive(language));

        NextStimulationCacher = new ResponseCacher<NextStimulationResponseModel>(this, appManager, "next-stimulation-v2",
            async () => await mainApiClient.GetNextStimulation(TimeZoneInfo.Local.Id));

        StimulationScheduleResponseCacher = new ResponseCacher<StimulationScheduleResponseModel>(this, appManager, "user-stimulation-schedule",
            async () => await mainApiClient.GetStimulationSchedule());

        PatientClinicConnectionsResponseCacher = new ResponseCacher<PatientClinicConnectionsResponseModel>(this, appManager, "user-clinic-connection",
            async () => await mainApiClient.GetPatientClinicConnections());

        ClinicianClinicConnectionsResponseCacher = new ResponseCacher<ClinicianClinicConnectionsResponseModel>(this, appManager, "clinician-clinic-connection",
            async () => await mainApiClient.GetClinicianClinicConnections());

        NornezaResponseCacher = new ResponseCacher<NornezaResponseModel>(this, appManager, "user-norneza",
            async () => await mainApiClient.GetNornezaStatus());

        MainLicenseResponseCacher = new ResponseCacher<MainLicenseResponseModel>(this, appManager, "user-main-license",
            async () => await mainApiClient.GetMainLicense());

        BehaviouralTherapyProgramCacher = new ResponseCacher<BehaviouralTherapyProgramResponseModel>(this, appManager, "behavioural-therapy-program-v2",
            async () => await mainApiClient.GetBehaviouralTherapyProgram(language, TimeZoneInfo.Local.Id));

        OverviewCacher = new ResponseCacher<OverviewResponseModel>(this, appManager, "overview-v2",
            async () => await mainApiClient.GetOverview(language, TimeZoneInfo.Local.Id));

        settingsStorage = new SettingsStorage(trackingManager);
    }

    /// <summary>
    /// Returns false only when a KeyNotFoundException occurs, after clearing the user and token.
    /// Any other exception propagates to the caller.
    /// </summary>
    public async Task<bool> Init()
    {
        try
        {
            // Migration runs first so that the loads below read values already moved into the
            // current storage.
            await settingsStorage.MigrateXamarinFormsProperties();
            
            CurrentUser = settingsStorage.LoadCurrentUser();
            
            if (CurrentUser?.Id.HasValue() == true)
            {
                // The token is loaded before LoadUserSettings because that method checks
                // IsLoggedIn, and IsLoggedIn needs the token.
                AuthToken = await settingsStorage.LoadAuthToken();
                LoadUserSettings();
            }
            else
            {
                // With no stored user id, any stored token is removed, so a leftover token cannot
                // pair with a later user.
                AuthToken = "";
                settingsStorage.RemoveAuthToken();
            }
        }
        catch (KeyNotFoundException exception)
        {
            CurrentUser = null;
            AuthToken = "";
            return false;
        }

        return true;
    }

    /// <summary>
    /// Does nothing while logged out, because there is no user id to store settings under.
    /// </summary>
    public void SaveUserSettings()
    {
        if (IsLoggedIn)
        {
            settingsStorage.SaveUserSettings(CurrentUser?.Id, CurrentUserSettings);
        }
    }

    private void LoadUserSettings()
    {
        if (IsLoggedIn)
        {
            // Replaces the default settings created in the constructor. If IsLoggedIn is false,
            // the previous CurrentUserSettings object is kept.
            CurrentUserSettings = settingsStorage.LoadUserSettings(CurrentUser?.Id);
        }
    }

    /// <summary>
    /// The email is lowercased but not trimmed. The user and token are stored before
    /// LoadUserSettings, which needs IsLoggedIn to be true.
    /// </summary>
    public async Task<LoginUserResult> LoginUser(string email, string password)
    {
        try
        {
            var authResponse = await mainApiClient.Authorize(email.ToLower(), password);
            CurrentUser = authResponse.User;
            AuthToken = authResponse.Token;
            settingsStorage.SaveCurrentUser(CurrentUser);
            await settingsStorage.SaveAuthToken(AuthToken);
            LoadUserSettings();
            // Overview and next stimulation load concurrently before UserLogin is raised. If
            // either throws one of the exceptions caught below, that result is returned, while the
            // user and token already saved stay in place.
            await Task.WhenAll(OverviewCacher.LoadResponse(), NextStimulationCacher.LoadResponse());

            if (CurrentUser != null)
            {
                UserLogin?.Invoke(CurrentUser);
            }

            return LoginUserResult.Success;
        }
        catch (NetworkException e)
        {
            return LoginUserResult.NetworkError;
        }
        catch (MaintenanceModeException e)
        {
            return LoginUserResult.MaintenanceMode;
        }
        catch (TooManyRequestsException e)
        {
            return LoginUserResult.TooManyRequestsError;
        }
        catch (RequestException e)
        {
            // Any other RequestException, such as wrong credentials, becomes a generic Failure.
            return LoginUserResult.Failure;
        }
    }

    /// <summary>
    /// Refreshes and persists only the user record. The token and settings are untouched. On a
    /// network or request error it returns false and CurrentUser keeps its previous value.
    /// </summary>
    public async Task<bool> UpdateUserData()
    {
        try
        {
            var user = await mainApiClient.GetUserInfo();
            CurrentUser = user;
            settingsStorage.SaveCurrentUser(CurrentUser);
            return true;
        }
        catch (NetworkException e)
        {
            return false;
        }
        catch (RequestException e)
        {
            return false;
        }
    }

    /// <summary>
    /// Creates the account only. It does not log in or change CurrentUser. The email is trimmed and
    /// lowercased before sending.
    /// </summary>
    public async Task<RegisterUserResult> RegisterUser(string email, string password)
    {
        try
        {
            await mainApiClient.Register(email.Trim().ToLower(), password, language);
            return RegisterUserResult.Success;
        }
        catch (NetworkException)
        {
            return RegisterUserResult.NetworkError;
        }
        catch (MaintenanceModeException)
        {
            return RegisterUserResult.MaintenanceMode;
        }
        catch (TooManyRequestsException)
        {
            return RegisterUserResult.TooManyRequestsError;
        }
        catch (RequestException requestException)
        {
            // Example: a 409 response maps to AlreadyRegistered, and a 400 response hands its body
            // to ParseRegisterErrorResponse. Status codes not listed map to Failure.
            switch (requestException.Response.StatusCode)
            {
                case System.Net.HttpStatusCode.Conflict:
                    return RegisterUserResult.AlreadyRegistered;
                case System.Net.HttpStatusCode.InternalServerError:
                    return RegisterUserResult.ServerFailure;
                case System.Net.HttpStatusCode.Forbidden:
                    return RegisterUserResult.Blacklisted;
                case System.Net.HttpStatusCode.BadRequest:
                    return ParseRegisterErrorResponse(requestException.ResponseString);
                default:
                    return RegisterUserResult.Failure;
            }
        }
    }

    /// <summary>
    /// Example: a body whose meta error code is "too-short-password" yields TooShortPassword. A
    /// null model, missing meta or missing code yields Failure. Malformed JSON is tracked and then
    /// also yields Failure.
    /// </summary>
    private RegisterUserResult ParseRegisterErrorResponse(string responseString)
    {
        try
        {
            var responseModel = Newtonsoft.Json.JsonConvert.DeserializeObject<RegisterUserErrorResponseModel>(responseString);
            if (responseModel?.Meta?.ErrorCode is not null)
            {
                switch (responseModel?.Meta?.ErrorCode)
                {
                    case "too-short-password":
                        return RegisterUserResult.TooShortPassword;
                    case "too-common-password":
                        return RegisterUserResult.TooCommonPassword;
                    default:
                        return RegisterUserResult.Failure;
                }
            }
        }
        catch (Newtonsoft.Json.JsonException exception)
        {
            App.AppManager.TrackingManager.TrackError(exception, true);
        }

        return RegisterUserResult.Failure;
    }

    /// <summary>
    /// The approval flag is set on the in-memory user before the API call. If the call throws, the
    /// exception is only tracked, the flag stays true in memory and the user is not saved to
    /// storage. With no current user nothing happens.
    /// </summary>
    public async Task SetAgreement(AgreementType agreementType)
    {
        try
        {
            if (CurrentUser != null)
            {
                switch (agreementType)
                {
                    case AgreementType.Privacy:
                        CurrentUser.PrivacyApproved = true;
                        break;
                    case AgreementType.TermsOfUse:
                        CurrentUser.TermsOfUseApproved = true;
                        break;
                    default:
                        // This throw is caught by the handler below and tracked rather than
                        // reaching the caller.
                        throw new ArgumentOutOfRangeException(nameof(agreementType), agreementType, null);
                }

                await mainApiClient.SetAgreement(agreementType);
                settingsStorage.SaveCurrentUser(CurrentUser);
            }
        }
        catch (Exception exception)
        {
            Microsoft.AppCenter.Crashes.Crashes.TrackError(exception);
        }
    }

    /// <summary>
    /// The early return means repeated unauthorized errors raise UserLogOut at most once per
    /// session. The stimulation check throws before any state changes.
    /// </summary>
    public void LogoutUser()
    {
        if (!IsLoggedIn)
        {
            return;
        }

        if (this.headset.IsStimulating)
        {
            throw new UserIsStimulatingException("User cannot be logged out during the stimulation");
        }

        // Settings are saved while IsLoggedIn is still true. After the user and token are cleared,
        // SaveUserSettings would do nothing.
        SaveUserSettings();
        
        // The user is captured before clearing so that UserLogOut handlers receive the user who
        // just logged out.
        var logOutUser = CurrentUser;
        CurrentUser = null;
        AuthToken = "";
        // The client's token is cleared as well, so later requests go out without the old
        // credentials.
        mainApiClient.AuthToken = null;
        settingsStorage.RemoveCurrentUser();
        settingsStorage.RemoveAuthToken();

        if (logOutUser != null)
        {
            UserLogOut?.Invoke(logOutUser);
        }
    }

    public bool HasApprovedAgreement(AgreementType agreementType)
    {
        // Returns false when there is no user. Because of short-circuit evaluation, an unknown
        // agreement type throws only when a user exists.
        return CurrentUser != null && agreementType switch
        {
            AgreementType.Privacy => CurrentUser.PrivacyApproved,
            AgreementType.TermsOfUse => CurrentUser.TermsOfUseApproved,
            _ => throw new ArgumentOutOfRangeException(nameof(agreementType), agreementType, null)
        };
    }

    private void OnUnauthorizedError(UnauthorizedException exception)
    {
        LogoutUser();
    }

    public void AssertUserLoggedIn()
    {
        if (!IsLoggedIn)
        {
            throw new UserNotLoggedInException();
        }
    }

    public async Task LoadUserProfile(Action<UserProfileResponseModel> cachedCallback, ResponseCacher<UserProfileResponseModel>.ResponseLoadedEventHandler loadedCallback)
    {
        await ProfileResponseCacher.LoadResponse(cachedCallback, loadedCallback);
    }

    public async Task ResendEmailConfirmation()
    {
        await mainApiClient.ResendEmailConfirmation();
    }

    /// <summary>
    /// Only calls the API. It does not log the user out or clear any stored state, even on success.
    /// </summary>
    public async Task<DeleteUserResult> DeleteUser(string password)
    {
        try
        {
            await mainApiClient.DeleteUser(password);
            return DeleteUserResult.Success;
        }
        catch (NetworkException)
        {
            return DeleteUserResult.NetworkError;
        }
        catch (MaintenanceModeException)
        {
            return DeleteUserResult.MaintenanceMode;
        }
        catch (TooManyRequestsException)
        {
            return DeleteUserResult.TooManyRequestsError;
        }
        catch (RequestException requestException)
        {
            return GetDeleteUserErrorCode(requestException);
        }
    }

    private DeleteUserResult GetDeleteUserErrorCode(RequestException requestException)
    {
        try
        {
            // Only 403 and 409 bodies are parsed. Every other status code returns Failure.
            if (requestException.Response.StatusCode == System.Net.HttpStatusCode.Forbidden || requestException.Response.StatusCode == System.Net.HttpStatusCode.Conflict)
            {
                var responseModel =
                    Newtonsoft.Json.JsonConvert.DeserializeObject<DeleteUserErrorResponseModel>(
                        requestException.ResponseString);
                // Example: error code "deletion-blocked" with block type "subscription" yields
                // DeletionBlockedSubscription. An unknown block type breaks out and falls through
                // to Failure.
                switch (responseModel?.ErrorCode)
                {
                    case "password-mismatch":
                        return DeleteUserResult.PasswordMismatch;
                    case "deletion-blocked":
                        // responseModel cannot be null here, because a null model cannot match the
                        // "deletion-blocked" case.
                        switch (responseModel.Meta?.BlockType)
                        {
                            case "order":
                                return DeleteUserResult.DeletionBlockedOrder;
                            case "clinician":
                                return DeleteUserResult.DeletionBlockedClinician;
                            case "subscription":
                                return DeleteUserResult.DeletionBlockedSubscription;
                            case "return-request":
                                return DeleteUserResult.DeletionBlockedReturnRequest;
                        }

                        break;
                }
            }
        }
        catch (Newtonsoft.Json.JsonException exception)
        {
            App.AppManager.TrackingManager.TrackError(exception, true);
        }

        return DeleteUserResult.Failure;
    }
}
