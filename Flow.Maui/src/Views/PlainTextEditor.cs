/*
 * Editor subclass that declares no members of its own.
 */
namespace Flow.Maui.Views;

public class PlainTextEditor : Editor
{
}
