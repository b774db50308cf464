/*
 * Formats dates as ISO 8601 text and names a day relative to today in the app's language.
 */
using System.Globalization;
using Flow.Maui.Localization;

namespace Flow.Maui.Utils;

public static class DateTimeExtensions
{
    /// <summary>ISO 8601 round-trip form, e.g. "2024-03-04T09:05:00.0000000Z" for a UTC time.</summary>
    public static string ToIsoDateTimeString(this DateTime dateTime)
    {
        return dateTime.ToString("o", CultureInfo.InvariantCulture);
    }

    /// <summary>"Today", "Tomorrow" or the weekday's name, in the app's language.</summary>
    public static string GetNameOfTheDay(this DateTimeOffset dateTime)
    {
        // The offset time is first moved to the device's local zone, then only its calendar date
        // is compared, so 00:01 and 23:59 today both give Today.
        DateTime day = dateTime.LocalDateTime.Date;
        if (day == DateTime.Today)
            return Lang.Today;
        // Only today plus one day is Tomorrow; yesterday and any later date fall through to a
        // weekday name.
        if (day == DateTime.Today.AddDays(1))
            return Lang.Tomorrow;

        // The default arm covers Sunday, the one DayOfWeek value left.
        return day.DayOfWeek switch
        {
            DayOfWeek.Monday => Lang.Monday,
            DayOfWeek.Tuesday => Lang.Tuesday,
            DayOfWeek.Wednesday => Lang.Wednesday,
            DayOfWeek.Thursday => Lang.Thursday,
            DayOfWeek.Friday => Lang.Friday,
            DayOfWeek.Saturday => Lang.Saturday,
            _ => Lang.Sunday,
        };
    }
}
