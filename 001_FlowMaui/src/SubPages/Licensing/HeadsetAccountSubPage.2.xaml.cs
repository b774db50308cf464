using Flow.Maui.ViewModels;

namespace Flow.Maui.SubPages.Licensing;

public partial class HeadsetAccountSubPage : BaseSubPage
{
    #region [ -- Data templates -- ]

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
