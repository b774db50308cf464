using System.Globalization;
using CommunityToolkit.Maui.Core.Extensions;
using Flow.Maui.Localization;
using Flow.Maui.Model;
using Flow.Maui.Views;
using Microsoft.Maui.Controls.Shapes;
using Lang = Flow.Maui.Localization.Lang;

namespace Flow.Maui.SubPages.NetPromoterScore; 

[XamlFilePath("SubPages/NetPromoterScore/NetPromoterScoreSubPage.xaml")]
public partial class NetPromoterScoreSubPage : BaseSubPage {
    private readonly AppointmentController appointmentController;

    private Grid Grid;
    private Border Score0;
    private Border Score1;
    private Border Score2;
    private Border Score3;
    private Border Score4;
    private Border Score5;
    private Border Score6;
    private Border Score7;
    private Border Score8;
    private Border Score9;
    private Border Score10;
    private Label Label0;
    private Label Label1;
    private Label Label2;
    private Label Label3;
    private Label Label4;
    private Label Label5;
    private Label Label6;
    private Label Label7;
    private Label Label8;
    private Label Label9;
    private Label Label10;
    private Label FeedbackQuestion;
    private Frame FeedbackInput;
    private PlainTextEditor FeedbackTextInput;
    private LargeButton SendFeedbackButton;

    public NetPromoterScoreSubPage() {
        appointmentController = AppointmentController.GetInstance();

        InitializeComponent();
    }

    private void InitializeComponent() {
        BackgroundColor = Colors.White;

        var stackLayout = new StackLayout {
            VerticalOptions = LayoutOptions.FillAndExpand,
            Padding = new Thickness(0, 15)
        };

        stackLayout.Children.Add(new Label {
            Text = Lang.NetPromoterScoreScreen_Question_1,
            Margin = new Thickness(15, 30, 15, 30),
            Style = GetResource<Style>("TitleBrandonDark")
        });

        Grid = new Grid {
            Margin = new Thickness(15, 0),
            Padding = new Thickness(1),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = Colors.White,
            ColumnSpacing = 0,
            RowSpacing = 10
        };
        Grid.RowDefinitions.Add(new RowDefinition(new GridLength(50)));
        Grid.RowDefinitions.Add(new RowDefinition(new GridLength(50)));
        for (var column = 0; column < 21; column++) {
            GridLength width;
            if (column == 0 || column == 20) {
                width = new GridLength(1.1, GridUnitType.Star);
            } else if (column % 2 == 1) {
                width = new GridLength(1);
            } else {
                width = GridLength.Star;
            }

            Grid.ColumnDefinitions.Add(new ColumnDefinition(width));
        }

        var outline = new RoundedBorderFrame {
            Margin = new Thickness(-2),
            StrokeThickness = 1,
            Stroke = GetResource<Color>("InputLines"),
            HorizontalOptions = LayoutOptions.FillAndExpand
        };
        PlaceInGrid(outline, 0, 0, 21);
        Grid.Children.Add(outline);

        for (var column = 1; column < 20; column += 2) {
            var separator = new BoxView {
                Color = GetResource<Color>("InputLines")
            };
            PlaceInGrid(separator, column, 0, 1);
            Grid.Children.Add(separator);
        }

        Score0 = AddScore(0, new RoundRectangle { CornerRadius = new CornerRadius(20, 0, 20, 0) });
        Score1 = AddScore(1, null);
        Score2 = AddScore(2, null);
        Score3 = AddScore(3, null);
        Score4 = AddScore(4, null);
        Score5 = AddScore(5, null);
        Score6 = AddScore(6, null);
        Score7 = AddScore(7, null);
        Score8 = AddScore(8, null);
        Score9 = AddScore(9, null);
        Score10 = AddScore(10, new RoundRectangle { CornerRadius = new CornerRadius(0, 20, 0, 20) });

        Label0 = AddRatingLabel(0, 7, Lang.NetPromoterScoreScreen_Very_Bad, TextAlignment.Start);
        Label1 = AddRatingLabel(2, 7, Lang.NetPromoterScoreScreen_Mostly_Bad, TextAlignment.Start);
        Label2 = AddRatingLabel(4, 7, Lang.NetPromoterScoreScreen_Mostly_Bad, TextAlignment.Start);
        Label3 = AddRatingLabel(6, 7, Lang.NetPromoterScoreScreen_Somewhat_Bad, TextAlignment.Start);
        Label4 = AddRatingLabel(8, 7, Lang.NetPromoterScoreScreen_Somewhat_Bad, TextAlignment.Start);
        Label5 = AddRatingLabel(10, 7, Lang.NetPromoterScoreScreen_Neutral, TextAlignment.Start);
        Label6 = AddRatingLabel(12, 7, Lang.NetPromoterScoreScreen_Somewhat_Good, TextAlignment.Start);
        Label7 = AddRatingLabel(14, 7, Lang.NetPromoterScoreScreen_Somewhat_Good, TextAlignment.Start);
        Label8 = AddRatingLabel(12, 5, Lang.NetPromoterScoreScreen_Moderately_Good, TextAlignment.End);
        Label9 = AddRatingLabel(14, 5, Lang.NetPromoterScoreScreen_Mostly_Good, TextAlignment.End);
        Label10 = AddRatingLabel(16, 5, Lang.NetPromoterScoreScreen_Very_Good, TextAlignment.End);

        stackLayout.Children.Add(Grid);

        FeedbackQuestion = new Label {
            Opacity = 0,
            Text = Lang.NetPromoterScoreScreen_Question_2,
            Margin = new Thickness(15, 5, 15, 10),
            Style = GetResource<Style>("SubtitleLabelDark")
        };
        stackLayout.Children.Add(FeedbackQuestion);

        FeedbackTextInput = new PlainTextEditor {
            Keyboard = Keyboard.Chat,
            TextTransform = TextTransform.Default,
            Placeholder = Lang.NetPromoterScoreScreen_Feedback_Placeholder,
            BackgroundColor = Colors.White,
            IsTextPredictionEnabled = false,
            Style = GetResource<Style>("TextLabelDark"),
            PlaceholderColor = GetResource<Color>("TwilightGreyColor"),
            TextColor = GetResource<Color>("FlowDefaultDarkTextColor"),
            HeightRequest = 100
        };
        FeedbackTextInput.SetBinding(Editor.TextProperty, "EntryText");

        FeedbackInput = new Frame {
            Opacity = 0,
            Margin = new Thickness(15, 0),
            Padding = new Thickness(10),
            CornerRadius = 20,
            BorderColor = GetResource<Color>("InputLines"),
            HasShadow = false,
            Content = FeedbackTextInput
        };
        stackLayout.Children.Add(FeedbackInput);

        SendFeedbackButton = new LargeButton {
            IsExtraLarge = true,
            Margin = new Thickness(15, 30, 15, 15),
            VerticalOptions = LayoutOptions.EndAndExpand,
            HorizontalOptions = LayoutOptions.Fill
        };
        SendFeedbackButton.SetValue(LargeButton.TextProperty, Lang.NetPromoterScoreScreen_Button);
        SendFeedbackButton.Clicked += SendFeedbackButton_Clicked;
        stackLayout.Children.Add(SendFeedbackButton);

        Content = new ScrollView {
            Content = stackLayout
        };
    }

