/*
 * Shows an archive of past sessions and videos in two collection views that tab buttons switch
 * between. The page starts with five placeholder session rows. When it appears, it first fills
 * both lists from the cached archive response, then asks the cacher to load a response and
 * rebuilds the lists only when the callback reports an update. Each rebuild creates fresh view
 * models and subscribes their Clicked events. The shared isListEnabled flag blocks further taps
 * while a chat review or video sub page is being opened.
 */
using Acr.UserDialogs;
using Flow.Maui.Api;
using Flow.Maui.Api.V2;
using Flow.Maui.Localization;
using Flow.Maui.Models;
using Flow.Maui.SubPages.ChatActivitySubPages;
using Flow.Maui.Utils;
using Flow.Maui.ViewModels;
using Flow.Maui.Views.Cells.Archive;
using Flow.Maui.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Flow.Maui.SubPages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ArchiveSubPage : BaseSubPage
{
	/// <summary>
	/// Cleared while a session or video is being opened, so a second tap is ignored; each path sets
	/// it back once its presentation finishes.
	/// </summary>
	bool isListEnabled = true;
	private readonly FasterObservableCollection<ItemViewModel> itemViewModels = new FasterObservableCollection<ItemViewModel>();
	/// <summary>
	/// Holds only the placeholder rows shown before real sessions arrive; SessionsCollectionView is
	/// later pointed at itemViewModels instead.
	/// </summary>
	private readonly FasterObservableCollection<ItemPlaceholderViewModel> itemPlaceholderViewModels = new FasterObservableCollection<ItemPlaceholderViewModel>();
	private readonly FasterObservableCollection<ArchiveVideoViewModel> videoViewModels = new FasterObservableCollection<ArchiveVideoViewModel>();

	public ArchiveSubPage()
	{
		InitializeComponent();

        Title = Lang.Archive_PageTitle;
        AllowNativeBackButton = true;
		ShowToolbarBackButton = true;

        // The videos list binds once here and InitVideos refills this same collection in place,
        // whereas the sessions view swaps its ItemsSource.
        VideosCollectionView.ItemsSource = this.videoViewModels;

        InitSessionPlaceholders();
    }

	public async override void OnAppearing()
	{
		base.OnAppearing();

		ArchiveResponseModel? cachedArchive = await App.AppManager.UserManager.ArchiveResponseCacher.LoadCachedResponse();
		if (cachedArchive != null)
		{
			// Yields once before touching the lists. On old Android the session list is filled
			// only after the transition in, elsewhere before it; videos always wait for the
			// transition.
			await Task.Delay(1);
			if (PlatformUtils.IsOldAndroid())
			{
				await WaitForTransitionIn();
			}
			InitSessions(cachedArchive.Sessions);
			await WaitForTransitionIn();
			InitVideos(cachedArchive.Videos);
		}
		await App.AppManager.UserManager.ArchiveResponseCacher.LoadResponse(async (loadedResponse, isUpdated) =>
		{
			// When the callback reports no update, the lists keep what the cached response filled
			// in.
			if (isUpdated == false)
			{
				return;
			}
			await WaitForTransitionIn();
			InitSessions(loadedResponse.Sessions);
			InitVideos(loadedResponse.Videos);
		});
	}

	private void InitSessionPlaceholders()
	{
        ItemPlaceholderViewModel[] placeholderViewModels = new ItemPlaceholderViewModel[5];
		for (int i = 0; i < 5; i++)
		{
			placeholderViewModels[i] = new ItemPlaceholderViewModel();
		}

		this.itemPlaceholderViewModels.Clear();
		this.itemPlaceholderViewModels.AddRange(placeholderViewModels);
		SessionsCollectionView.ItemsSource = this.itemPlaceholderViewModels;
    }

	private void InitSessions(IEnumerable<ItemModel>? treatmentProgramSessions)
	{
		// A null list keeps whatever the sessions view shows, such as the placeholders, while an
		// empty list replaces them with an empty view.
		if (treatmentProgramSessions == null)
			return;

		List<ItemViewModel> treatmentProgramSessionViewModels = new List<ItemViewModel>();
		foreach (ItemModel sessionModel in treatmentProgramSessions)
		{
			treatmentProgramSessionViewModels.Add(new ItemViewModel(sessionModel));
		}

		this.itemViewModels.Clear();
		this.itemViewModels.AddRange(treatmentProgramSessionViewModels);
		// Handlers are attached to the newly built view models only, after the collection has been
		// refilled.
		foreach (var viewModel in this.itemViewModels)
		{
			viewModel.Clicked += SessionCell_Clicked;
		}
		SessionsCollectionView.ItemsSource = this.itemViewModels;
    }

    private void InitVideos(IEnumerable<MessageMediaContent>? messageMediaContents)
    {
		if (messageMediaContents == null)
			return;

		List<ArchiveVideoViewModel> videoViewModels = new List<ArchiveVideoViewModel>();
		// Only media flagged as video become rows; with three items of which one is a video, the
		// collection ends with one row.
		foreach (MessageMediaContent media in messageMediaContents.Where(media => media.IsVideo))
		{
			videoViewModels.Add(new ArchiveVideoViewModel(media));
		}

		this.videoViewModels.Clear();
		this.videoViewModels.AddRange(videoViewModels);
		foreach (var viewModel in this.videoViewModels)
		{
			viewModel.Clicked += VideoCell_Clicked;
		}
    }

    private async void SessionCell_Clicked(object? sender, EventArgs e)
	{
		if (this.isListEnabled && sender is ItemViewModel viewModel)
		{
			this.isListEnabled = false;
			// The flag is restored only after the review sub page has been presented or skipped
			// for a missing id.
			await ReviewCompletedChatSession(viewModel.ItemModel?.UserSession?.Id);
			this.isListEnabled = true;
		}
	}

	private async Task ReviewCompletedChatSession(string? userSessionId)
	{
		if (userSessionId == null)
			return;

		// The loading dialog stays up through sub page setup and presentation, and the using block
		// closes it also when no sub page is returned.
		using (UserDialogs.Instance.Loading(string.Empty))
		{
			ChatSubPage? chatSubPage = await ChatSubPage.InitReviewCompletedChatSubPage(userSessionId);
			if (chatSubPage != null && ParentContainer != null)
			{
				await ParentContainer.PresentSubPage(chatSubPage, SubPageTransition.SlideHorizontal);
			}
		}
	}

	private void VideoCell_Clicked(object? sender, EventArgs e)
	{
		if (this.isListEnabled && sender is ArchiveVideoViewModel viewModel && viewModel.VideoUrl != null)
		{
			this.isListEnabled = false;
			// OpenVideo runs without being awaited and is the method that re-enables the list.
			OpenVideo(viewModel.VideoUrl);
		}
	}

	private async void OpenVideo(string videoId)
	{
		try
		{
			if (ParentContainer == null)
				return;

			await ParentContainer.PresentSubPage(new YouTubeActivitySubPage(videoId), Views.SubPageTransition.SlideHorizontal);
		}
		finally
		{
			// Runs also on the early return when ParentContainer is null, so that path does not
			// leave the list locked.
			this.isListEnabled = true;
		}
	}

	/// <summary>
	/// Shows the sessions list and swaps the active and inactive tab styles from application
	/// resources; VideosButton_Clicked mirrors this.
	/// </summary>
	private void SessionsButton_Clicked(object? sender, EventArgs e)
	{
		SessionsCollectionView.IsVisible = true;
		VideosCollectionView.IsVisible = false;
		SessionsTabItem.Style = (Style)Application.Current.Resources["TabBarActiveText"];
		VideosTabItem.Style = (Style)Application.Current.Resources["TabBarInactiveText"];
	}

	private void VideosButton_Clicked(object? sender, EventArgs e)
	{
		SessionsCollectionView.IsVisible = false;
		VideosCollectionView.IsVisible = true;
		SessionsTabItem.Style = (Style)Application.Current.Resources["TabBarInactiveText"];
		VideosTabItem.Style = (Style)Application.Current.Resources["TabBarActiveText"];
	}
}
