using System.Globalization;
using Flow.Maui.Localization;

namespace Flow.Maui.Services.Devices;

public class Localize : ILocalize
{
    // Resource key of the name a registered headset is shown with.
    public const string YOUR_PRODUCT = nameof(YOUR_PRODUCT);

    public static string _(string key) => Lang.ResourceManager.GetString(key, Lang.Culture);

    public CultureInfo GetCurrentCultureInfo() => LangUtils.GetCurrentUiCulture();

    public void SetSupportedLocale() => Lang.Culture = GetCurrentCultureInfo();
}