    private Border AddScore(int score, RoundRectangle? strokeShape) {
        var border = new Border {
            StrokeThickness = 0
        };
        PlaceInGrid(border, score * 2, 0, 1);
        if (strokeShape != null) {
            border.StrokeShape = strokeShape;
        }

        Grid.Children.Add(border);

        var label = new Label {
            ClassId = score.ToString(CultureInfo.InvariantCulture),
            Text = score.ToString(CultureInfo.InvariantCulture),
            Style = GetResource<Style>("SubtitleLabelDark"),
            VerticalTextAlignment = TextAlignment.Center,
            HorizontalTextAlignment = TextAlignment.Center
        };
        PlaceInGrid(label, score * 2, 0, 1);
        var tapGestureRecognizer = new TapGestureRecognizer();
        tapGestureRecognizer.Tapped += Score_Tapped;
        label.GestureRecognizers.Add(tapGestureRecognizer);
        Grid.Children.Add(label);

        return border;
    }

    private Label AddRatingLabel(int column, int columnSpan, string text, TextAlignment alignment) {
        var label = new Label {
            Text = text,
            HorizontalTextAlignment = alignment,
            Style = GetResource<Style>("TextLabelTwilightSmall"),
            Opacity = 0
        };
        PlaceInGrid(label, column, 1, columnSpan);
        Grid.Children.Add(label);
        return label;
    }

    private static void PlaceInGrid(BindableObject view, int column, int row, int columnSpan) {
        Microsoft.Maui.Controls.Grid.SetRow(view, row);
        Microsoft.Maui.Controls.Grid.SetColumn(view, column);
        if (columnSpan > 1) {
            Microsoft.Maui.Controls.Grid.SetColumnSpan(view, columnSpan);
        }
    }

    private static T GetResource<T>(string key) {
        object? value = null;
        Application.Current?.Resources.TryGetValue(key, out value);
        return (T)value!;
    }

    private void Score_Tapped(object? sender, EventArgs e) {
        switch (sender) {
            case Label {ClassId: "0"}: {
                SelectScore(0);
                return;
            }
            case Label {ClassId: "1"}: {
                SelectScore(1);
                return;
            }
            case Label {ClassId: "2"}: {
                SelectScore(2);
                return;
            }
            case Label {ClassId: "3"}: {
                SelectScore(3);
                return;
            }
            case Label {ClassId: "4"}: {
                SelectScore(4);
                return;
            }
            case Label {ClassId: "5"}: {
                SelectScore(5);
                return;
            }
            case Label {ClassId: "6"}: {
                SelectScore(6);
                return;
            }
            case Label {ClassId: "7"}: {
                SelectScore(7);
                return;
            }
            case Label {ClassId: "8"}: {
                SelectScore(8);
                return;
            }
            case Label {ClassId: "9"}: {
                SelectScore(9);
                return;
            }
            case Label {ClassId: "10"}: {
                SelectScore(10);
                return;
            }
        }
    }

