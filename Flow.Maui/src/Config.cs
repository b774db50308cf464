using Flow.Maui.Localization;

namespace Flow.Maui;

/// <summary>
/// Build settings, read as static values (XAML through x:Static). The backend address comes from the
/// FLOW_API_URL environment variable, with the local backend replacement as the default.
/// </summary>
public static class Config
{
    public static readonly string MainApiUrl =
        (Environment.GetEnvironmentVariable("FLOW_API_URL") ?? "http://127.0.0.1:5080/").TrimEnd('/') + "/";

    /// <summary>
    /// Headset tickets are switched off, so no ticket API is reached.
    /// </summary>
    public static readonly string TicketApiUrl = "";

    /// <summary>
    /// Empty keys leave Segment and App Center without an account.
    /// </summary>
    public static readonly string SegmentToken = "";
    public static readonly string AndroidAppCenterToken = "";
    public static readonly string iOSAppCenterToken = "";

    public static readonly Lazy<string> SourcesUrl = new(() => Lang.WebsiteSourcesUrl);
    public static readonly Lazy<string> ContactUsUrl = new(() => Lang.WebsiteContactUsUrl);

    public static readonly bool ShowOnboarding = true;
    public static readonly bool ShowShop = true;
    public static readonly bool ShowArchive = true;
    public static readonly bool ShowClinicConnection = true;
    public static readonly bool ShowPrivacyPolicy = true;
    public static readonly bool ShowScientificSources = true;
    public static readonly bool ShowHelplines = true;
    public static readonly bool ShowFacebookCommunityLink = true;
    public static readonly bool ShowStimulationGuide = true;
    public static readonly bool ShowResetStimulationScheduleUi = true;

    /// <summary>
    /// The app has no research-participation screens.
    /// </summary>
    public static readonly bool ShowNornezaUi = false;
}
