using System.Globalization;

namespace Flow.Maui.Localization;

public static class LangUtils
{
    // The culture of the texts Lang shows: every Lang resource names its own language code.
    public static CultureInfo GetCurrentUiCulture() => new CultureInfo(Lang.Language_code);
}
