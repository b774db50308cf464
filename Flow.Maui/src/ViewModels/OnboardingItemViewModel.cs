/*
 * Defines the three onboarding pages as a shared static list, each with a heading, subheading,
 * optional annotation, three bullet points and a foreground image file name. Texts are copied from
 * Lang once, when the type is initialized, so a later culture change leaves them as they were.
 */
using Flow.Maui.Localization;

namespace Flow.Maui.ViewModels;

public class OnboardingItemViewModel
{
    public string Heading { get; set; } = "";
    public string Subheading { get; set; } = "";
    /// <summary>
    /// Empty on the first page, so a view showing it must handle an empty annotation.
    /// </summary>
    public string Annotation { get; set; } = "";
    public List<string> BulletPoints { get; set; } = new();
    /// <summary>
    /// Plain file name string, not an ImageSource.
    /// </summary>
    public string ForegroundImage { get; set; } = "";
    
    /// <summary>
    /// Readonly fixes only the reference; the list and its pages are mutable and shared by every
    /// reader.
    /// </summary>
    public static readonly List<OnboardingItemViewModel> OnboardingItems = new()
    {
        new()
        {
            Heading = Lang.Onboarding_1_Title,
            Subheading = Lang.Onboarding_1_Subtitle,
            Annotation = "",
            BulletPoints = new()
            {
                Lang.Onboarding_1_Bullet_1,
                Lang.Onboarding_1_Bullet_2,
                Lang.Onboarding_1_Bullet_3
            },
            ForegroundImage = "onboarding_1.png"
        },
        new()
        {
            Heading = Lang.Onboarding_2_Title,
            Subheading = Lang.Onboarding_2_Subtitle,
            Annotation = Lang.Onboarding_2_Annotation,
            BulletPoints = new()
            {
                Lang.Onboarding_2_Bullet_1,
                Lang.Onboarding_2_Bullet_2,
                Lang.Onboarding_2_Bullet_3
            },
            ForegroundImage = "onboarding_2.png"
        },
        new()
        {
            Heading = Lang.Onboarding_3_Title,
            Subheading = Lang.Onboarding_3_Subtitle,
            Annotation = Lang.Onboarding_3_Annotation,
            BulletPoints = new()
            {
                Lang.Onboarding_3_Bullet_1,
                Lang.Onboarding_3_Bullet_2,
                Lang.Onboarding_3_Bullet_3
            },
            ForegroundImage = "onboarding_3.png"
        }
    };
}
