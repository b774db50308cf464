/*
 * Shows the store review prompt unless the user was last asked within 90 days, as read from
 * LastTimeAskedToRate in the current user settings, then tracks the attempt and saves the new
 * timestamp.
 */
using Plugin.StoreReview;
using System;
using System.Threading.Tasks;



namespace Flow.Maui.Managers
{
    public class AppRatingManager
    {
        private readonly UserManager userManager;
        private readonly SegmentManager segmentManager;

        public AppRatingManager(UserManager userManager, SegmentManager segmentManager)
        {
            this.userManager = userManager;
            this.segmentManager = segmentManager;
        }

        public async Task AttemptAskToRate()
        {
            if ( !HasRatedRecently() ) {
                await AskToRateApp();
            }
        }

        private bool HasRatedRecently()
        {
            // 90 days. For example, a last ask 30 days ago gives 30 < 90, so there is no prompt;
            // one 100 days ago prompts.
            var interval = new TimeSpan(90, 0, 0, 0);
            DateTimeOffset lastRating = userManager.CurrentUserSettings.LastTimeAskedToRate;
            return DateTimeOffset.Now - lastRating < interval;
        }

        private async Task AskToRateApp()
        {
            await CrossStoreReview.Current.RequestReview(false);
            // Sends the previous timestamp before the next line overwrites it, so these two lines
            // must stay in this order.
            segmentManager.TrackAskToRate(userManager.CurrentUserSettings.LastTimeAskedToRate);
            userManager.CurrentUserSettings.LastTimeAskedToRate = DateTimeOffset.Now;
            userManager.SaveUserSettings();
        }
    }
}
