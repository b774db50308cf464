/*
 * Asks for a 0 to 10 score and optional feedback. Tapping a score's label reads its number from
 * ClassId, clears the earlier box, colours the new one and shows its rating text, then enables
 * sending and fades in the feedback question and editor. Sending posts the score and feedback
 * while a splash page shows, waits for both the request and the minimum splash time, then
 * dismisses both pages. The layout is built in code, with boxes and rating labels registered by
 * name so they can be looked up by score.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Flow.Maui.Api;
using Flow.Maui.Localization;
using Flow.Maui.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;

namespace Flow.Maui.SubPages.NetPromoterScore;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class NetPromoterScoreSubPage : BaseSubPage
{
    /// <summary>
    /// Minimum time in milliseconds that the splash page stays up, even when the request finishes
    /// sooner.
    /// </summary>
    const int DONE_SPLASH_PAGE_DURATION = 2000;
    
    int score;

    string? feedback => FeedbackTextInput.Text;
    /// <summary>
    /// -1 means no score yet. On the first tap, ClearPreviousScore(-1) finds no "Score-1" and falls
    /// back to Score0, which only resets it to white.
    /// </summary>
    int previousScore = -1;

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
    
    public NetPromoterScoreSubPage()
    {
        InitializeComponent();

        Title = Lang.NetPromoterScoreScreen_Toolbar;

        AllowNativeBackButton = false;
        ShowToolbarStimulationButton = false;
        SendFeedbackButton.IsEnabled = false;
        ToolbarDividerColor = (Color)Application.Current.Resources["BottomNavigationBarDividerColor"];

        AdjustBottomMarginWhenKeyboardOpeniOS = true;
    }

    async void Score_Tapped(object sender, EventArgs e)
    {
        if (sender is not Element senderElement) return;

        score = GetTappedScore(sender);

        // Tapping the selected score again changes nothing but still enables sending.
        if (score != previousScore)
        {
            ClearPreviousScore(previousScore);
            previousScore = score;
            SetCurrentScore(score);
        }

        SendFeedbackButton.IsEnabled = true;

        // The feedback controls start at opacity 0 and fade in together on the first tap.
        if (FeedbackQuestion.Opacity == 0 || FeedbackInput.Opacity == 0)
        {
            await Task.WhenAll(
                FeedbackQuestion.FadeTo(1, 300, Easing.CubicInOut),
                FeedbackInput.FadeTo(1, 300, Easing.CubicInOut));
        }
    }

    void SetCurrentScore(int score)
    {
        Border scoreBox = GetScoreBox(score);        
        Color tappedBgColor = GetNetPromoterScoreBackgroundColor(score);

        scoreBox.BackgroundColor = tappedBgColor;
        
        // The end boxes get a 2-unit negative margin and the inner ones 1, so the highlight grows
        // past its cell.
        if (scoreBox == Score0 || scoreBox == Score10)
        {
            scoreBox.Margin = new Thickness(-2.0);
        }
        else
        {
            scoreBox.Margin = new Thickness(-1.0);
        }

        GetScoreLabel(score).Opacity = 1;
    }

    Color GetNetPromoterScoreBackgroundColor(int score)
    {
        Color color = Colors.White;

        // Colour bands: 0–1 very bad, 2 bad, 3–4 medium bad, 5 neutral, 6 medium good, 7–8 good,
        // 9–10 very good. For example, 7 passes every earlier test and lands on score <= 8.
        if (score <= 1)
        {
            color = (Color)Application.Current.Resources["NetPromoterScoreVeryBad"];
        }
        else if (score == 2)
        {
            color = (Color)Application.Current.Resources["NetPromoterScoreBad"];
        }
        else if (score <= 4)
        {
            color = (Color)Application.Current.Resources["NetPromoterScoreMediumBad"];
        }
        else if (score == 5)
        {
            color = (Color)Application.Current.Resources["NetPromoterScoreNeutral"];
        }
        else if (score == 6)
        {
            color = (Color)Application.Current.Resources["NetPromoterScoreMediumGood"];
        }
        else if (score <= 8)
        {
            color = (Color)Application.Current.Resources["NetPromoterScoreGood"];
        }
        else
        {
            color = (Color)Application.Current.Resources["NetPromoterScoreVeryGood"];
        }

        return color;
    }

    void ClearPreviousScore(int previousScore)
    {
        Border scoreBox = GetScoreBox(previousScore);
        
        scoreBox.BackgroundColor = Colors.White;
        scoreBox.Margin = new Thickness(0);

        GetScoreLabel(previousScore).Opacity = 0;
    }

    int GetTappedScore(object sender)
    {
        if (sender is not Element scoreBox) return 0; 

        // ClassId holds the score's invariant-culture text, set in AddScore.
        return Convert.ToInt16(scoreBox.ClassId);
    }

    Border GetScoreBox(int score)
    {
        // A name that is not registered gives Score0, and Label0 in the method below; a -1
        // previous score reaches this fallback.
        return FindByName("Score" + score) as Border ?? Score0;
    }

    Label GetScoreLabel(int score)
    {
        return FindByName("Label" + score) as Label ?? Label0;
    }

    async void SendFeedbackButton_Clicked(object sender, EventArgs e)
    {
        if (ParentContainer == null) return;
        var parentContainer = ParentContainer!;

        try
        {
            // The request starts before the splash page is presented, so the two run at the same
            // time.
            Task promoterScoreTask = App.AppManager.MainApiClient.SetNetPromoterScore(score, feedback);
            await parentContainer.PresentSubPage(new NetPromoterScoreSplashSubPage(), SubPageTransition.SlideHorizontal);

            Task timerTask = Task.Delay(DONE_SPLASH_PAGE_DURATION);
            
            // Awaits both, so the splash lasts at least 2000 ms, and longer if the request is
            // slower.
            await Task.WhenAll(promoterScoreTask, timerTask);
        }
        catch (ApiClientException ex)
        {
            await Alert.ShowFromException(ex);
            // On failure, the splash is dismissed after the alert.
            await parentContainer.DismissCurrentSubPage(SubPageTransition.SlideHorizontal);
        }
        finally
        {
            // Runs after success or failure and removes both this page and the splash.
            await parentContainer.DismissPageTypes(new Type[2] { typeof(NetPromoterScoreSubPage), typeof(NetPromoterScoreSplashSubPage) }, SubPageTransition.SlideHorizontal);
        }
    }

    /// <summary>
    /// The page has no XAML: the layout is built here. The score boxes and rating labels are
    /// registered in the page's own name scope, so GetScoreBox and GetScoreLabel find them by name.
    /// </summary>
    private void InitializeComponent()
    {
        NameScope.SetNameScope(this, new NameScope());
        BackgroundColor = Colors.White;

        var stackLayout = new StackLayout
        {
            VerticalOptions = LayoutOptions.FillAndExpand,
            Padding = new Thickness(0, 15)
        };

        stackLayout.Children.Add(new Label
        {
            Text = Lang.NetPromoterScoreScreen_Question_1,
            Margin = new Thickness(15, 30, 15, 30),
            Style = GetResource<Style>("TitleBrandonDark")
        });

        Grid = new Grid
        {
            Margin = new Thickness(15, 0),
            Padding = new Thickness(1),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = Colors.White,
            ColumnSpacing = 0,
            RowSpacing = 10
        };
        Grid.RowDefinitions.Add(new RowDefinition(new GridLength(50)));
        Grid.RowDefinitions.Add(new RowDefinition(new GridLength(50)));
        for (var column = 0; column < 21; column++)
        {
            GridLength width;
            if (column == 0 || column == 20)
            {
                width = new GridLength(1.1, GridUnitType.Star);
            }
            else if (column % 2 == 1)
            {
                width = new GridLength(1);
            }
            else
            {
                width = GridLength.Star;
            }

            Grid.ColumnDefinitions.Add(new ColumnDefinition(width));
        }

        var outline = new RoundedBorderFrame
        {
            Margin = new Thickness(-2),
            StrokeThickness = 1,
            Stroke = GetResource<Color>("InputLines"),
            HorizontalOptions = LayoutOptions.FillAndExpand
        };
        PlaceInGrid(outline, 0, 0, 21);
        Grid.Children.Add(outline);

        for (var column = 1; column < 20; column += 2)
        {
            var separator = new BoxView
            {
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

        Label0 = AddRatingLabel(0, 0, 7, Lang.NetPromoterScoreScreen_Very_Bad, TextAlignment.Start);
        Label1 = AddRatingLabel(1, 2, 7, Lang.NetPromoterScoreScreen_Mostly_Bad, TextAlignment.Start);
        Label2 = AddRatingLabel(2, 4, 7, Lang.NetPromoterScoreScreen_Mostly_Bad, TextAlignment.Start);
        Label3 = AddRatingLabel(3, 6, 7, Lang.NetPromoterScoreScreen_Somewhat_Bad, TextAlignment.Start);
        Label4 = AddRatingLabel(4, 8, 7, Lang.NetPromoterScoreScreen_Somewhat_Bad, TextAlignment.Start);
        Label5 = AddRatingLabel(5, 10, 7, Lang.NetPromoterScoreScreen_Neutral, TextAlignment.Start);
        Label6 = AddRatingLabel(6, 12, 7, Lang.NetPromoterScoreScreen_Somewhat_Good, TextAlignment.Start);
        Label7 = AddRatingLabel(7, 14, 7, Lang.NetPromoterScoreScreen_Somewhat_Good, TextAlignment.Start);
        Label8 = AddRatingLabel(8, 12, 5, Lang.NetPromoterScoreScreen_Moderately_Good, TextAlignment.End);
        Label9 = AddRatingLabel(9, 14, 5, Lang.NetPromoterScoreScreen_Mostly_Good, TextAlignment.End);
        Label10 = AddRatingLabel(10, 16, 5, Lang.NetPromoterScoreScreen_Very_Good, TextAlignment.End);

        stackLayout.Children.Add(Grid);

        FeedbackQuestion = new Label
        {
            Opacity = 0,
            Text = Lang.NetPromoterScoreScreen_Question_2,
            Margin = new Thickness(15, 5, 15, 10),
            Style = GetResource<Style>("SubtitleLabelDark")
        };
        stackLayout.Children.Add(FeedbackQuestion);

        FeedbackTextInput = new PlainTextEditor
        {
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

        FeedbackInput = new Frame
        {
            Opacity = 0,
            Margin = new Thickness(15, 0),
            Padding = new Thickness(10),
            CornerRadius = 20,
            BorderColor = GetResource<Color>("InputLines"),
            HasShadow = false,
            Content = FeedbackTextInput
        };
        stackLayout.Children.Add(FeedbackInput);

        SendFeedbackButton = new LargeButton
        {
            IsExtraLarge = true,
            Margin = new Thickness(15, 30, 15, 15),
            VerticalOptions = LayoutOptions.EndAndExpand,
            HorizontalOptions = LayoutOptions.Fill
        };
        SendFeedbackButton.SetValue(LargeButton.TextProperty, Lang.NetPromoterScoreScreen_Button);
        SendFeedbackButton.Clicked += SendFeedbackButton_Clicked;
        stackLayout.Children.Add(SendFeedbackButton);

        Content = new ScrollView
        {
            Content = stackLayout
        };
    }

    private Border AddScore(int score, RoundRectangle? strokeShape)
    {
        var border = new Border
        {
            StrokeThickness = 0
        };
        // Score n sits in column 2n, so scores take the even columns 0 to 20 and the odd columns
        // hold the 1-unit separators.
        PlaceInGrid(border, score * 2, 0, 1);
        if (strokeShape != null)
        {
            border.StrokeShape = strokeShape;
        }

        Grid.Children.Add(border);
        NameScope.GetNameScope(this).RegisterName("Score" + score, border);

        // The label over the box carries both the tap handler and ClassId, so taps are handled on
        // labels rather than on the box.
        var label = new Label
        {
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

    private Label AddRatingLabel(int score, int column, int columnSpan, string text, TextAlignment alignment)
    {
        var label = new Label
        {
            Text = text,
            HorizontalTextAlignment = alignment,
            Style = GetResource<Style>("TextLabelTwilightSmall"),
            Opacity = 0
        };
        // Rating labels sit in the second row. Scores 0 to 7 start at their own column and span 7,
        // while 8 to 10 span 5 and are end-aligned so they finish under their score; for example,
        // Label8 covers columns 12 to 16, and 16 is score 8's column.
        PlaceInGrid(label, column, 1, columnSpan);
        Grid.Children.Add(label);
        NameScope.GetNameScope(this).RegisterName("Label" + score, label);
        return label;
    }

    private static void PlaceInGrid(BindableObject view, int column, int row, int columnSpan)
    {
        Microsoft.Maui.Controls.Grid.SetRow(view, row);
        Microsoft.Maui.Controls.Grid.SetColumn(view, column);
        // A span of 1 is the default, so it is set only for wider views.
        if (columnSpan > 1)
        {
            Microsoft.Maui.Controls.Grid.SetColumnSpan(view, columnSpan);
        }
    }

    private static T GetResource<T>(string key)
    {
        object? value = null;
        // A missing key or no current application leaves value null, so the cast yields null for
        // reference types.
        Application.Current?.Resources.TryGetValue(key, out value);
        return (T)value!;
    }
}
