/*
 * Platform hook that returns the current culture and applies a supported locale.
 */
using System.Globalization;

namespace Flow.Maui.Localization;

public interface ILocalize
{
    CultureInfo GetCurrentCultureInfo();
    void SetSupportedLocale();
}
