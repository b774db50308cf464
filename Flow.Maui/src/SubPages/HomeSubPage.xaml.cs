/*
 * Drives the home tab: it fetches the user's overview through the overview cacher, turns its
 * stimulation, mandatory, recommended and shop items into view models via
 * HomeItemViewModelFactory, and binds them to three bindable layouts. Cached and freshly loaded
 * responses both pass through ShowOverview, which rebuilds every section, adds a no-items-today
 * card when needed, grays out cards and hands alert items to the popups manager. Taps on cards are
 * routed by view model type to sub-pages, a chat session or the app manager. Closing a card may
 * dismiss it on the server, and always invalidates the cache and reloads. Subscriptions to
 * app-wide chat and headset events are made in the constructor and removed in OnRemoved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Flow.Maui.Api;
using Flow.Maui.Api.V2;
using Flow.Maui.Headset;
using Flow.Maui.Localization;
using Flow.Maui.Managers;
using Flow.Maui.Models;
using Flow.Maui.Pages;
using Flow.Maui.SubPages.ActivationProgress;
using Flow.Maui.SubPages.Madrs;
using Flow.Maui.SubPages.StimulationIntro;
using Flow.Maui.Utils;
using Flow.Maui.ViewModels;
using Flow.Maui.Views;
using Flow.Maui.Views.Cells.Home;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;

namespace Flow.Maui.SubPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeSubPage
    {
        /// <summary>
        /// These three collections are replaced, not cleared, on every refresh. Each field must
        /// point at the collection currently bound, because DismissItem, Headset_StimulationStarted
        /// and UpNextElement_Closed remove cards through these fields and expect the change to show
        /// on screen.
        /// </summary>
        private FasterObservableCollection<BaseItemViewModel> topViewModels = new FasterObservableCollection<BaseItemViewModel>();
        private FasterObservableCollection<BaseItemViewModel> upNextViewModels = new FasterObservableCollection<BaseItemViewModel>();
        private FasterObservableCollection<BaseItemViewModel> shopViewModels = new FasterObservableCollection<BaseItemViewModel>();

        /// <summary>
        /// Placeholder cards fill the up-next area until the first overview arrives;
        /// SetupUpNextItems swaps the layout's source away from them.
        /// </summary>
        private readonly FasterObservableCollection<ItemPlaceholderViewModel> placeholderViewModels = new FasterObservableCollection<ItemPlaceholderViewModel>();

        private int copyrightClicks;

        public HomeSubPage()
        {
            InitializeComponent();

            Title = Lang.BottomNavigationBar_Home;
            ShowBottomNavigationBar = true;
            AllowNativeBackButton = false;

            // Each section gets its own HomeTemplateSelector instance, because all three hold
            // mixed BaseItemViewModel subclasses.
            BindableLayout.SetItemTemplateSelector(TopItemsRoot, new HomeTemplateSelector());
            BindableLayout.SetItemTemplateSelector(UpNextRoot, new HomeTemplateSelector());
            BindableLayout.SetItemTemplateSelector(ShopRoot, new HomeTemplateSelector());

            // All six FAQ entries share one handler, which passes the expanding element to
            // ViewUtils together with ScrollView.
            FaqItem1.Expanding += ExpandableView_Expanding;
            FaqItem2.Expanding += ExpandableView_Expanding;
            FaqItem3.Expanding += ExpandableView_Expanding;
            FaqItem4.Expanding += ExpandableView_Expanding;
            FaqItem5.Expanding += ExpandableView_Expanding;
            FaqItem6.Expanding += ExpandableView_Expanding;

            // These handlers sit on long-lived app managers and are removed in OnRemoved. Without
            // that, the managers would keep referencing the page, and it would go on reacting
            // after removal.
            App.AppManager.ChatSessionManager.ChatSessionCompleted += ChatSessionManager_ChatSessionCompleted;
            App.AppManager.Headset.StimulationStarted += Headset_StimulationStarted;

            CopyrightLabel.Text = GetVersionString();

            // Placeholders are bound before any data exists, so the up-next area is not empty
            // while the first load runs.
            InitItemPlaceholders();
        }

        private void InitItemPlaceholders()
        {
            placeholderViewModels.Clear();
            // Enumerable.Repeat yields the one instance three times, so the layout gets three
            // entries backed by a single view model.
            placeholderViewModels.AddRange(Enumerable.Repeat(new ItemPlaceholderViewModel(), 3));
            BindableLayout.SetItemsSource(UpNextRoot, placeholderViewModels);
        }

        public override async void OnAppeared()
        {
            base.OnAppeared();
            // LoadResponse takes three callbacks: one for the cached overview, one for the loaded
            // overview with an update flag, and one for an ApiClientException.
            await App.AppManager.UserManager.OverviewCacher.LoadResponse(CachedOverviewLoaded, OverviewLoaded, OverviewLoadError);
        }

        public override void OnRemoved()
        {
            base.OnRemoved();
            App.AppManager.ChatSessionManager.ChatSessionCompleted -= ChatSessionManager_ChatSessionCompleted;
            App.AppManager.Headset.StimulationStarted -= Headset_StimulationStarted;
        }

        private void CachedOverviewLoaded(OverviewResponseModel loadedOverview)
        {
            ShowOverview(loadedOverview);
        }

        /// <summary>
        /// isUpdated is nullable. Only an explicit false skips the redraw; null and true both
        /// redraw and run the invitation check.
        /// </summary>
        private void OverviewLoaded(OverviewResponseModel loadedOverview, bool? isUpdated)
        {
            // Don't reload overview if the response has not been updated
            if (isUpdated == false)
                return;

            ShowOverview(loadedOverview);

            // Check if there is a clinic invitation that needs to be shown
            if (loadedOverview.HasClinicInvitation && !App.AppManager.Headset.IsStimulating)
            {
                App.AppManager.PopupsManager.CheckForClinicInvitations();
            }
        }

        private void ShowOverview(OverviewResponseModel overview)
        {
            // Each section rebuilds independently from the same response. A cached response
            // followed by an updated one therefore rebuilds every section twice.
            SetupTopItems(overview);
            SetupUpNextItems(overview);
            SetupShopItems(overview);
            SetupAlertItems(overview);
        }

        /// <summary>
        /// A null or empty StimulationItems hides the layout but leaves the previous source and
        /// topViewModels as they were.
        /// </summary>
        private void SetupTopItems(OverviewResponseModel overview)
        {
            // Items
            if (overview.StimulationItems == null || !overview.StimulationItems.Any())
            {
                TopItemsRoot.IsVisible = false;
            }
            else
            {
                topViewModels = new FasterObservableCollection<BaseItemViewModel>();
                topViewModels.AddRange(overview.StimulationItems.Select(HomeItemViewModelFactory.CreateViewModel));

                foreach (BaseItemViewModel viewModel in topViewModels)
                {
                    // Top cards reuse the up-next handlers, so taps and closes there get the same
                    // gray-out check and type routing.
                    viewModel.Clicked += UpNextElement_Clicked;
                    viewModel.Closed += UpNextElement_Closed;
                }

                BindableLayout.SetItemsSource(TopItemsRoot, topViewModels);
                TopItemsRoot.IsVisible = true;
            }
        }

        private void SetupUpNextItems(OverviewResponseModel overview)
        {
            upNextViewModels = new FasterObservableCollection<BaseItemViewModel>();

            // The mandatory item is added before the recommended items, so it leads the list.
            if (overview.MandatoryItem != null)
            {
                upNextViewModels.Add(HomeItemViewModelFactory.CreateViewModel(overview.MandatoryItem));
            }

            if (overview.RecommendedItems != null && overview.RecommendedItems.Any())
            {
                upNextViewModels.AddRange(overview.RecommendedItems.Select(HomeItemViewModelFactory.CreateViewModel));
            }

            // Add additional UI elements into the list
            HandleMandatoryItem(overview, upNextViewModels);
            // The order matters. HandleMandatoryItem runs before HandleNoItemsToday, so the
            // inserted no-items card is never grayed out. HandleStimulationItem runs before it
            // too, so a removed stimulation card cannot count as today's item.
            HandleStimulationItem(upNextViewModels);
            HandleNoItemsToday(upNextViewModels);
            HandleAskToRateApp(overview);

            // Subscribing after the Handle steps means the inserted NoItemsTodayViewModel also
            // gets handlers, while a removed stimulation card does not.
            foreach (BaseItemViewModel viewModel in upNextViewModels)
            {
                viewModel.Clicked += UpNextElement_Clicked;
                viewModel.Closed += UpNextElement_Closed;
            }

            // The first call replaces the placeholder source bound in InitItemPlaceholders.
            BindableLayout.SetItemsSource(UpNextRoot, upNextViewModels);
        }

        private void SetupShopItems(OverviewResponseModel overview)
        {
            shopViewModels = new FasterObservableCollection<BaseItemViewModel>();
            if (overview.ShopItems != null && overview.ShopItems.Any())
            {
                shopViewModels.AddRange(overview.ShopItems.Select(HomeItemViewModelFactory.CreateViewModel));
            }

            foreach (BaseItemViewModel viewModel in shopViewModels)
            {
                // Shop cards only get a click handler and have no close handling.
                viewModel.Clicked += ShopElement_Clicked;
            }

            BindableLayout.SetItemsSource(ShopRoot, shopViewModels);

            // The label and list are hidden together. For example, a null ShopItems leaves the
            // count at 0, so both are hidden.
            ShopLabel.IsVisible = shopViewModels.Count > 0;
            ShopRoot.IsVisible = shopViewModels.Count > 0;
        }

        private void SetupAlertItems(OverviewResponseModel overview)
        {
            // Alert items are shown through the popups manager, not as cards, and this runs for
            // cached and loaded overviews alike.
            App.AppManager.PopupsManager.CheckForAlertItems(overview.AlertItems);
        }

        /// <summary>
        /// Compares each card's ItemModel with MandatoryItem using the type's != operator. For
        /// example, with mandatory M and recommended R1 and R2, only M stays active, while R1 and
        /// R2 get IsGrayedOut true. UpNextElement_Clicked and UpNextElement_Closed then ignore R1
        /// and R2.
        /// </summary>
        private void HandleMandatoryItem(OverviewResponseModel overview, IEnumerable<BaseItemViewModel> viewModels)
        {
            if (overview.MandatoryItem is not null)
            {
                foreach (BaseItemViewModel viewModel in viewModels)
                {
                    // Gray out every item except the mandatory one
                    viewModel.IsGrayedOut = viewModel.ItemModel != overview.MandatoryItem;
                }
            }
        }

        /// <summary>
        /// While the headset is stimulating, the first StimulationItemViewModel is dropped from the
        /// list before it is bound.
        /// </summary>
        private void HandleStimulationItem(ICollection<BaseItemViewModel> viewModels)
        {
            if (App.AppManager.Headset.IsStimulating)
            {
                BaseItemViewModel? stimulationViewModel = viewModels.FirstOrDefault(viewModel => viewModel is StimulationItemViewModel);
                viewModels.Remove(stimulationViewModel);
            }
        }

        /// <summary>
        /// For example, if R1 and R2 both have IsToday false, a NoItemsTodayViewModel goes in at
        /// index 0. If any card is for today, nothing changes. An empty list gets the no-items card
        /// as its only entry.
        /// </summary>
        private void HandleNoItemsToday(FasterObservableCollection<BaseItemViewModel> viewModels)
        {
            if (viewModels.Any(viewModel => viewModel.IsToday)) return;

            viewModels.Insert(0, new NoItemsTodayViewModel());
        }

        /// <summary>
        /// The rating prompt is attempted on every overview build, cached or loaded, but not while
        /// stimulating.
        /// </summary>
        private void HandleAskToRateApp(OverviewResponseModel overview)
        {
            if (overview.AskToRateApp && !App.AppManager.Headset.IsStimulating)
            {
                App.AppManager.AppRatingManager.AttemptAskToRate();
            }
        }

        private async void OverviewLoadError(ApiClientException exception)
        {
            await Alert.ShowFromException(exception);
        }

        /// <summary>
        /// Reloads the overview after a chat session completes; this reload passes no error
        /// callback.
        /// </summary>
        private void ChatSessionManager_ChatSessionCompleted(string sessionId)
        {
            App.AppManager.UserManager.OverviewCacher.LoadResponse(CachedOverviewLoaded, OverviewLoaded, null);
        }

        private void Headset_StimulationStarted()
        {
            // Does the same as HandleStimulationItem for a stimulation that starts while the page
            // is already shown. It works on the bound upNextViewModels field, so the card
            // disappears at once. Top cards are not touched.
            BaseItemViewModel? stimulationViewModel = upNextViewModels.FirstOrDefault(viewModel => viewModel is StimulationItemViewModel);
            upNextViewModels.Remove(stimulationViewModel);
        }

        private async void UpNextElement_Clicked(object? sender, EventArgs e)
        {
            // One pattern rejects both non-BaseItemViewModel senders and grayed-out cards. While a
            // mandatory item exists, only that card reacts.
            if (sender is not BaseItemViewModel { IsGrayedOut: false } viewModel)
            {
                return;
            }

            // The arms are tested top to bottom; every other type falls to OnItemClicked and its
            // item-type checks.
            switch (viewModel)
            {
                case StimulationItemViewModel stimulationItem:
                    OnStimulationItemClicked(stimulationItem);
                    break;
                case ActivationProgressViewModel activationProgressViewModel:
                    await OnActivationProgressClicked(activationProgressViewModel);
                    break;
                case FindAClinicianItemViewModel item:
                    await OnFindAClinicianClicked(item);
                    break;
                case LongTermUsageItemViewModel longTermUsageItemViewModel:
                    await OnLongTermUsageClicked(longTermUsageItemViewModel);
                    break;
                default:
                    await OnItemClicked(viewModel);
                    break;
            }
        }

        private async Task OnLongTermUsageClicked(LongTermUsageItemViewModel item)
        {
            if (ParentContainer == null) return;
        }

        private async Task OnFindAClinicianClicked(FindAClinicianItemViewModel item)
        {
            if (ParentContainer == null) return;
        }

        private async Task OnItemClicked(BaseItemViewModel itemViewModel)
        {
            if (ParentContainer == null) return;

            // The checks run in order, and the first matching type returns, so each type gets at
            // most one action. INVITE_NORNEZA, ADHERENCE_ALERT and PAYMENT_FAILED with Meta end
            // here with no action. PAYMENT_FAILED or MADRS without Meta fall through the later
            // checks and also do nothing.
            if (itemViewModel.ItemModel?.Type == ItemModel.ItemTypes.INVITE_NORNEZA)
            {
                return;
            }
            if (itemViewModel.ItemModel?.Type == ItemModel.ItemTypes.PAYMENT_FAILED && itemViewModel.ItemModel.Meta != null)
            {
                return;
            }
            if (itemViewModel.ItemModel?.Type == ItemModel.ItemTypes.ADHERENCE_ALERT)
            {
                return;
            }
            if (itemViewModel.ItemModel?.Type == ItemModel.ItemTypes.PRIVACY_POLICY)
            {
                // The privacy policy opens as a full page with a back button through
                // App.PageController, unlike the others, which are presented inside
                // ParentContainer.
                await App.PageController.ShowPageWithBackButton(new PrivacyAgreementPage());
                return;
            }
            if (itemViewModel.ItemModel?.Type == ItemModel.ItemTypes.MADRS && itemViewModel.ItemModel.Meta != null)
            {
                await ParentContainer.PresentSubPage(new MadrsIntroSubPage(itemViewModel), SubPageTransition.SlideHorizontal);
                return;
            }
            if (itemViewModel.ItemModel?.Type == ItemModel.ItemTypes.STIMULATION_INTRO)
            {
                await ParentContainer.PresentSubPage(new StimulationIntroSubPage1(), SubPageTransition.SlideHorizontal);
                return;
            }
            // BT_SESSION and CHAT_SESSION both start a chat, but only when the view model is an
            // ItemViewModel.
            if (itemViewModel is ItemViewModel chatViewModel && (itemViewModel.ItemModel?.Type == ItemModel.ItemTypes.BT_SESSION|| itemViewModel.ItemModel?.Type == ItemModel.ItemTypes.CHAT_SESSION))
            {
                await StartChatSession(chatViewModel);
            }
        }

        private async Task StartChatSession(ItemViewModel chatViewModel)
        {
            if (chatViewModel.ItemModel?.Id == null) return;

            // The loading dialog shows for the whole fetch. The using block disposes it after
            // presenting, when InitStartedSessionChatSubPage returns null, or when it throws.
            // ParentContainer is checked again after the await.
            using (Acr.UserDialogs.UserDialogs.Instance.Loading(String.Empty))
            {
                ChatSubPage sessionSubPage = await ChatSubPage.InitStartedSessionChatSubPage(chatViewModel.ItemModel.Id);
                if (sessionSubPage != null && ParentContainer != null)
                {
                    await ParentContainer.PresentSubPage(sessionSubPage, SubPageTransition.SlideHorizontal);
                }
            }
        }

        /// <summary>
        /// Acts only when the headset is not stimulating and the card is for today. Starting the
        /// stimulation is left to App.AppManager via NotifyStimulationButtonClicked.
        /// </summary>
        private void OnStimulationItemClicked(StimulationItemViewModel stimulationItem)
        {
            if (ParentContainer == null) return;

            if (App.AppManager.Headset.IsStimulating) return;

            if (stimulationItem.IsToday)
            {
                App.AppManager.NotifyStimulationButtonClicked();
            }
        }

        /// <summary>
        /// The cases are: goal reached and feeling better opens FeelingBetter; goal reached, not
        /// feeling better and ShallAnswerQuestions opens Questions; goal reached, not feeling
        /// better and no questions opens NotFeelingBetter; goal not reached opens Explanation. Once
        /// IsFeelingBetter has returned, the check at the third branch holds whenever it is
        /// reached.
        /// </summary>
        private async Task OnActivationProgressClicked(ActivationProgressViewModel activationProgress)
        {
            if (ParentContainer == null) return;

            if (activationProgress.IsGoalReached)
            {
                if (activationProgress.IsFeelingBetter)
                {
                    await ParentContainer.PresentSubPage(new ActivationProgressFeelingBetterPage(activationProgress), SubPageTransition.SlideHorizontal);
                    return;
                }

                if (activationProgress.ShallAnswerQuestions)
                {
                    await ParentContainer.PresentSubPage(new ActivationProgressQuestionsPage(activationProgress), SubPageTransition.SlideHorizontal);
                    return;
                }

                if (!activationProgress.IsFeelingBetter)
                {
                    await ParentContainer.PresentSubPage(new ActivationProgressNotFeelingBetterPage(activationProgress), SubPageTransition.SlideHorizontal);
                    return;
                }
            }

            await ParentContainer.PresentSubPage(new ActivationProgressExplanationPage(activationProgress), SubPageTransition.SlideHorizontal);
        }

        private async void ShopElement_Clicked(object? sender, EventArgs e)
        {
            if (sender is BaseItemViewModel viewModel)
            {
                // The item's Url gets a fixed campaign query string, and the browser is opened
                // through ExitWarning.
                string url = viewModel.Url + "/?utm_source=flow_app&utm_medium=app&utm_campaign=App_HomePageShop";

                await ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(url));
            }
        }

        private async void UpNextElement_Closed(object? sender, EventArgs e)
        {
            // The finally block runs whether the card was dismissed, ignored as grayed out or the
            // API call threw, so every close ends with a cache invalidation and a fresh load.
            try
            {
                if (sender is BaseItemViewModel { IsGrayedOut: false } viewModel)
                {
                    // Non-dismissible cards skip the server dismissal but still go through the
                    // type checks below.
                    if (viewModel.ItemModel?.IsDismissible ?? false)
                    {
                        await DismissItem(viewModel);
                    }
                    if (viewModel.ItemModel?.Type == ItemModel.ItemTypes.INVITE_NORNEZA)
                    {
                        App.AppManager.TrackingManager.TrackNornezaInvitationResponse(false);
                    }
                    // MADRS cards are removed locally even when not dismissible; Remove does
                    // nothing if DismissItem already removed the card.
                    if (viewModel.ItemModel?.Type == ItemModel.ItemTypes.MADRS)
                    {
                        upNextViewModels.Remove(viewModel);
                    }
                }
            }
            catch (ApiClientException exception)
            {
                await Alert.ShowFromException(exception);
            }
            finally
            {
                // Reset the cache to load the latest overview
                App.AppManager.UserManager.OverviewCacher.InvalidateCache();
                App.AppManager.UserManager.OverviewCacher.LoadResponse(CachedOverviewLoaded, OverviewLoaded, OverviewLoadError);
            }
        }

        /// <summary>
        /// The card is removed from the top and up-next lists before the server call, so it
        /// disappears at once. If DismissOverviewItem throws, the ApiClientException reaches
        /// UpNextElement_Closed's catch, and its reload redraws from the server.
        /// </summary>
        private async Task DismissItem(BaseItemViewModel viewModel)
        {
            if (viewModel.ItemModel == null) return;

            topViewModels.Remove(viewModel);
            upNextViewModels.Remove(viewModel);

            App.AppManager.TrackingManager.TrackUpNextCardRemoved(viewModel.ItemModel.Type);

            await App.AppManager.MainApiClient.DismissOverviewItem(viewModel.ItemModel.Type, viewModel.ItemModel.SessionKey);
        }

        /// <summary>
        /// Each of the four link handlers appends the same campaign query string to a fixed or
        /// localized address and opens it through ExitWarning.
        /// </summary>
        private async void FaqSeeAll_Clicked(object? sender, EventArgs e)
        {
            string url = "https://support.northwindlabs.example/support/home?utm_source=flow_app&utm_medium=app&utm_campaign=App_HomePageFaq";
            await ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(url));
        }

        private async void LongTermUse_Clicked(object? sender, EventArgs e)
        {
            string url = Lang.WebsiteLongTermUseUrl + "?utm_source=flow_app&utm_medium=app&utm_campaign=App_HomePageFaq";
            await ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(url));
        }

        private async void HearFromUsers_Clicked(object? sender, EventArgs e)
        {
            string url = Lang.UserReviewsUrl + "?utm_source=flow_app&utm_medium=app&utm_campaign=App_HomePageFaq";
            await ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(url));
        }

        private async void SafetyAndPrecautions_Clicked(object? sender, EventArgs e)
        {
            string url = Lang.WebsiteSafetyAndPrecautionsUrl + "?utm_source=flow_app&utm_medium=app&utm_campaign=App_HomePageFaq";
            await ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(url));
        }

        private void ExpandableView_Expanding(Element obj, double targetHeight, uint animationTime)
        {
            ViewUtils.MakeExpandableElementVisible(ScrollView, obj, targetHeight, animationTime);
        }

        /// <summary>
        /// For example, the fifth tap by a user whose address passes IsFlowEmailAddress pushes the
        /// debug menu and resets the count to 0. A non-matching user's taps are counted but open
        /// nothing.
        /// </summary>
        private void Copyright_Clicked(object? sender, EventArgs e)
        {
            // For debug
            copyrightClicks++;

            if (copyrightClicks == 5 && App.AppManager.UserManager.CurrentUser?.Email?.IsFlowEmailAddress() == true)
            {
                Navigation.PushAsync(new Pages.DebugPage.DebugMenuPage());
                copyrightClicks = 0;
            }
        }

        private string GetVersionString()
        {
            return $"© Northwind Labs, v{VersionTracking.CurrentVersion}";
        }
    }
}
