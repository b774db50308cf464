/*
 * Turns an item's progress data into what an activation-progress card shows: a progress fraction
 * and "current/total" text, whether the goal is reached, and whether the user is doing better.
 * "Better" means a MADRS improvement of at least 0.15 or a feeling answer of "much-better" or
 * "little-better". A heading and body text are then chosen from the 0.15 threshold. When Meta is
 * null, every value keeps its default.
 */
using Flow.Maui.Localization;
using Flow.Maui.Models;
using Flow.Maui.Utils;

namespace Flow.Maui.ViewModels
{
    public class ActivationProgressViewModel : BaseItemViewModel
    {
        public override string BackgroundColor => ((Color)Application.Current.Resources["ActivationProgressCellBackgroundColor"]).ToHexString(true) ?? "";
        public bool IsGoalReached { get; }
        public bool IsFeelingBetter { get; }
        public bool ShallAnswerQuestions { get; }
        public override bool HasCloseButton => ItemModel?.IsDismissible ?? false;

        public double Progress { get; }
        public string ProgressNumberText { get; } = "";
        public FormattedString MadrsImprovementFormattedText { get; } = "";
        public string BodyText { get; } = "";

        public ActivationProgressViewModel(ItemModel itemModel) : base(itemModel)
        {
            if (itemModel.Meta == null) return;

            ProgressNumberText = itemModel.Meta.Current + "/" + itemModel.Meta.Total;
            // The cast forces floating-point division, so Current 3 and Total 4 give 0.75 rather
            // than 0.
            Progress = (double)itemModel.Meta.Current / itemModel.Meta.Total;
            IsGoalReached = itemModel.Meta.Current >= itemModel.Meta.Total;

            // This is null when there is no feeling response, so the checks below treat a missing
            // response as neither better nor answered.
            var feeling = itemModel.Meta.FeelingResponse?["feeling"];
            IsFeelingBetter = itemModel.Meta.MadrsImprovement >= 0.15 || feeling == "much-better" ||
                              feeling == "little-better";

            // Questions are asked only when improvement is below the threshold and no feeling
            // answer is recorded yet.
            ShallAnswerQuestions = itemModel.Meta.MadrsImprovement < 0.15 && !feeling.HasValue();

            if (itemModel.Meta.MadrsImprovement >= 0.15)
            {
                // The translated heading is split at its "{0}" placeholder so the percentage can
                // go between two spans in its own colour. For example, an improvement of 0.234
                // shows as "23%". If the text has no placeholder, the heading stays empty.
                var splittedTranslationForImprovement = Lang.ActivationProgressFeelingBetter_Heading2.Split("{0}");
                if (splittedTranslationForImprovement.Length >= 2)
                {
                    MadrsImprovementFormattedText.Spans.Add(new Span
                    {
                        Text = splittedTranslationForImprovement[0],
                        Style = (Style)Application.Current.Resources["TitleLabelBlack"],
                    });
                    MadrsImprovementFormattedText.Spans.Add(new Span
                    {
                        Text = (itemModel.Meta.MadrsImprovement * 100).ToString("0") + "%",
                        Style = (Style)Application.Current.Resources["TitleLabelBlack"],
                        TextColor = (Color)Application.Current.Resources["FlowTealLightColor"],
                    });
                    MadrsImprovementFormattedText.Spans.Add(new Span
                    {
                        Text = splittedTranslationForImprovement[1],
                        Style = (Style)Application.Current.Resources["TitleLabelBlack"],
                    });
                }

                BodyText = Lang.ActivationProgressFeelingBetter_Body1;
            }
            else
            {
                // The string converts to a single-span FormattedString, replacing the empty
                // default.
                MadrsImprovementFormattedText = Lang.ActivationProgressFeelingBetter_AltHeading2;
                BodyText = Lang.ActivationProgressFeelingBetter_AltBody1;
            }
        }
    }
}
