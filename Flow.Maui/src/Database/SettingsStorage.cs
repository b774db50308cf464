using Flow.Maui.Managers;
using Flow.Maui.Models;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;

namespace Flow.Maui.Database;

/// <summary>
/// Keeps the logged-in user and the per-user settings as JSON in the platform's preferences, and
/// the auth token in its secure storage.
/// </summary>
public class SettingsStorage
{
    private const string CURRENT_USER_KEY = "CurrentUser";
    private const string AUTH_TOKEN_KEY = "AuthToken";
    private const string USER_SETTINGS_KEY_PREFIX = "UserSettings-";

    public SettingsStorage(SegmentManager trackingManager)
    {
    }

    /// <summary>
    /// The Xamarin.Forms properties store this would move from does not exist in a MAUI app, so
    /// there is nothing to migrate.
    /// </summary>
    public Task MigrateXamarinFormsProperties()
    {
        return Task.CompletedTask;
    }

    public UserModel? LoadCurrentUser()
    {
        var json = Preferences.Get(CURRENT_USER_KEY, null);
        return json == null ? null : JsonConvert.DeserializeObject<UserModel>(json);
    }

    public void SaveCurrentUser(UserModel? user)
    {
        Preferences.Set(CURRENT_USER_KEY, JsonConvert.SerializeObject(user));
    }

    public void RemoveCurrentUser()
    {
        Preferences.Remove(CURRENT_USER_KEY);
    }

    public async Task<string> LoadAuthToken()
    {
        return await SecureStorage.GetAsync(AUTH_TOKEN_KEY) ?? "";
    }

    public async Task SaveAuthToken(string authToken)
    {
        await SecureStorage.SetAsync(AUTH_TOKEN_KEY, authToken);
    }

    public void RemoveAuthToken()
    {
        SecureStorage.Remove(AUTH_TOKEN_KEY);
    }

    public UserSettings LoadUserSettings(string? userId)
    {
        var json = Preferences.Get(USER_SETTINGS_KEY_PREFIX + userId, null);
        return (json == null ? null : JsonConvert.DeserializeObject<UserSettings>(json)) ?? new UserSettings();
    }

    public void SaveUserSettings(string? userId, UserSettings settings)
    {
        Preferences.Set(USER_SETTINGS_KEY_PREFIX + userId, JsonConvert.SerializeObject(settings));
    }
}
