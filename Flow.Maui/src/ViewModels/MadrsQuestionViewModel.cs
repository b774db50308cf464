/*
 * Holds the nine MADRS questionnaire screens as one shared static list, each with a heading,
 * subheading, body text, background colour and four answer captions. The list is built once, when
 * the type is initialized. Every string is copied from Lang in the culture active at that moment.
 * Every colour is looked up in Application.Current.Resources, so the application and all nine
 * resource keys must exist before anything reads Questions.
 */
using Flow.Maui.Localization;
using Microsoft.Maui.Graphics;

namespace Flow.Maui.ViewModels;

public class MadrsQuestionViewModel
{
    public string Heading { get; set; } = "";
    public string SubHeading { get; set; } = "";
    /// <summary>
    /// Question 7 sets this to an empty string rather than a localized text, so a view showing it
    /// must cope with an empty description.
    /// </summary>
    public string Description { get; set; } = "";
    /// <summary>
    /// Unlike the strings, this has no default. Each entry in Questions sets it by casting a
    /// resource-dictionary value to Color, which fails if the key is missing or holds a value of
    /// another type.
    /// </summary>
    public Color BackgroundColor { get; set; }
    /// <summary>
    /// Answer captions in display order; every entry in Questions has exactly four, each in its own
    /// List instance.
    /// </summary>
    public List<string> Answers { get; set; } = new();
    
    /// <summary>
    /// Readonly fixes only the reference: the list and its entries stay mutable and are shared by
    /// every reader, so an edit to one entry is seen everywhere. An exception from a resource
    /// lookup in this initializer surfaces as a TypeInitializationException on first use of the
    /// type.
    /// </summary>
    public static readonly List<MadrsQuestionViewModel> Questions = new()
    {
        new MadrsQuestionViewModel
        {
            // Each Lang property is read once here, so a later culture change does not refresh
            // these captions.
            Heading = Lang.MadrsQuestion1_Title,
            SubHeading = Lang.MadrsQuestion1_SubTitle,
            Description = Lang.MadrsQuestion1_Text,
            BackgroundColor = (Color)Application.Current.Resources["MadrsMoodColor"],
            Answers = new()
            {
                Lang.MadrsQuestion1_Answer1,
                Lang.MadrsQuestion1_Answer2,
                Lang.MadrsQuestion1_Answer3,
                Lang.MadrsQuestion1_Answer4
            }
        },
        new MadrsQuestionViewModel
        {
            Heading = Lang.MadrsQuestion2_Title,
            SubHeading = Lang.MadrsQuestion2_SubTitle,
            Description = Lang.MadrsQuestion2_Text,
            BackgroundColor = (Color)Application.Current.Resources["MadrsFeelingsOfUneaseColor"],
            Answers = new()
            {
                Lang.MadrsQuestion2_Answer1,
                Lang.MadrsQuestion2_Answer2,
                Lang.MadrsQuestion2_Answer3,
                Lang.MadrsQuestion2_Answer4
            }
        },
        new MadrsQuestionViewModel
        {
            Heading = Lang.MadrsQuestion3_Title,
            SubHeading = Lang.MadrsQuestion3_SubTitle,
            Description = Lang.MadrsQuestion3_Text,
            BackgroundColor = (Color)Application.Current.Resources["MadrsSleepColor"],
            Answers = new()
            {
                Lang.MadrsQuestion3_Answer1,
                Lang.MadrsQuestion3_Answer2,
                Lang.MadrsQuestion3_Answer3,
                Lang.MadrsQuestion3_Answer4
            }
        },
        new MadrsQuestionViewModel
        {
            Heading = Lang.MadrsQuestion4_Title,
            SubHeading = Lang.MadrsQuestion4_SubTitle,
            Description = Lang.MadrsQuestion4_Text,
            BackgroundColor = (Color)Application.Current.Resources["MadrsAppetiteColor"],
            Answers = new()
            {
                Lang.MadrsQuestion4_Answer1,
                Lang.MadrsQuestion4_Answer2,
                Lang.MadrsQuestion4_Answer3,
                Lang.MadrsQuestion4_Answer4
            }
        },
        new MadrsQuestionViewModel
        {
            Heading = Lang.MadrsQuestion5_Title,
            SubHeading = Lang.MadrsQuestion5_SubTitle,
            Description = Lang.MadrsQuestion5_Text,
            BackgroundColor = (Color)Application.Current.Resources["MadrsAbilityToConcentrateColor"],
            Answers = new()
            {
                Lang.MadrsQuestion5_Answer1,
                Lang.MadrsQuestion5_Answer2,
                Lang.MadrsQuestion5_Answer3,
                Lang.MadrsQuestion5_Answer4
            }
        },
        new MadrsQuestionViewModel
        {
            Heading = Lang.MadrsQuestion6_Title,
            SubHeading = Lang.MadrsQuestion6_SubTitle,
            Description = Lang.MadrsQuestion6_Text,
            BackgroundColor = (Color)Application.Current.Resources["MadrsInitiativeColor"],
            Answers = new()
            {
                Lang.MadrsQuestion6_Answer1,
                Lang.MadrsQuestion6_Answer2,
                Lang.MadrsQuestion6_Answer3,
                Lang.MadrsQuestion6_Answer4
            }
        },
        new MadrsQuestionViewModel
        {
            Heading = Lang.MadrsQuestion7_Title,
            SubHeading = Lang.MadrsQuestion7_SubTitle,
            Description = "",
            BackgroundColor = (Color)Application.Current.Resources["MadrsEmotionalInvolvementColor"],
            Answers = new()
            {
                Lang.MadrsQuestion7_Answer1,
                Lang.MadrsQuestion7_Answer2,
                Lang.MadrsQuestion7_Answer3,
                Lang.MadrsQuestion7_Answer4
            }
        },
        new MadrsQuestionViewModel
        {
            Heading = Lang.MadrsQuestion8_Title,
            SubHeading = Lang.MadrsQuestion8_SubTitle,
            Description = Lang.MadrsQuestion8_Text,
            BackgroundColor = (Color)Application.Current.Resources["MadrsPessimismColor"],
            Answers = new()
            {
                Lang.MadrsQuestion8_Answer1,
                Lang.MadrsQuestion8_Answer2,
                Lang.MadrsQuestion8_Answer3,
                Lang.MadrsQuestion8_Answer4
            }
        },
        new MadrsQuestionViewModel
        {
            Heading = Lang.MadrsQuestion9_Title,
            SubHeading = Lang.MadrsQuestion9_SubTitle,
            Description = Lang.MadrsQuestion9_Text,
            BackgroundColor = (Color)Application.Current.Resources["MadrsZestForLifeColor"],
            Answers = new()
            {
                Lang.MadrsQuestion9_Answer1,
                Lang.MadrsQuestion9_Answer2,
                Lang.MadrsQuestion9_Answer3,
                Lang.MadrsQuestion9_Answer4
            }
        }
    };
}
