using System.Text.RegularExpressions;
using Flow.Maui.Host;
using Flow.Maui.Models;
using Flow.Maui.Pages;
using Flow.Maui.SubPages;
using Flow.Maui.SubPages.Madrs;
using Flow.Maui.Views;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Flow.Maui.Tests.Jobs;

/// <summary>
/// The weekly MADRS questionnaire, the PHQ-9 and the feedback that follow its result,
/// the activation progress card, the stimulation introduction and the progress charts.
/// </summary>
public class QuestionnaireJobTests
{
    internal static readonly int[] MadrsAnswers = [3, 2, 2, 2, 2, 2, 2, 3, 2];

    /// <summary>Answers the open MADRS (or PHQ-9) question pages, one tap each.</summary>
    internal static void Answer(IEnumerable<int> answers, int question = 1)
    {
        foreach (var answer in answers)
        {
            TestApp.WaitFor($"Question {question++} of 9");
            PhoneHost.Tap(Item($"( ) {answer}"));
        }
    }

    /// <summary>The number of the item shown as <paramref name="shown"/> (Tap reads a number as an item number).</summary>
    internal static string Item(string shown) =>
        Regex.Match(PhoneHost.Screen(), $@"\[(\d+)\] {Regex.Escape(shown)}$", RegexOptions.Multiline).Groups[1].Value;

    /// <summary>Finishes the mandatory first chat session through the server, as another phone would,
    /// so that it greys out no other card.</summary>
    internal static void FinishWelcome(TestUser user)
    {
        var reply = TestApp.Api(HttpMethod.Post, "treatment_session/", user, new { session_id = "1" });
        var run = (string)reply["user_session"]!["id"]!;
        foreach (var (option, value) in new (string, object?)[] { ("low/", null), ("", new { free_text = "Sleep" }), ("", new { datetime = DateTimeOffset.UtcNow.AddDays(1) }) })
            reply = TestApp.Api(HttpMethod.Put, $"treatment_session/{run}/{reply["messages"]!.Last()["id"]}/response/{option}", user, value);
    }

    internal static SubPageContainer Container => MainPage.Instance.FindByName<SubPageContainer>("SubPageContainer");

    /// <summary>Shows a sub page on the main page, as the app's own pages do.</summary>
    internal static void Present(Func<BaseSubPage> page)
    {
        PhoneHost.OnUi(() => Container.PresentSubPage(page(), SubPageTransition.None));
        PhoneHost.Settle();
    }

    /// <summary>What the server keeps for <paramref name="user"/> (its state file), where no endpoint gives it back.</summary>
    internal static JToken Stored(TestUser user)
    {
        var folder = Path.GetDirectoryName(Environment.GetEnvironmentVariable("FLOW_SERVER_LOG"))!;
        return JObject.Parse(File.ReadAllText(Path.Combine(folder, "server", "state.json")))["users"]!.First(u => (string?)u["email"] == user.Email);
    }

    /// <summary>Sends the stimulation events a headset would have logged: 30 minutes a day for <paramref name="days"/> days from <paramref name="daysAgo"/> days ago.</summary>
    internal static void Stimulated(TestUser user, int daysAgo, int days) =>
        TestApp.Api(HttpMethod.Put, "events/", user, Enumerable.Range(0, days).Select(day => new
        {
            event_id = Guid.NewGuid().ToString(), type = "stimulation", device = "mock", value = 1800,
            date_logged = DateTimeOffset.UtcNow.AddDays(day - daysAgo),
        }));

    [Fact]
    public void Madrs_FromTheHomeCard_SendsTheScoresAndShowsTheResult()
    {
        var user = TestApp.LogIn(TestApp.NewUser());
        PhoneHost.Tap(TestApp.WaitFor("Weekly questionnaire"));
        PhoneHost.Tap("Start");
        Answer(MadrsAnswers);

        TestApp.WaitFor("Your result", 20);
        var screen = PhoneHost.Screen();
        Assert.Contains("moderate symptoms", screen);
        Assert.Contains("Start: 20", screen);
        var sent = TestApp.Api(HttpMethod.Get, "profile/", user)["madrs_results"]!.Single();
        Assert.Equal(MadrsAnswers, sent["scores"]!.Select(score => (int)score));
    }

