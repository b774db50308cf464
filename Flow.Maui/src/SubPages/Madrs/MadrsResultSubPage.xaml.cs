/*
 * Shows the outcome of a MADRS assessment: the latest score as text and as a dot along a 0–54
 * line, a highlighted severity label, explanatory text and a treatment-progress plot. The
 * constructor fills all of these from the last entry of the result list it is given and keeps two
 * flags that pick the follow-up page. When the close button is pressed, a PHQ-9 intro or a Net
 * Promoter Score page may be shown first, and then this page is dismissed. Help opens a popup, and
 * the helplines link opens a localized URL behind an exit warning.
 */
using Flow.Maui.Managers;
using Flow.Maui.Models;
using Flow.Maui.Utils;
using Flow.Maui.ViewModels;
using Flow.Maui.Views;
using Flow.Maui.SubPages.NetPromoterScore;
using System.Runtime;
using Microsoft.Maui.Controls.Xaml;

namespace Flow.Maui.SubPages.Madrs;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class MadrsResultSubPage : BaseSubPage
{
    /// <summary>
    /// Stays an empty list and a blank model when the constructor receives a null list, in which
    /// case none of the result views are filled.
    /// </summary>
    IList<MadrsResultModel> madrsResults = new List<MadrsResultModel>();
    MadrsResultModel lastMardsResult = new MadrsResultModel();
    /// <summary>
    /// Both flags default to false when the constructor gets null.
    /// </summary>
    private bool shouldAskForPromoterScore;
    private bool shouldAskForPhq9;

    public MadrsResultSubPage(
       IList<MadrsResultModel>? madrsResults,
       bool? shouldAskForPromoterScore,
       bool? shouldAskForPhq9)
    {
        InitializeComponent();

        // Hides the native back button and the stimulation toolbar button, so the close button
        // handler is the only way out.
        AllowNativeBackButton = false;
        ShowToolbarStimulationButton = false;

        //Toolbar
        UseLightToolbarButtons = true;
        ToolbarColor = (Color)Application.Current.Resources["MadrsScreenDarkColor"];
        ToolbarDividerColor = (Color)Application.Current.Resources["MadrsScreenDarkColor"];
        ToolbarTextStyle = (Style)Application.Current.Resources["ToolbarTitleLabelLight"];

        this.shouldAskForPromoterScore = shouldAskForPromoterScore ?? false;
        this.shouldAskForPhq9 = shouldAskForPhq9 ?? false;

        if (madrsResults != null)
        {
            this.madrsResults = madrsResults;
            // The last entry in the list is treated as the newest result, and every part of the
            // summary below is built from it.
            lastMardsResult = madrsResults.LastOrDefault();

            MadrsScore.Text = lastMardsResult.TotalScore.ToString();
            ShowMadrsDot(lastMardsResult.TotalScore);

            HighlightMadrsSeverity(lastMardsResult.Severity);
            ShowSeverityExplanation(lastMardsResult);

            // One view model feeds the progress section and the score difference, and its
            // MadrsPlot member feeds the plot.
            var viewModel = new TreatmentProgressViewModel(madrsResults, null, ParentContainer);
            TreatmentProgressSection.BindingContext = viewModel;
            MadrsPlot.BindingContext = viewModel.MadrsPlot;
            ScoresDifference.BindingContext = viewModel;

            SuicidalThoughtsAlertBox.IsVisible = lastMardsResult.HasSuicidalRisk;
        }
    }

    private void ShowMadrsDot(int totalScore)
    {
        // Maps the score onto a 0–54 scale, so a score of 27 gives 0.5.
        double totalScorePartOfLine = totalScore / 54d;

        // Reads the existing bounds and changes only X, so the dot's Y, width and height from the
        // layout are kept.
        var dotLayoutPosition = AbsoluteLayout.GetLayoutBounds(MadrsDot);
        dotLayoutPosition.X = totalScorePartOfLine;
        AbsoluteLayout.SetLayoutBounds(MadrsDot, dotLayoutPosition);
    }

