using System.Globalization;

namespace Flow.Maui.Services.Devices;

/// <summary>A prefix followed by a localized format filled with its arguments.</summary>
public class LocalizeModel(CultureInfo? culture, string prefix, string format, params object[] arguments)
{
    public string Localized => prefix + string.Format(culture ?? CultureInfo.CurrentCulture, format, arguments);
}
