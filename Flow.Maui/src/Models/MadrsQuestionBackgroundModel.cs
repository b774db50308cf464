namespace Flow.Maui.Models
{
    /// <summary>
    /// An element of a MADRS activity's question_backgrounds; the app reads none of its fields.
    /// </summary>
    public class MadrsQuestionBackgroundModel
    {
    }
}
