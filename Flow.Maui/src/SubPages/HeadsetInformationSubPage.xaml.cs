/*
 * Asks whether the user already has the headset and, once they confirm, moves them on to one of
 * two follow-up sub-pages chosen when the page is built. The constructor stores that choice and
 * sets the title, bottom bar and back button to suit it. The confirm handler saves the user
 * setting, presents the chosen follow-up through the parent container and then removes itself. The
 * other handlers open outside pages behind an exit warning, and one of them also records a
 * tracking event.
 */
using Flow.Maui.Localization;
using Flow.Maui.Utils;
using Flow.Maui.Views;

namespace Flow.Maui.SubPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeadsetInformationSubPage : BaseSubPage
    {
        /// <summary>
        /// The value given to the constructor decides both the page layout and which sub-page the
        /// confirm button presents.
        /// </summary>
        public enum NextSubPage
        {
            PrecautionsAgreementSubPage,
            StimulationScheduleSubPage
        }

        NextSubPage nextSubPageToPresent
        {
            get;
            set;
        }

        public HeadsetInformationSubPage(NextSubPage nextSubpageType)
        {
            InitializeComponent();
            nextSubPageToPresent = nextSubpageType;

            // A value outside these two members leaves the toolbar and title as they were.
            switch (nextSubpageType)
            {
                case (NextSubPage.StimulationScheduleSubPage):
                    ShowBottomNavigationBar = true;
                    ShowToolbarBackButton = false;
                    Title = Lang.StimulationSchedule_PageTitle;
                    break;
                case (NextSubPage.PrecautionsAgreementSubPage):
                    ShowBottomNavigationBar = false;
                    ShowToolbarBackButton = true;
                    Title = Lang.Stimulation;
                    break;
                default:
                    break;
            }

            // Reads the headset's stimulating state once, at construction.
            ShowToolbarStimulationButton = App.AppManager.Headset.IsStimulating;
        }

        private async void HaveHeadset_Clicked(object sender, EventArgs e)
        {
            // The setting is saved before any navigation, so it persists even when ParentContainer
            // is null and nothing is presented.
            App.AppManager.UserManager.CurrentUserSettings.HasHeadset = true;
            App.AppManager.UserManager.SaveUserSettings();

            if (ParentContainer != null)
            {
                switch (nextSubPageToPresent)
                {
                    case (NextSubPage.PrecautionsAgreementSubPage):
                        await ParentContainer.PresentSubPage(new PrecautionsAgreementSubPage(), SubPageTransition.SlideHorizontal);
                        break;
                    case (NextSubPage.StimulationScheduleSubPage):
                        await ParentContainer.PresentSubPage(new StimulationScheduleSubPage(), SubPageTransition.Fade);
                        break;
                    default:
                        break;
                }

                // Runs only after presenting the next page has been awaited, so that page is in
                // place before this one is removed.
                ParentContainer?.RemoveSubPage(this);
            }
        }

        async void HearFromUsersButton_Clicked(object sender, EventArgs e)
        {
            // Tracking parameters are joined with '?', so the localized address is expected to
            // carry no query string of its own.
            string url = Lang.UserReviewsUrl + "?utm_source=flow_app&utm_medium=app&utm_campaign=App_HeadsetInfoPage";
            await ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(url), showExitingCard: false);

            // Recorded only after the exit-warning call returns.
            App.AppManager.TrackingManager.TrackHeadsetInformationClicked();
        }

        /// <summary>
        /// Each logo handler opens a fixed address through the same exit warning, without the
        /// exiting card and without tracking.
        /// </summary>
        async void NewScientistLogo_Clicked(object sender, EventArgs e)
        {
            string url = "https://www.newscientist.com/article/2221743-europes-first-home-brain-zap-device-for-depression-launched-in-uk/";
            await ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(url), showExitingCard: false);
        }

        async void BbcLogo_Clicked(object sender, EventArgs e)
        {
            string url = "https://www.youtube.com/watch?v=OITljm4RjZ8";
            await ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(url), showExitingCard: false);
        }

        async void TheTimesLogo_Clicked(object sender, EventArgs e)
        {
            string url = "https://www.thetimes.co.uk/article/could-this-headset-stop-me-needing-antidepressants-58w7908qb";
            await ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(url), showExitingCard: false);
        }
    }
}
