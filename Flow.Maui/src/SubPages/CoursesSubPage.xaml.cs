/*
 * Shows a behavioural therapy program as two lists, recommended up-next items and all courses, and
 * opens a chat session or course content when an entry is tapped. The constructor fills both lists
 * with placeholders. On each appearance the program cacher gets three callbacks, and both the
 * cached and the fresh callback go through ShowProgram. ShowProgram rebuilds and rebinds both
 * collections, then grays out every entry when the program reports a mandatory home item. A grayed
 * up-next item refuses to start, while a grayed course opens in disabled mode.
 */
using Acr.UserDialogs;
using CommunityToolkit.Maui.Core;
using Flow.Maui.Api;
using Flow.Maui.Api.V2;
using Flow.Maui.Localization;
using Flow.Maui.Managers;
using Flow.Maui.Models;
using Flow.Maui.ViewModels;
using Flow.Maui.Views;
using Flow.Maui.Views.Cells.Courses;
using Microsoft.Maui.Graphics;

namespace Flow.Maui.SubPages;

public partial class CoursesSubPage : BaseSubPage
{
	/// <summary>
	/// Each program load replaces these with new instances rather than clearing them, so every
	/// setup method must call SetItemsSource again to rebind.
	/// </summary>
	private FasterObservableCollection<BaseItemViewModel> upNextViewModels = new FasterObservableCollection<BaseItemViewModel>();
	private FasterObservableCollection<BaseItemViewModel> allCoursesViewModels = new FasterObservableCollection<BaseItemViewModel>();

	public CoursesSubPage()
	{
		InitializeComponent();

		Title = Lang.BottomNavigationBar_Courses;
		ShowBottomNavigationBar = true;

		BindableLayout.SetItemTemplateSelector(UpNextRoot, new CoursesTemplateSelector());
		BindableLayout.SetItemTemplateSelector(AllCoursesRoot, new CoursesTemplateSelector());
		InitItemPlaceholders();
	}

	private void InitItemPlaceholders()
	{
		upNextViewModels.Clear();
		upNextViewModels.Add(new ItemPlaceholderViewModel());
		BindableLayout.SetItemsSource(UpNextRoot, upNextViewModels);
		allCoursesViewModels.Clear();
		// Enumerable.Repeat adds the same placeholder instance twice, giving two skeleton course
		// cards until a program arrives.
		allCoursesViewModels.AddRange(Enumerable.Repeat(new CoursePlaceholderViewModel(), 2));
		BindableLayout.SetItemsSource(AllCoursesRoot, allCoursesViewModels);
	}
	
	public override async void OnAppeared()
	{
		base.OnAppeared();

		// Runs on every appearance, so both lists are rebuilt each time a callback delivers a
		// program.
		await App.AppManager.UserManager.BehaviouralTherapyProgramCacher.LoadResponse(CachedProgramLoaded, ProgramLoaded, ProgramLoadError);
	}

	private void CachedProgramLoaded(BehaviouralTherapyProgramResponseModel? loadedProgram) {
		ShowProgram(loadedProgram);
	}

	private void ProgramLoaded(BehaviouralTherapyProgramResponseModel? loadedProgram, bool? isUpdated) {
		// Only an explicit false skips the redraw; a null isUpdated still redraws.
		if (isUpdated == false) return;
		ShowProgram(loadedProgram);
	}
	
	private void ShowProgram(BehaviouralTherapyProgramResponseModel? program) {
		SetupUpNextItems(program);
		SetupCourses(program);
		// Must run after both setup calls because it walks the freshly created collections; called
		// earlier, it would gray out the replaced ones.
		HandleMandatoryItem(program);
	}
	