    [Fact]
    public void Phq9_FollowsTheFirstMadrsResult_AndSendsTheScores()
    {
        var user = TestApp.LogIn(TestApp.NewUser());
        PhoneHost.Tap(TestApp.WaitFor("Weekly questionnaire"));
        PhoneHost.Tap("Start");
        Answer(MadrsAnswers);
        PhoneHost.Tap(TestApp.WaitFor("Close", 20));

        TestApp.WaitFor("9 short questions");
        PhoneHost.Tap("Start");
        Answer([0, 1, 2, 3, 0, 1, 2, 3, 1]);

        TestApp.WaitFor("Up next", 20);
        Assert.DoesNotContain("Weekly questionnaire", PhoneHost.Screen());
        Assert.Equal([0, 1, 2, 3, 0, 1, 2, 3, 1], Stored(user)["phq9"]!.Single()["scores"]!.Select(score => (int)score));
    }

    [Fact]
    public void Feedback_AfterAMadrsResultThatAsksForIt_SendsScoreAndText()
    {
        var user = TestApp.LogIn(TestApp.NewUser());
        var history = TestApp.Api(HttpMethod.Post, "form/madrs/", user, new { scores = MadrsAnswers, seconds_spent = 60 })["madrs_results"]!
            .ToObject<List<MadrsResultModel>>();
        Present(() => new MadrsResultSubPage(history, true, false));
        PhoneHost.Tap("Close");

        TestApp.WaitFor("recommend the app");
        Assert.Contains("[Send feedback] (disabled)", PhoneHost.Screen());
        PhoneHost.Tap(Item("> 9"));
        PhoneHost.Type("Tell us more", "It helps me sleep");
        PhoneHost.Tap("Send feedback");

        TestApp.WaitFor("Up next", 20);
        var stored = Stored(user)["promoter_scores"]!.Last();
        Assert.Equal((9, "It helps me sleep"), ((int)stored["score"]!, (string?)stored["feedback"]));
    }

    [Fact]
    public void ActivationProgress_AtItsGoal_AsksTheFeelingAndStoresIt()
    {
        var user = TestApp.NewUser();
        FinishWelcome(user);
        Stimulated(user, 20, 15);
        TestApp.LogIn(user);

        PhoneHost.Tap(TestApp.WaitFor("15/15"));
        PhoneHost.Tap(TestApp.WaitFor("The same"));

        TestApp.WaitFor("Thank you for your answer");
        var card = TestApp.Api(HttpMethod.Get, "overview/", user)["recommended_items"]!.Single(item => (string?)item["type"] == "activation-progress");
        Assert.Equal("same", (string?)card["meta"]!["feeling-response"]!["feeling"]);
    }

    [Fact]
    public void StimulationIntro_StepsThroughItsPagesBackHome()
    {
        var user = TestApp.NewUser();
        FinishWelcome(user);
        TestApp.LogIn(user);
        PhoneHost.Tap(TestApp.WaitFor("Introduction to stimulation"));
        PhoneHost.Tap("Start");
        for (var page = 1; page <= 6; page++)
        {
            TestApp.WaitFor($"Introduction {page}/6");
            PhoneHost.Tap("Next");
        }

        PhoneHost.Tap(TestApp.WaitFor("Done"));
        TestApp.WaitFor("Up next");
    }

    [Fact]
    public void Progress_ChartsTheMadrsScoresAndStimulationWeeksOfTheProfile()
    {
        var user = TestApp.NewUser();
        TestApp.Api(HttpMethod.Post, "form/madrs/", user, new { scores = new[] { 4, 4, 4, 3, 3, 3, 3, 3, 3 }, seconds_spent = 60 });
        TestApp.Api(HttpMethod.Post, "form/madrs/", user, new { scores = new[] { 2, 2, 2, 2, 2, 2, 2, 2, 2 }, seconds_spent = 60 });
        Stimulated(user, 10, 3);
        TestApp.LogIn(user);

        PhoneHost.Tap("tap / Progress"); // the bottom bar's tab, not the activation progress card
        TestApp.WaitFor("Start: 30");
        Assert.Contains("Latest: 18", PhoneHost.Screen());
        Assert.Contains("-40%", PhoneHost.Screen());
        PhoneHost.Tap("3 months");
        TestApp.WaitFor("3 sessions completed");
    }
}
