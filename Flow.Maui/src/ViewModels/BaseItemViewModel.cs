/*
 * A base for dashboard cards: it exposes display properties, most read from an optional ItemModel
 * with fallbacks when there is none. Taps on the card and on its close button become Clicked and
 * Closed events through commands built in the constructor. Derived classes override the virtual
 * properties to supply content. A click is ignored while the previous one is less than half a
 * second old, so a quick double tap raises Clicked once.
 */
using System.Windows.Input;
using Flow.Maui.Utils;
using Flow.Maui.Localization;
using Flow.Maui.Models;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Flow.Maui.ViewModels;

/// <summary>
/// Class that represents a base dashboard item view model
/// </summary>
public abstract class BaseItemViewModel
{
	/// <summary>
	/// The stored flag; the IsGrayedOut getter ignores it when the model is marked as always
	/// enabled.
	/// </summary>
	bool isGrayedOut;
	/// <summary>
	/// Guards InvokeClicked against repeat taps while its delay runs.
	/// </summary>
	bool isClicked;

	/// <summary>
	/// Title
	/// </summary>
	public virtual string? Title => ItemModel?.Title ?? "";

    /// <summary>
    /// The session number or current day
    /// </summary>
    public virtual string? ScheduledDate => ItemModel?.LocalDateScheduled != null ? ItemModel!.LocalDateScheduled!.Value.GetNameOfTheDay() : Lang.ProgramOverviewSessionViewModel_Today;

	/// <summary>
	/// Indicates whether the item has been completed
	/// </summary>
	public virtual bool IsCompleted => ItemModel?.IsCompleted ?? false;

	/// <summary>
	/// Description
	/// </summary>
	public virtual string? Description { get; } = "";

	/// <summary>
	/// Icon
	/// </summary>
	public virtual ImageSource? Icon { get; } = "";

	/// <summary>
	/// Image
	/// </summary>
	public virtual ImageSource? Image { get; } = "";

	/// <summary>
	/// Button text
	/// </summary>
	public virtual string? ButtonText { get; } = "";

	/// <summary>
	/// Target URL
	/// </summary>
	public virtual string? Url { get; } = "";

	/// <summary>
	/// Background color
	/// </summary>
	public virtual string? BackgroundColor => ((Color)Application.Current!.Resources["DefaultBackgroundColorLight"]).ToHexString(true) ?? "";

	/// <summary>
	/// Indication whether the close button should be shown
	/// </summary>
	public virtual bool HasCloseButton => ItemModel?.IsDismissible ?? false;

	/// <summary>
	/// Indication whether the item is locked
	/// </summary>
	public virtual bool IsLocked { get; } = false;

	/// <summary>
	/// Indication whether the item is grayed out and not enabled
	/// </summary>
	public virtual bool IsGrayedOut
	{
		// Only an AlwaysEnabled of true overrides the flag; with a null model, or with
		// AlwaysEnabled false or null, the stored flag passes through, so a stored true with
		// AlwaysEnabled null returns true.
		get => ItemModel?.AlwaysEnabled != true && isGrayedOut;
		// Stores the flag without raising any notification.
		set => isGrayedOut = value;
	}

    /// <summary>
    /// Indicates whether the ScheduledDate is today
    /// </summary>
    public virtual bool IsToday => ItemModel == null || ItemModel.LocalDateScheduled?.Date == null || ItemModel.LocalDateScheduled?.Date <= DateTimeOffset.Now.Date;

    /// <summary>
    /// Clicked event
    /// </summary>
    public event EventHandler? Clicked;

    /// <summary>
    /// The command that is executed when the item is clicked
    /// </summary>
    public ICommand ClickedCommand { get; }

    /// <summary>
    /// Closed event
    /// </summary>
    public event EventHandler? Closed;

    /// <summary>
    /// The command that is executed when the item is closed
    /// </summary>
    public ICommand ClosedCommand { get; }

    /// <summary>
    /// The dashboard item model attached to this view model
    /// </summary>
    public virtual ItemModel? ItemModel { get; }

    /// <summary>
    /// Constructor
    /// </summary>
    protected BaseItemViewModel(ItemModel? itemModel = null)
	{
        // With a null model, Title is empty, IsCompleted and HasCloseButton are false, and IsToday
        // is true.
        ItemModel = itemModel;
		// Neither command has a CanExecute, so both can always run; repeated clicks are filtered
		// inside InvokeClicked instead.
		ClickedCommand = new Command(InvokeClicked);
		ClosedCommand = new Command(InvokeClosed);
	}

	/// <summary>
	/// async void because it serves as the command's action; the handlers run synchronously before
	/// the delay starts.
	/// </summary>
	async void InvokeClicked()
	{
		if (isClicked)
		{
			return;
		}
		// The guard is set before the event is raised, so a click that arrives during the handlers
		// or the next 500 ms returns early.
		isClicked = true;
		Clicked?.Invoke(this, EventArgs.Empty);
		await Task.Delay(500);
		isClicked = false;
	}

	void InvokeClosed()
	{
		// Closed has no guard, so each tap on the close button raises it.
		Closed?.Invoke(this, EventArgs.Empty);
	}
}
