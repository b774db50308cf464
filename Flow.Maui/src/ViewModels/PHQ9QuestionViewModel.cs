/*
 * Defines the nine PHQ-9 questionnaire screens as one shared static list. Unlike the MADRS list it
 * carries no background colour and needs no application resources, so building it depends only on
 * Lang. All nine screens share the same subheading and the same four answer captions; only heading
 * and description differ per question. The strings are read when the type is initialized, in the
 * culture active then.
 */
using Flow.Maui.Localization;

namespace Flow.Maui.ViewModels;

public class Phq9QuestionViewModel
{
    public string Heading { get; set; } = "";
    public string SubHeading { get; set; } = "";
    /// <summary>
    /// Every PHQ-9 entry sets a localized text here; none is left at the empty default.
    /// </summary>
    public string Description { get; set; } = "";
    /// <summary>
    /// The same four Lang answer strings on every question, in display order. Each question gets
    /// its own List instance, so editing one question's answers does not change the others.
    /// </summary>
    public List<string> Answers { get; set; } = new();
    
    /// <summary>
    /// Readonly fixes only the reference; the list and its entries are mutable and shared by every
    /// reader, so a change to one entry is seen everywhere.
    /// </summary>
    public static readonly List<Phq9QuestionViewModel> Questions = new()
    {
        new()
        {
            // The Lang values are copied into the properties here, so a culture change after type
            // initialization does not update them.
            Heading = Lang.Phq9Question1_Title,
            SubHeading = Lang.Phq9_SubTitle,
            Description = Lang.Phq9Question1_Text,
            Answers = new()
            {
                Lang.Phq9_Answer1,
                Lang.Phq9_Answer2,
                Lang.Phq9_Answer3,
                Lang.Phq9_Answer4
            }
        },
        new()
        {
            Heading = Lang.Phq9Question2_Title,
            SubHeading = Lang.Phq9_SubTitle,
            Description = Lang.Phq9Question2_Text,
            Answers = new()
            {
                Lang.Phq9_Answer1,
                Lang.Phq9_Answer2,
                Lang.Phq9_Answer3,
                Lang.Phq9_Answer4
            }
        },
        new()
        {
            Heading = Lang.Phq9Question3_Title,
            SubHeading = Lang.Phq9_SubTitle,
            Description = Lang.Phq9Question3_Text,
            Answers = new()
            {
                Lang.Phq9_Answer1,
                Lang.Phq9_Answer2,
                Lang.Phq9_Answer3,
                Lang.Phq9_Answer4
            }
        },
        new()
        {
            Heading = Lang.Phq9Question4_Title,
            SubHeading = Lang.Phq9_SubTitle,
            Description = Lang.Phq9Question4_Text,
            Answers = new()
            {
                Lang.Phq9_Answer1,
                Lang.Phq9_Answer2,
                Lang.Phq9_Answer3,
                Lang.Phq9_Answer4
            }
        },
        new()
        {
            Heading = Lang.Phq9Question5_Title,
            SubHeading = Lang.Phq9_SubTitle,
            Description = Lang.Phq9Question5_Text,
            Answers = new()
            {
                Lang.Phq9_Answer1,
                Lang.Phq9_Answer2,
                Lang.Phq9_Answer3,
                Lang.Phq9_Answer4
            }
        },
        new()
        {
            Heading = Lang.Phq9Question6_Title,
            SubHeading = Lang.Phq9_SubTitle,
            Description = Lang.Phq9Question6_Text,
            Answers = new()
            {
                Lang.Phq9_Answer1,
                Lang.Phq9_Answer2,
                Lang.Phq9_Answer3,
                Lang.Phq9_Answer4
            }
        },
        new()
        {
            Heading = Lang.Phq9Question7_Title,
            SubHeading = Lang.Phq9_SubTitle,
            Description = Lang.Phq9Question7_Text,
            Answers = new()
            {
                Lang.Phq9_Answer1,
                Lang.Phq9_Answer2,
                Lang.Phq9_Answer3,
                Lang.Phq9_Answer4
            }
        },
        new()
        {
            Heading = Lang.Phq9Question8_Title,
            SubHeading = Lang.Phq9_SubTitle,
            Description = Lang.Phq9Question8_Text,
            Answers = new()
            {
                Lang.Phq9_Answer1,
                Lang.Phq9_Answer2,
                Lang.Phq9_Answer3,
                Lang.Phq9_Answer4
            }
        },
        new()
        {
            Heading = Lang.Phq9Question9_Title,
            SubHeading = Lang.Phq9_SubTitle,
            Description = Lang.Phq9Question9_Text,
            Answers = new()
            {
                Lang.Phq9_Answer1,
                Lang.Phq9_Answer2,
                Lang.Phq9_Answer3,
                Lang.Phq9_Answer4
            }
        }
    };
}