    private void SelectScore(int score) {
        SetScore(0, score >= 0);
        SetScore(1, score >= 1);
        SetScore(2, score >= 2);
        SetScore(3, score >= 3);
        SetScore(4, score >= 4);
        SetScore(5, score >= 5);
        SetScore(6, score >= 6);
        SetScore(7, score >= 7);
        SetScore(8, score >= 8);
        SetScore(9, score >= 9);
        SetScore(10, score >= 10);
        SetLabel(0, score == 0);
        SetLabel(1, score == 1);
        SetLabel(2, score == 2);
        SetLabel(3, score == 3);
        SetLabel(4, score == 4);
        SetLabel(5, score == 5);
        SetLabel(6, score == 6);
        SetLabel(7, score == 7);
        SetLabel(8, score == 8);
        SetLabel(9, score == 9);
        SetLabel(10, score == 10);
        FeedbackQuestion.Opacity = 1;
        FeedbackInput.Opacity = 1;

        foreach (BoxView boxView in Grid.Children.Where(x => x is BoxView)) {
            SetScoreGradient(score, boxView);
        }
    }

    private void SendFeedbackButton_Clicked(object? sender, EventArgs e) {
        var nucleusClient = appointmentController.NucleusClient;
        if (nucleusClient == null) {
            return;
        }

        var locationArray = appointmentController.AppSettings.LocationID;
        if (locationArray.Length <= 0) {
            return;
        }

        var location = locationArray.First();
        var emailDictionary = appointmentController.GetEmails();
        if (emailDictionary.Count <= 0) {
            return;
        }

        var emailPair = emailDictionary.First();
        Application.Current?.Quit();
    }

    private int GetScore() {
        if (Score0.BackgroundColor == Colors.Black) {
            return 0;
        }

        if (Score1.BackgroundColor == Colors.Black) {
            return 1;
        }

        if (Score2.BackgroundColor == Colors.Black) {
            return 2;
        }

        if (Score3.BackgroundColor == Colors.Black) {
            return 3;
        }

        if (Score4.BackgroundColor == Colors.Black) {
            return 4;
        }

        if (Score5.BackgroundColor == Colors.Black) {
            return 5;
        }

        if (Score6.BackgroundColor == Colors.Black) {
            return 6;
        }

        if (Score7.BackgroundColor == Colors.Black) {
            return 7;
        }

        if (Score8.BackgroundColor == Colors.Black) {
            return 8;
        }

        if (Score9.BackgroundColor == Colors.Black) {
            return 9;
        }

        return Score10.BackgroundColor == Colors.Black ? 10 : 0;
    }

    private void SetScore(int kleineBallId, bool score) {
        var score0 = this.FindByName<Border>($"Score{kleineBallId}");
        if (score0 == null) {
            return;
        }

        score0.BackgroundColor = score switch {
            true => Colors.Black,
            false => Colors.White
        };
    }

    private void SetLabel(int kleineBallId, bool score) {
        var label = this.FindByName<Label>($"Label{kleineBallId}");
        if (label == null) {
            return;
        }

        label.Opacity = score switch {
            true => 1,
            false => 0
        };
    }

    private void SetScoreGradient(int score, BoxView view) {
        if (score >= 0 && view == Score0.GetHigherGrid()[0] && score == 0) {
            view.BackgroundColor = Colors.Black;
            return;
        }

        if (score >= 1 && view == Score1.GetHigherGrid()[0]) {
            view.BackgroundColor = Colors.Black;
            return;
        }

        if (score >= 2 && view == Score2.GetHigherGrid()[0] && score == 2) {
            view.BackgroundColor = Colors.Black;
            return;
        }

        if (score >= 3 && view == Score3.GetHigherGrid()[0]) {
            view.BackgroundColor = Colors.Black;
            return;
        }

        if (score >= 4 && view == Score4.GetHigherGrid()[0]) {
            view.BackgroundColor = Colors.Black;
            return;
        }

        if (score >= 5 && view == Score5.GetHigherGrid()[0]) {
            view.BackgroundColor = Colors.Black;
            return;
        }

        if (score >= 6 && view == Score6.GetHigherGrid()[0]) {
            view.BackgroundColor = Colors.Black;
            return;
        }

        if (score >= 7 && view == Score7.GetHigherGrid()[0]) {
            view.BackgroundColor = Colors.Black;
            return;
        }

        if (score >= 8 && view == Score8.GetHigherGrid()[0]) {
            view.BackgroundColor = Colors.Black;
            return;
        }

        if (score >= 9 && view == Score9.GetHigherGrid()[0]) {
            view.BackgroundColor = Colors.Black;
            return;
        }

        if (score == 10 && view == Score10.GetHigherGrid()[0]) {
            view.BackgroundColor = Colors.Black;
            return;
        }

        view.BackgroundColor = Colors.White;
    }
}
