/*
 * Message type names as lower-case hyphenated strings, covering results, titles, links and bullet
 * lists.
 */
namespace Flow.Maui.Models;

public static class MessageTypes
{
    public const string MADRS_RESULTS = "madrs-results";
    public const string TITLE = "title";
    public const string LINK = "link";
    public const string BULLET_LIST = "bullet-list";
}
