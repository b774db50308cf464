/*
 * String helpers for null checks, casing, suffix trimming and telling staff email addresses apart
 * by domain.
 */
using System.Text.RegularExpressions;

namespace Flow.Maui.Utils;

public static class StringExtensions
{
    static readonly string[] StaffEmailDomains = { "calrelia", "examplestaff" };

    public static bool HasValue(this string? value)
    {
        return !string.IsNullOrEmpty(value);
    }

    /// <summary>"HomeSubPage" becomes "home-sub-page".</summary>
    public static string ToKebabCase(this string value)
    {
        // The lookbehind adds a hyphen only before a capital that follows a lowercase letter or
        // digit, so a leading capital gets none.
        return Regex.Replace(value, "(?<=[a-z0-9])([A-Z])", "-$1").ToLowerInvariant();
    }

    public static string RemoveFromEnd(this string value, string suffix)
    {
        return value.EndsWith(suffix) ? value[..^suffix.Length] : value;
    }

    public static string FirstCharToUpper(this string value)
    {
        return value.Length == 0 ? value : char.ToUpper(value[0]) + value[1..];
    }

    /// <summary>True for an address at one of the staff domains, e.g. "name@calrelia.com".</summary>
    public static bool IsFlowEmailAddress(this string email)
    {
        int at = email.LastIndexOf('@');
        // Only the first label after the last '@' is compared, in lower case, so a subdomain such
        // as mail.<staff domain>.com does not match; no '@' gives false.
        return at >= 0 && StaffEmailDomains.Contains(email[(at + 1)..].Split('.')[0].ToLowerInvariant());
    }
}
