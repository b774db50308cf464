/*
 * An Entry subclass with no members, usable as a distinct type.
 */
namespace Flow.Maui.Views;

public class TextInputWithoutBorderOniOS : Entry
{
}
