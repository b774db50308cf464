/*
 * Response input kinds as hyphenated strings: default or slider options, date and time, free text,
 * multiple choice, or image.
 */
namespace Flow.Maui.Models;

public static class ResponseTypes
{
    public const string DEFAULT_OPTIONS = "default-options";
    public const string SLIDER_OPTIONS = "slider-options";
    public const string DATETIME = "datetime";
    public const string FREE_TEXT = "free-text";
    public const string MULTIPLE_CHOICE = "multiple-choice";
    public const string IMAGE = "image";
}
