/*
 * Game type names; nback is the only one listed.
 */
namespace Flow.Maui.Models;

public static class GameType {
    public const string NBACK = "nback";
}