    void HighlightMadrsSeverity(MadrsResultModel.MadrsSeverity severity)
    {
        switch(severity)
        {
            case MadrsResultModel.MadrsSeverity.Minimal:
                MadrsMinimalLabel.Opacity = 1d;
                break;

            case MadrsResultModel.MadrsSeverity.Mild:
                MadrsMildLabel.Opacity = 1d;
                break;

            case MadrsResultModel.MadrsSeverity.Moderate:
                MadrsModerateLabel.Opacity = 1d;
                break;

            // Severe and any other unlisted value highlight the severe label.
            default:
                MadrsSevereLabel.Opacity = 1d;
                break;
        }
    }

    void ShowSeverityExplanation(MadrsResultModel madrsResult)
    {
        SeverityExplanationLabel.Text = madrsResult.Severity switch
        {
            MadrsResultModel.MadrsSeverity.Minimal => Localization.Lang.MadrsResultScreen_SeverityExplanationMinimal,
            MadrsResultModel.MadrsSeverity.Mild => Localization.Lang.MadrsResultScreen_SeverityExplanationMild,
            MadrsResultModel.MadrsSeverity.Moderate => Localization.Lang.MadrsResultScreen_SeverityExplanationModerate,
            _ => Localization.Lang.MadrsResultScreen_SeverityExplanationSevere1,
        };

        // The three-part warning is shown when there is suicidal risk, even if severity is lower,
        // with a blank line between the parts.
        if (madrsResult.HasSuicidalRisk || madrsResult.Severity == Models.MadrsResultModel.MadrsSeverity.Severe)
        {
            SeverityFinePrintLabel.Text =
                Localization.Lang.MadrsResultScreen_SeverityFinePrintWarning_1 + System.Environment.NewLine + System.Environment.NewLine +
                Localization.Lang.MadrsResultScreen_SeverityFinePrintWarning_2 + System.Environment.NewLine + System.Environment.NewLine +
                Localization.Lang.MadrsResultScreen_SeverityFinePrintWarning_3;
        }
        else
        {
            SeverityFinePrintLabel.Text = Localization.Lang.MadrsResultScreen_SeverityFinePrintNormal;
        }
    }

    async void CloseButton_Clicked(object sender, EventArgs e)
    {
        if (ParentContainer == null) return;

        // The local copy keeps both awaited calls on the same container, even if the property
        // changes while the first call is running.
        var capturedParentContainer = ParentContainer;

        //PhQ9 has priority over asking for NPS
        if (shouldAskForPhq9) 
        {
#pragma warning disable CA2007
            await capturedParentContainer.PresentSubPage(new Phq9.Phq9IntroSubPage(), SubPageTransition.SlideHorizontal);
#pragma warning restore CA2007
        }
        else if (shouldAskForPromoterScore)
        {
#pragma warning disable CA2007
            await capturedParentContainer.PresentSubPage(new NetPromoterScoreSubPage(), SubPageTransition.SlideHorizontal);
#pragma warning restore CA2007
        }


#pragma warning disable CA2007
        // Runs after any follow-up page has been presented, so only this page is removed and the
        // new page stays on top.
        await capturedParentContainer.DismissPageTypes(new Type[] { typeof(MadrsResultSubPage) }, SubPageTransition.SlideHorizontal);
#pragma warning restore CA2007
    }

    async void HelpButton_Clicked(object sender, EventArgs e)
    {
        // Taps are ignored while the page is not displayed.
        if (ParentContainer == null || Displayed == false) return;

        await ParentContainer.PresentSubPage(new MadrsHelpPopup(), SubPageTransition.SlideVertical);
    }

    async void HelplinesLabel_Tapped(object sender, EventArgs e)
    {
        await ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(Localization.Lang.HelplinesUrl), false, true);
    }
}
