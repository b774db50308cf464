/*
 * Shows a headset's licence account. On load it finds the licence account, falling back to the
 * locally stored one, and picks the licence for the serial-locked or connected headset. From that
 * licence it fills the plan label, the too-many-members notice, the members list and the paused
 * and trial frames. LoadDataAsync sets currentLicense before those steps run, because the plan
 * label and the summary row at the top of the members list both read it. Adding a member either
 * opens the add-member page, when the customer account exists, or loops through an action sheet of
 * registered headsets, opening each chosen one's page in a ManageMemberDialog popup until the user
 * goes back.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Flow.Maui.Localization;
using Flow.Maui.Services.Devices;
using Flow.Maui.Services.Ecommerce;
using Flow.Maui.Services.Licensing;
using Flow.Maui.SubPages.Licensing.Helpers;
using Flow.Maui.SubPages.Support;
using Flow.Maui.ViewModels;
using Flow.Maui.Views;
using System.ComponentModel;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Localize = Flow.Maui.Services.Devices.Localize;
using License = Flow.Maui.Services.Licensing.License;
namespace Flow.Maui.SubPages.Licensing;

public partial class HeadsetAccountSubPage : BaseSubPage
{
	/// <summary>
	/// Used only to create the customer portal session for the payment method link.
	/// </summary>
	private readonly IEcommerceService rechargeService;
	private readonly Services.Licensing.ILicenseService licenseService;
	private readonly IFlowDeviceService flowDeviceService;
	private readonly IRouter router;
	private readonly ILocalize localizationService;
	/// <summary>
	/// The licence the page shows. It is set by LoadDataAsync and read by SetPlanLabel and
	/// EntitlementSummary, so it is null until the first load has picked a licence.
	/// </summary>
	private License? currentLicense;
	private IBrowser browser;
	/// <summary>
	/// Heads the list of choices built in AddMemberButton_Clicked as entry 0, and its IsOwner is
	/// passed to the dialog model made for each registered device.
	/// </summary>
	private ManageEditMemberViewModel viewModel = new ManageEditMemberViewModel();

	public HeadsetAccountSubPage(
		Services.Licensing.ILicenseService licenseService,
		IEcommerceService rechargeService,
		IFlowDeviceService flowDeviceService,
		IRouter router,
		IBrowser browser,
		ILocalize localizationService
	)
	{
		InitializeComponent();
		this.rechargeService = rechargeService;
		this.licenseService = licenseService;
		this.flowDeviceService = flowDeviceService;
		this.router = router;
		this.browser = browser;
		this.localizationService = localizationService;
	}

	/// <summary>
	/// Resolves every service from the running app's provider through the private constructor. The
	/// title and toolbar back button are set only on this path, not when the services are passed in
	/// directly.
	/// </summary>
	public HeadsetAccountSubPage() : this(IPlatformApplication.Current!.Services)
	{
		Title = Lang.Settings_HeadsetAccountHeader;
		ShowToolbarBackButton = true;
	}

	/// <summary>
	/// Each GetRequiredService call throws if its service is not registered, so a missing
	/// registration fails when the page is created.
	/// </summary>
	private HeadsetAccountSubPage(IServiceProvider services) : this(
		services.GetRequiredService<Services.Licensing.ILicenseService>(),
		services.GetRequiredService<IEcommerceService>(),
		services.GetRequiredService<IFlowDeviceService>(),
		services.GetRequiredService<IRouter>(),
		services.GetRequiredService<IBrowser>(),
		services.GetRequiredService<ILocalize>())
	{
	}

	/// <summary>
	/// Starts a fresh load each time the page comes back. The returned task is not awaited, and it
	/// completes at once anyway.
	/// </summary>
	public override void OnReopen()
	{
		this.LoadDataAsync();
	}

	public override Task LoadDataAsync()
	{
		// The load runs inside WithBusy and its task is discarded, so this method returns a
		// completed task straight away and callers cannot wait for the data.
		_ = this.WithBusy(async () =>
		{
			var account = await licenseService.GetLicenceAccountAsync();
			// With no account yet, the local account is loaded and asked for again. It may still
			// be null, in which case a null customer id is passed on below.
			if (account == null)
			{
				await licenseService.LoadLocalLicenseAccountAsync();
				account = await licenseService.GetLicenceAccountAsync();
			}
			var busyActions = new BusyActions(this.WithBusy);
			// A serial number locked by BusyActions takes precedence over the currently connected
			// headset's.
			var serialNumber = busyActions.IsSerialLocked ? busyActions.LockedSerialNumber : flowDeviceService.ConnectedDevice?.SerialNumber;

			License license = await licenseService.GetLatestLicenseFromCustomerIdAsync(account?.CustomerId, deviceSerialNumber: serialNumber);
			// When no licence is found, a current placeholder licence is used instead, taking its
			// serial number from the connected headset.
			license = license ?? new License
			{
				DeviceSerialNumber = flowDeviceService.ConnectedDevice!.SerialNumber,
				IsCurrent = true,
			};

			// Must be set before the calls below: SetPlanLabel reads it, and so does LoadMembers
			// through EntitlementSummary.
			currentLicense = license;

			await SetCancelMembersButtonStates();
			await SetPlanLabel();
			await LoadMembers();

			// This code only ever shows the paused and trial frames and never hides them, so once
			// shown they stay visible across reloads.
			if (this.currentLicense.Status == LicenseState.Paused)
			{
				SubscriptionPausedFrame.IsVisible = true;
			}

			if (account != null)
			{
				if (account.Trial)
				{
					ActivationCodeFrame.IsVisible = true;
					ActivationCodeLabel.Text = Lang.TrialBodyText;
				}
			}
		});

		return Task.CompletedTask;
	}

	public async Task SetPlanLabel()
	{
		// Hidden first so that it stays hidden when SetPlanFrame returns no type.
		this.PlanFrame.IsVisible = false;
		LicenseType? licenseType = await licenseService.SetPlanFrame(currentLicense?.Type);
		if (licenseType != null)
		{
			this.PlanLabel.Text = LicenseService.LicenseTypeToString(licenseType.Value);
			// For a trial, the plain plan name is replaced by the trial text with the remaining
			// period from GetTrialPeriodRemaining.
			if (licenseType == LicenseType.Trial && currentLicense != null)
			{
				PlanLabel.Text = string.Format(Lang.HeadsetAccountPage_TrialWithDaysRemaining, licenseService.GetTrialPeriodRemaining(currentLicense));
			}
			this.PlanFrame.IsVisible = true;
		}
	}

	/// <summary>
	/// Counts the accounts associated with the customer plus one, then takes up to that many
	/// licence holder rows. The too-many-members notice appears when three or more rows come back.
	/// For example, two associated accounts give a count of 3; with three or more holders, three
	/// rows are taken and the notice is shown, but with only two holders Take returns two and the
	/// notice is left unchanged.
	/// </summary>
	private async Task SetCancelMembersButtonStates()
	{
		var user = await licenseService.GetLicenceAccountAsync();
		// Without an account there is nothing to count, and the notice is left unchanged.
		if (user == null)
		{
			return;
		}
		var currentLicenceHoldersCount = (await licenseService.GetAssociatedAccountsAsync(user.CustomerId)).Count();

		var models = await LicenseHelpers.MapLicenceHoldersToViewModelsAsync(licenseService, currentLicenceHoldersCount + 1);
		if (models.Count >= 3)
		{
			TooManyMembersFrame.IsVisible = true;
		}
	}

	public void UpdateMembersList(List<ManageEditMemberViewModel>? members, int count)
	{
		// On a null list or a zero count, the members list keeps whatever it showed before.
		if (members == null || count == 0)
		{
			return;
		}

		var friendlyName = EntitlementSummary();

		// The summary row is inserted into the caller's own list, so after this call that list has
		// one more entry than count.
		if (!string.IsNullOrWhiteSpace(friendlyName))
		{
			members.Insert(0, new ManageEditMemberViewModel
			{
				Title = Lang.HeadsetAccountPage_IAmCurrentLicence,
				Tag = friendlyName,
				DaysLeftText = "",
				IsOwner = false,
				FlowDevice = null,
			});
		};

		// Clearing the items source before setting it makes the layout rebuild its rows even when
		// the same list instance is passed again, since setting an equal value does not count as a
		// change.
		BindableLayout.SetItemsSource(this.MembersList, null);
		BindableLayout.SetItemsSource(this.MembersList, members);
		// Each row is given 50 units, capped by the page constant; for example, four rows ask for
		// 200 unless the cap is lower.
		this.MembersList.HeightRequest = Math.Min(Constants.Pages.HeadsetListViewHeightMaxPx, 50 * members.Count);
	}

	public async Task LoadMembers()
	{
		var members = await licenseService.GetLicenceHolderViewModelsAsync();
		UpdateMembersList(members, members.Count);
		// The frame shows only when there is at least one licence holder, because an empty list is
		// returned from UpdateMembersList unchanged.
		this.MembersFrame.IsVisible = members != null && members.Count > 0;
	}

	/// <summary>
	/// Builds the summary row's tag: the product name for the plan when planNameProducts has one,
	/// otherwise the licence type's own text, followed by the member limit with the words before
	/// the number stripped. The limit is one more than the entitlement's NumberOfMembers. The regex
	/// replaces a run of non-digits followed by number-and-text groups with the last such group, so
	/// a text such as "Up to 4 members" becomes "4 members", and text with no digit followed by
	/// more text is left as it is.
	/// </summary>
	private string? EntitlementSummary()
	{
		if (currentLicense == null)
		{
			return null;
		}
		var licenseType = licenseService.MapLicenseTypeToPlanType(currentLicense!.Type);
		var entitlement = licenseService.GetEntitlements(licenseType);
		return $"{licenseService.planNameProducts?.GetValueOrDefault(entitlement.PlanName)?.Name ?? LicenseService.LicenseTypeToString(licenseType)} {Regex.Replace(Lang.HeadsetAccountPage_UpTo(entitlement.NumberOfMembers + 1), @"\D+(\d+\D+)+", "$1")}";
	}

	private async void AddMemberButton_Clicked(object? sender, EventArgs e)
	{
		// The number of rows currently bound to MembersList, or 0 when nothing is bound.
		var membersCountUI = BindableLayout.GetItemsSource(this.MembersList) is IList<ManageEditMemberViewModel> membersList ? membersList.Count : 0;
		var membersCount = await LicenseHelpers.GetHeadsetUserCountAsync(licenseService, membersCountUI);
		var user = await licenseService.GetLicenceAccountAsync();
		var customer = await licenseService.GetLicenceCustomerAccountAsync(user.CustomerId);
		// When the customer account exists, the add-member page is queued and the picker below is
		// not shown.
		if (customer.Exists == true)
		{
			await router.GoTo(NavigationLocator.Queue(nameof(AddHeadsetAccountMemberSubPage)));
			return;
		}

		var devices = new List<ManageEditMemberViewModel> { viewModel };

		// Each registered device gets a dialog model built with viewModel.IsOwner. Devices whose
		// model reports an owner are left out; the rest become picker entries titled with the
		// localized product text and tagged with their serial number.
		foreach(var device in flowDeviceService.RegisteredDevices)
		{
			var dialogueViewModel = new ManageMemberDialogViewModel(false, device.SerialNumber, viewModel.IsOwner, false);
			Debug.WriteLine($"🗝️🗝️🗝️ ManageDeviceViewModelId: {dialogueViewModel.Id} 🗝️🗝️🗝️");
			if (dialogueViewModel.IsOwner)
			{
				continue;
			}
			dialogueViewModel.FlowDevice = device;
			var flowDeviceWhoisSubPage = new FlowDeviceWhoisSubPage(flowDeviceService);
			var lm = new LocalizeModel(null, "", Localize._(Localize.YOUR_PRODUCT), device.SerialNumber!);
			devices.Add(new ManageEditMemberViewModel
			{
				Title = $"{lm.Localized}",
				IsOwner = false,
				Tag = device.SerialNumber,
				Page = flowDeviceWhoisSubPage,
				DaysLeftText = "",
				FlowDevice = device,
			});
		}

		ManageEditMemberViewModel? model = null;
		ActionSheetButtonLayout? result;
		do
		{
			model = null;
			var items = new List<string>();
			var index = 0;
			foreach (var device in devices)
			{
				// Each entry starts with its index and a colon, which is how the chosen text is
				// mapped back to devices below; for example, a choice starting "1:" selects
				// devices[1].
				items.Add($"{index}: {device.Title} ({device.Tag ?? ""})");
				++index;
			}

			var selectedDescription = await App.Current!.MainPage!.DisplayActionSheetAsync($"{Lang.AddInviteDialog_QrCodeDescription} {Lang.AddInviteDialog_Helper}", Lang.Dialogues_Back, Lang.Who_DialogOK, items.ToArray());
			// Back, a dismissed sheet, or an entry starting with the arrow marker ends the picker.
			if (selectedDescription == Lang.Dialogues_Back || selectedDescription == null || selectedDescription.StartsWith("↓ "))
			{
				return;
			}
			try
			{
				// Text without a colon makes IndexOf return -1 and Substring throw, and a
				// non-number or out-of-range index also throws. Each of these cases reports an
				// error and leaves the picker.
				var selectedIndexAsString = selectedDescription!.Substring(0, selectedDescription!.IndexOf(":"));
				Debug.WriteLine(selectedIndexAsString);
				var selectedIndex = int.Parse(selectedIndexAsString);
				var selected = devices[selectedIndex];
				model = selected;
			}
			catch (Exception ex)
			{
				await this.HandleErrorAsync($"{Lang.AddMemberSubPage_Error_Title} Central Controller selection Code: 3NooCAptt4LdoTD3lUWK5HOjaBc[selectedDescription:{selectedDescription}]", ex);
				return;
			}

			if (model == null)
			{
				continue;
			}
			if (selectedDescription == null)
			{
				return;
			}
			// The text after the index colon is wrapped as a query string and parsed, and the
			// resulting pairs are shown in an alert before the page is opened.
			var selectedIndexHelpMessage = selectedDescription.Substring(selectedDescription.IndexOf(":") + 1);
			var query = "Query parameters:" + (selectedIndexHelpMessage == null ? " " : $" [{selectedIndexHelpMessage}] ");
			var queryParameters = DeepLinking.ParseQueryParameters(query, "");
			await DisplayAlert(
				Lang.Dialogues_ObsoleteDialogHeader,
				$"SubPage[{model.Page?.GetType().Name ?? ""}]\n[{selectedIndexHelpMessage}]\n------------------------------\n{queryParameters.Select(i => $"{i.key}={i.value}").JoinBy("\n")}",
				Lang.Dialogues_Back
			);

			// The activation page is run through the router instead of the popup, and the picker
			// is then shown again because model is still set.
			if(model.Page?.GetType() == typeof(ActivateHeadsetSubPage))
			{
                await (IPlatformApplication.Current?.Services?.GetService<IRouter>()!).RunPath(nameof(ActivateHeadsetSubPage));
				continue;
			}

			// A new dialog model for the chosen entry supplies the page title and the popup's
			// binding context.
			var dialogueViewModel = new ManageMemberDialogViewModel(false, model.Tag, model.IsOwner, false);
			
			model.Page.Title = dialogueViewModel.Title;
			dialogueViewModel.FlowDevice = model.FlowDevice;
			Debug.WriteLine($"🗝️ 🗝️ dialogueViewModel📲 {dialogueViewModel.FlowDevice == null}");
			// Opens the entry's page in a ManageMemberDialog popup and waits for it to close. The
			// loop then shows the picker again, since model is still set.
			result = (ActionSheetButtonLayout?)await Navigation.ShowPopupAsync((new ManageMemberDialog(localizationService, model.Page!)
			{
				BindingContext = dialogueViewModel,
			}));
			Debug.WriteLine($"Result is a  💕🧡💛💚💙💜 {result}");
		} while(model != null);
	}

	/// <summary>
	/// Opens a customer portal session for the account's customer in the browser. A session without
	/// a URL throws instead of opening.
	/// </summary>
	private async void ManagePaymentMethodLabel_Tapped(object? sender, TappedEventArgs e)
	{
		var user = await licenseService.GetLicenceAccountAsync();
		var openPortalInfo = await rechargeService.CreateStripeCustomerPortalSessionAsync(user.CustomerId);
		await this.browser.OpenAsync(openPortalInfo.WebSiteUrlString ?? throw new Exception("⁉️ Missing required information to open."), AppHelpers.GetBrowserLaunchOptions("HeadsetAccountSubPage.ManagePaymentMethodLabel_Clicked"));
	}

    #region [ -- Data templates -- ]

    /// <summary>
    /// A row template for a menu list. Its rows are a 12-unit band, the content row, another
    /// 12-unit band and a 1-unit divider row. Its columns are 70 for the icon, the remaining width
    /// for title and description, and 40 for the menu button. Tapping the row runs the bound
    /// ItemTappedCommand.
    /// </summary>
    DataTemplate menuIndividualItem = new DataTemplate(() =>
    {
        var itemTapGesture = new TapGestureRecognizer();
        itemTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, "ItemTappedCommand");

        // Account Icon
        var accountIcon = new Image
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            HeightRequest = 42,
            WidthRequest = 42
        };
        accountIcon.SetBinding(Image.SourceProperty, "Icon");
        Grid.SetRow(accountIcon, 1);
        Grid.SetColumn(accountIcon, 0);

        var titleLabel = new Label
        {
            Margin = new Thickness(0),
            Style = (Style)Application.Current!.Resources["TextLabelBlack"]
        };
        titleLabel.SetBinding(Label.TextProperty, "Title");

        var descriptionLabel = new Label
        {
            Margin = new Thickness(0),
            Style = (Style)Application.Current!.Resources["TextLabelBlack"],
            TextColor = (Color)Application.Current!.Resources["TwilightGreyColor"]
        };
        descriptionLabel.SetBinding(Label.TextProperty, "Description");

        var textStack = new StackLayout
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.Center,

            Children =
            {
                titleLabel,
                descriptionLabel
            }
        };
        Grid.SetRow(textStack, 1);
        Grid.SetColumn(textStack, 1);

        // Menu Btn
        var menuIcon = new Image
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            HeightRequest = 24,
            WidthRequest = 24,
            Source = new FileImageSource
            {
                File = "more_icon_vertical.png",
            }
        };
        menuIcon.SetBinding(VisualElement.IsVisibleProperty, "IsMenuButtonVisible");
        Grid.SetRow(menuIcon, 1);
        Grid.SetColumn(menuIcon, 2);

        var menuTapGesture = new TapGestureRecognizer();
        menuTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, "ShowMenuCommand");

        // A transparent box over the menu icon, in the same cell, takes the taps for
        // ShowMenuCommand and is enabled only while the icon is visible.
        var menuButton = new BoxView
        {
            BackgroundColor = Colors.Transparent,
            GestureRecognizers =
            {
                menuTapGesture
            }
        };
        menuButton.SetBinding(VisualElement.IsEnabledProperty, "IsMenuButtonVisible");
        Grid.SetRow(menuButton, 1);
        Grid.SetColumn(menuButton, 2);

        // Divider
        var divider = new BoxView
        {
            HeightRequest = 1,
            Color = (Color)Application.Current!.Resources["DefaultBackgroundColorDark"]
        };
        // Spans all three columns in the last, 1-unit row.
        divider.SetBinding(VisualElement.IsVisibleProperty, "IsDividerVisible");
        Grid.SetRow(divider, 3);
        Grid.SetColumn(divider, 0);
        Grid.SetColumnSpan(divider, 3);

        return new Grid
        {
            ColumnSpacing = 0,
            RowSpacing = 0,

            RowDefinitions =
            {
                new RowDefinition
                {
                    Height = new GridLength(12)
                },
                new RowDefinition
                {
                    Height = new GridLength(1, GridUnitType.Star)
                },
                new RowDefinition
                {
                    Height = new GridLength(12)
                },
                new RowDefinition
                {
                    Height = new GridLength(1)
                }
            },

            ColumnDefinitions =
            {
                new ColumnDefinition
                {
                    Width = new GridLength(70)
                },
                new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star)
                },
                new ColumnDefinition
                {
                    Width = new GridLength(40)
                }
            },

            GestureRecognizers =
            {
                itemTapGesture
            },

            Children =
            {
                accountIcon,
                textStack,
                menuIcon,
                menuButton,
                divider
            }
        };
    });

    #endregion
}