	private void SetupUpNextItems(BehaviouralTherapyProgramResponseModel? program) {
		upNextViewModels = new FasterObservableCollection<BaseItemViewModel>();
		// The null-forgiving operator makes a non-null program a precondition of all three setup
		// methods.
		if (program!.RecommendedItems != null && program.RecommendedItems.Any()) {
			foreach (ItemModel itemModel in program.RecommendedItems) {
				// Recommended items are forced to be non-dismissible before they are wrapped in
				// view models.
				itemModel.IsDismissible = false;
			}
			upNextViewModels.AddRange(program.RecommendedItems.Select(item => new ItemViewModel(item)));
		}
		
		foreach (BaseItemViewModel item in upNextViewModels) {
			item.Clicked += UpNextElement_Clicked;
		}

		// With no recommended items, the label and the list are both hidden.
		UpNextLabel.IsVisible = upNextViewModels.Any();
		UpNextRoot.IsVisible = upNextViewModels.Any();
		BindableLayout.SetItemsSource(UpNextRoot, upNextViewModels);
	}

	private void SetupCourses(BehaviouralTherapyProgramResponseModel? program) {
		allCoursesViewModels = new FasterObservableCollection<BaseItemViewModel>();
		if (program!.Courses != null && program.Courses.Count > 0) {
			allCoursesViewModels.AddRange(program.Courses.Select(courseModel => new CourseViewModel(courseModel)));
		}
		
		foreach (BaseItemViewModel item in allCoursesViewModels) {
			item.Clicked += Course_Clicked;
		}

		BindableLayout.SetItemsSource(AllCoursesRoot, allCoursesViewModels);
	}
	
	private void HandleMandatoryItem(BehaviouralTherapyProgramResponseModel? program) {
		if (program!.HomeHasMandatoryItem) {
			foreach (BaseItemViewModel item in upNextViewModels) {
				item.IsGrayedOut = true;
			}
			foreach (BaseItemViewModel item in allCoursesViewModels) {
				item.IsGrayedOut = true;
			}
		}
	}

	private async void ProgramLoadError(ApiClientException exception) {
		await Alert.ShowFromException(exception);
	}
	
	private async void UpNextElement_Clicked(object? sender, EventArgs e) {
		if (sender is ItemViewModel itemViewModel) {
			// Mandatory-item graying blocks starting a session; an alert is shown instead.
			if (itemViewModel.IsGrayedOut) {
				Alert.ShowSafe(Lang.CoursesSubPage_CantStartMandatorySession_Message,
							   Lang.CoursesSubPage_CantStartMandatorySession_Title, Lang.Alert_ok);
				return;
			}

			// The loading dialog is disposed when the using block ends, which happens after the
			// session page has been presented.
			using (UserDialogs.Instance.Loading(String.Empty, maskType: MaskType.None)) {
				// Items without an Id fall through silently, with no session and no navigation.
				if (itemViewModel.ItemModel?.Id is { } id) {
					ChatSubPage? sessionSubPage = await ChatSubPage.InitStartedSessionChatSubPage(id);
					if (sessionSubPage != null && ParentContainer != null) {
						await ParentContainer.PresentSubPage(sessionSubPage, SubPageTransition.SlideHorizontal);
					}
				}
			}
		}
	}

	private async void Course_Clicked(object? sender, EventArgs e)
	{
		if (ParentContainer == null) return;

		if (sender is CourseViewModel courseViewModel) {
			// Unlike up-next items, a grayed course still opens, but its content view model is
			// marked disabled.
			CourseContentViewModel vm = new CourseContentViewModel(courseViewModel.CourseModel) {
				IsDisabled = courseViewModel.IsGrayedOut
			};
			await ParentContainer.PresentSubPage(new CourseContentSubPage {
				BindingContext = vm,
			}, SubPageTransition.SlideHorizontal);
		}
	}
	
	void ActivityChartsItem_Tapped(object? sender, EventArgs e) {
		if (ParentContainer == null) return;

		// Activity charts have a separate page per platform: iOS gets its own page and every other
		// platform gets the Android one.
		if (DeviceInfo.Platform == DevicePlatform.iOS) {
			_ = ParentContainer.PresentSubPage(new ActivityChartsSubPageIos(), SubPageTransition.SlideHorizontal);
		} else {
			_ = ParentContainer.PresentSubPage(new ActivityChartsSubPageAndroid(), SubPageTransition.SlideHorizontal);
		}
	}
	
	void ArchiveItem_Tapped(object? sender, EventArgs e) {
		if (ParentContainer == null) return;

		_ = ParentContainer.PresentSubPage(new ArchiveSubPage(), SubPageTransition.SlideHorizontal);
	}
}
