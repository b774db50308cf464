using System;
using System.Threading.Tasks;
using Flow.Maui.Api;
using Flow.Maui.Localization;
using Flow.Maui.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;

namespace Flow.Maui.SubPages.NetPromoterScore;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class NetPromoterScoreSubPage : BaseSubPage
{
    const int DONE_SPLASH_PAGE_DURATION = 2000;
    
    int score;

    string? feedback => FeedbackTextInput.Text;
    int previousScore = -1;
    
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

        if (score != previousScore)
        {
            ClearPreviousScore(previousScore);
            previousScore = score;
            SetCurrentScore(score);
        }

        SendFeedbackButton.IsEnabled = true;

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

        return Convert.ToInt16(scoreBox.ClassId);
    }

    Border GetScoreBox(int score)
    {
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
            Task promoterScoreTask = App.AppManager.MainApiClient.SetNetPromoterScore(score, feedback);
            await parentContainer.PresentSubPage(new NetPromoterScoreSplashSubPage(), SubPageTransition.SlideHorizontal);

            Task timerTask = Task.Delay(DONE_SPLASH_PAGE_DURATION);
            
            await Task.WhenAll(promoterScoreTask, timerTask);
        }
        catch (ApiClientException ex)
        {
            await Alert.ShowFromException(ex);
            await parentContainer.DismissCurrentSubPage(SubPageTransition.SlideHorizontal);
        }
        finally
        {
            await parentContainer.DismissPageTypes(new Type[2] { typeof(NetPromoterScoreSubPage), typeof(NetPromoterScoreSplashSubPage) }, SubPageTransition.SlideHorizontal);
        }
    }
}
