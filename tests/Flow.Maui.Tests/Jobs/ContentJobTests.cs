/*
 * Tests that drive the app by tapping and typing on its text screen and then check the outcome
 * through the server's API. Items on the screen are addressed by the number in brackets on their
 * line, which After and Item read back. Finish and Answer complete a chat session on the server by
 * replying to the last message until none is left to answer. LogInAfter builds the server state
 * before logging in, so the app opens with those sessions already done. Resumable and Recommended
 * read back the open run and the home cards the server holds.
 */
using System.Text;
using System.Text.RegularExpressions;
using Flow.Maui.Database;
using Flow.Maui.Host;
using Flow.Maui.Pages;
using Flow.Maui.SubPages;
using Flow.Maui.SubPages.ChatActivitySubPages;
using Flow.Maui.Views;
using Newtonsoft.Json.Linq;
using Plugin.LocalNotification;
using Xunit;

namespace Flow.Maui.Tests.Jobs;

/// <summary>
/// Home dashboard, chat sessions, courses, archive and activity charts on the app in the phone
/// stand-in, against the backend replacement and the chat scripts of its content file.
/// </summary>
public class ContentJobTests
{
    /// <summary>
    /// The selector runs inside the same UI-thread call, so it can read view properties of the
    /// current sub page.
    /// </summary>
    static T OnCurrentSubPage<T>(Func<BaseSubPage, T> look) =>
        PhoneHost.OnUi(() => look(MainPage.Instance.FindByName<SubPageContainer>("SubPageContainer").CurrentSubPage));

    /// <summary>The number of the first <paramref name="target"/> item at or after the first line showing <paramref name="text"/>.</summary>
    static string After(string text, string target)
    {
        // SkipWhile keeps the line that contains text and every line after it. If no later line
        // contains target, First throws. An example: with "[7] Activation progress" followed by
        // "[8] toolbar_close_button.png", After("Activation progress", "toolbar_close_button.png")
        // returns "8".
        var lines = PhoneHost.Screen().Split('\n').SkipWhile(line => !line.Contains(text));
        // Only the first bracketed number on the matched line counts. A line without one gives an
        // empty string.
        return Regex.Match(lines.First(line => line.Contains(target)), @"\[(\d+)\]").Groups[1].Value;
    }

    /// <summary>The number of the first item whose line on the screen shows <paramref name="text"/>.</summary>
    static string Item(string text) => After(text, text);

    /// <summary>Runs chat session <paramref name="sessionId"/> to its end through the server, as another phone would.</summary>
    static void Finish(TestUser user, string sessionId)
    {
        // Posting the session id starts a new run. The reply carries the run id and the messages
        // so far.
        var reply = TestApp.Api(HttpMethod.Post, "treatment_session/", user, new { session_id = sessionId });
        Answer(user, (string)reply["user_session"]!["id"]!, reply["messages"]!);
    }

    /// <summary>Answers the open question of a run and each one after it: the first option, "Walks", or tomorrow.</summary>
    static void Answer(TestUser user, string run, JToken messages)
    {
        // Stops when there are no messages, or when the last message is of type default-options
        // with an empty options list. That is the only state this loop treats as the end of a run.
        while (messages.LastOrDefault() is { } last && ((string?)last["response_type"] != "default-options" || last["options"]!.HasValues))
        {
            // Builds the first option's key plus a slash as a path segment. A message without
            // options gets an empty segment.
            var key = last["options"]!.HasValues ? last["options"]![0]!["key"] + "/" : "";
            // Free text is always "Walks". A date is one day ahead in UTC, so a future-only check
            // accepts it. Every other type sends no body.
            object? value = (string?)last["response_type"] switch
            {
                "free-text" => new { free_text = "Walks" },
                "datetime" => new { datetime = DateTimeOffset.UtcNow.AddDays(1) },
                _ => null,
            };
            // Each reply returns the updated message list, and the loop continues from its new
            // last message.
            messages = TestApp.Api(HttpMethod.Put, $"treatment_session/{run}/{last["id"]}/response/{key}", user, value)["messages"]!;
        }
    }

    /// <summary>
    /// Gives the id of the run the server would resume for this session, or null when there is
    /// none. The tests feed it straight into the treatment_session/{run}/ path.
    /// </summary>
    static string? Resumable(TestUser user, string sessionId) =>
        (string?)TestApp.Api(HttpMethod.Get, $"treatment_session/resumable/{sessionId}/", user)["session_id"];

    static IEnumerable<string> Recommended(TestUser user) =>
        TestApp.Api(HttpMethod.Get, "overview/", user)["recommended_items"]!.Select(item => (string)item["type"]!);

    /// <summary>
    /// Sessions are finished in the order given, before the app logs in. The returned user is the
    /// one from TestApp.LogIn.
    /// </summary>
    static TestUser LogInAfter(params string[] finishedSessions)
    {
        var user = TestApp.NewUser();
        foreach (var session in finishedSessions)
            Finish(user, session);
        return TestApp.LogIn(user);
    }

    /// <summary>
    /// Uses a stimulation logged 21 days ago, which puts the "Welcome back" popup and the
    /// activation progress card on the home screen.
    /// </summary>
    [Fact]
    public async Task Home_ShowsTheOverview_TheMandatorySessionBlocksStimulationAndDismissal_AlertsPopUp()
    {
        var user = TestApp.NewUser();
        TestApp.Api(HttpMethod.Put, "events/", user, new[]
            { new { event_id = Guid.NewGuid().ToString(), type = "stimulation", device = "000000", value = 1800, date_logged = DateTimeOffset.UtcNow.AddDays(-21) } });
        TestApp.LogIn(user);
        TestApp.WaitFor("Welcome back");
        PhoneHost.Tap("Skip");
        TestApp.WaitFor("/ Welcome");
        Assert.Contains("What low mood is", PhoneHost.Screen());

        // While the first chat session is still open, stimulation is refused and so is dismissing
        // the activation progress card. The card stays among the server's recommended items.
        PhoneHost.Tap("StimulationButton");
        TestApp.WaitFor("Please finish your current chat session before you stimulate.");
        PhoneHost.Back();
        PhoneHost.Tap(After("Activation progress", "toolbar_close_button.png"));
        Assert.Contains("activation-progress", Recommended(user));

        // Finishing the session on the server is not seen by the open home page. Going to Courses
        // and back to Home is what the test then waits on until the welcome card is gone.
        Finish(user, "1");
        PhoneHost.Tap("Courses");
        PhoneHost.Tap(TestApp.WaitFor("Home"));
        await TestApp.WaitUntil(() => !PhoneHost.Screen().Contains("/ Welcome"));
        // What WaitFor returns is passed on as the text After searches from.
        PhoneHost.Tap(After(TestApp.WaitFor("Activation progress"), "toolbar_close_button.png"));
        // Polls the server, because the dismissal only reaches the overview after the tap's
        // request completes.
        await TestApp.WaitUntil(() => !Recommended(user).Contains("activation-progress"));
        Assert.DoesNotContain("Activation progress", PhoneHost.Screen());
    }

    [Fact]
    public void Home_LeftAsTheOnlyPageByDismissAll_StaysShown()
    {
        TestApp.LogIn(TestApp.NewUser());
        // With no transition, a single Settle is enough before checking that Home is displayed and
        // current.
        PhoneHost.OnUi(() => MainPage.Instance.FindByName<SubPageContainer>("SubPageContainer").DismissAllSubPages(SubPageTransition.None));
        PhoneHost.Settle();
        Assert.True(OnCurrentSubPage(page => page is HomeSubPage && page.Displayed));
    }

    [Fact]
    public void Chat_AnsweredChangedQuitResumedAndFinished_ItsDateBecomesAReminder()
    {
        var user = LogInAfter();
        PhoneHost.Tap(Item(TestApp.WaitFor("/ Welcome")));
        // Picking "Not so good" and then tapping it again changes the answer. "Yes" confirms the
        // change and "Quite good" becomes the stored reply, which the archive check later reads as
        // the key "good".
        PhoneHost.Tap(TestApp.WaitFor("Not so good"));
        TestApp.WaitFor("editor");
        PhoneHost.Tap("Not so good");
        PhoneHost.Tap(TestApp.WaitFor("Yes"));
        PhoneHost.Tap(TestApp.WaitFor("Quite good"));
        TestApp.WaitFor("editor");

        // Back and "End session" quit the run halfway. The next tap on the card must then offer
        // "Resume".
        PhoneHost.Back();
        PhoneHost.Tap(TestApp.WaitFor("End session"));
        PhoneHost.Tap(Item(TestApp.WaitFor("/ Welcome")));
        PhoneHost.Tap(TestApp.WaitFor("Resume"));
        PhoneHost.Type(Item(TestApp.WaitFor("editor")), "Sleep better");
        PhoneHost.Tap("send_icon.png");
        // Waits for the date and time items. Sending with their prefilled values schedules the
        // reminder that the end of the test looks for.
        TestApp.WaitFor("] time ");
        PhoneHost.Tap("send_icon.png");
        PhoneHost.Tap(TestApp.WaitFor("Close", 30));

        // Single requires the archive to hold exactly one finished session. The quit run must
        // therefore have been resumed, not duplicated.
        var run = TestApp.Api(HttpMethod.Get, "archive/", user)["sessions"]!.Single()["user_session"]!["id"];
        var messages = TestApp.Api(HttpMethod.Get, $"treatment_session/{run}/", user)["messages"]!;
        Assert.Equal("good", (string?)messages[1]!["response_options"]![0]!["key"]);
        Assert.Equal("Sleep better", (string?)messages[3]!["response_value"]!["free_text"]);
        var reminder = (string)TestApp.Api(HttpMethod.Get, "schedule/", user)["schedule_items"]![0]!["id"]!;
        // The local notification key is the first four ASCII bytes of the schedule item id, read
        // as an Int32 in machine byte order. An id starting "abcd" gives 0x64636261 = 1684234849
        // on a little-endian machine. An id shorter than four bytes throws.
        Assert.Contains(BitConverter.ToInt32(Encoding.ASCII.GetBytes(reminder), 0), ((NotificationService)LocalNotificationCenter.Current).Requests.Keys);
    }

    [Fact]
    public void Courses_ComeFromTheServer_AndTheirNextSessionOpensInTheChat()
    {
        var user = LogInAfter("1");
        PhoneHost.Tap("Courses");
        PhoneHost.Tap(TestApp.WaitFor("Understanding low mood"));
        TestApp.WaitFor("2 sessions");
        PhoneHost.Tap("Start");

        TestApp.WaitFor("Low mood affects sleep");
        // A non-null resumable run for session 2 shows that Start opened it on the server, not
        // only on screen.
        Assert.NotNull(Resumable(user, "2"));
    }

    [Fact]
    public void Courses_ASessionFinishedFromTheCoursePage_MovesItsStartOn()
    {
        LogInAfter("1");
        PhoneHost.Tap("Courses");
        PhoneHost.Tap(TestApp.WaitFor("Understanding low mood"));
        TestApp.WaitFor("2 sessions");
        PhoneHost.Tap("Start");
        TestApp.WaitFor("( ) Watch the film");
        PhoneHost.Tap("Watch the film");
        TestApp.WaitFor("( ) Poor sleep");
        PhoneHost.Tap("Poor sleep");
        PhoneHost.Tap("send_icon.png");
        TestApp.WaitFor("Close", 30);
        PhoneHost.Settle(); // the finished page has slid in
        PhoneHost.Tap("Close");

        // After the course session is finished, the course page's button reads Continue and opens
        // the next session.
        TestApp.WaitFor("[Continue]");
        PhoneHost.Tap("Continue");
        TestApp.WaitFor("Let's try the headset");
    }

    [Fact]
    public async Task Archive_OpensFinishedSessionsReadOnly_AndItsVideosInTheYouTubePage()
    {
        LogInAfter("1");
        PhoneHost.Tap("Courses");
        PhoneHost.Tap(TestApp.WaitFor("ArchiveItem"));
        PhoneHost.Tap(Item(TestApp.WaitFor("/ Welcome")));
        TestApp.WaitFor("All set.");
        // The archived run shows the stored free-text answer "Walks" as a reply item.
        Assert.Matches(@"\] Walks", PhoneHost.Screen());
        PhoneHost.Back();

        PhoneHost.Tap(TestApp.WaitFor("Videos"));
        PhoneHost.Tap(Item(TestApp.WaitFor("Sintel")));
        // Polls until the current sub page is the YouTube page and its web view holds HTML naming
        // the video. Any other page or source type yields false.
        await TestApp.WaitUntil(() => OnCurrentSubPage(page =>
            (page as YouTubeActivitySubPage)?.FindByName<WebView>("VideoWebView").Source is HtmlWebViewSource { Html: var html } && html.Contains("eRsGyueVLvQ")));
    }

    [Fact]
    public void ActivityCharts_KeepEachDaysEntriesInTheLocalDatabase()
    {
        LogInAfter();
        PhoneHost.Tap("Courses");
        PhoneHost.Tap(TestApp.WaitFor("ActivityChartsItem"));
        // Finds the entry item on or after the noon row. The score item is taken to be two numbers
        // further on, which ties the test to that row layout.
        var text = int.Parse(After("12:00", "entry"));
        PhoneHost.Type($"{text}", "Walk");
        PhoneHost.Type($"{text + 2}", "4");
        // Moving to the previous day and back checks that the typed entry outlives leaving the
        // day.
        PhoneHost.Tap("<");
        TestApp.WaitFor(DateTime.Today.AddDays(-1).ToString("dd/MM"));
        PhoneHost.Tap(">");
        PhoneHost.Back();
        PhoneHost.Tap(TestApp.WaitFor("ActivityChartsItem"));
        TestApp.WaitFor("entry \"Walk\"");

        // Opens the app's own local store for the logged-in user. Init has to run before any day
        // is read.
        var database = new ActivityChartsDatabase(App.AppManager.UserManager.CurrentUser!.Id);
        database.Init();
        // DayActivities is indexed by hour, so index 12 is the noon row filled in above.
        var noon = database.GetActivityChartDay(DateTime.Today).DayActivities[12];
        Assert.Equal(("Walk", 4), (noon.EntryText, noon.MasteryScore));
    }

    #region Rules the chat and courses rest on

    [Fact]
    public void Courses_WhileTheMandatorySessionIsOpen_NoCourseSessionStarts()
    {
        var user = LogInAfter();
        PhoneHost.Tap("Courses");
        // Both the course item and the course's Start are refused while the mandatory session is
        // open. The null resumable run shows no run was started on the server either.
        PhoneHost.Tap(Item(TestApp.WaitFor("What low mood is")));
        TestApp.WaitFor("Please finish your current session first.");
        PhoneHost.Back();
        PhoneHost.Tap("Understanding low mood");
        PhoneHost.Tap(TestApp.WaitFor("Start"));
        TestApp.WaitFor("Please finish your current session first.");

        Assert.Null(Resumable(user, "2"));
    }

    [Fact]
    public void Chat_RestartInsteadOfResume_BeginsANewRun()
    {
        var user = LogInAfter();
        PhoneHost.Tap(Item(TestApp.WaitFor("/ Welcome")));
        TestApp.WaitFor("Quite good");
        PhoneHost.Back();
        PhoneHost.Tap(TestApp.WaitFor("End session"));
        // The id of the quit run, compared after Restart to show that a different run is now open.
        var stopped = Resumable(user, "1");

        PhoneHost.Tap(Item(TestApp.WaitFor("/ Welcome")));
        PhoneHost.Tap(TestApp.WaitFor("Restart"));
        TestApp.WaitFor("Quite good");

        Assert.NotEqual(stopped, Resumable(user, "1"));
    }

    [Fact]
    public void Chat_ATimeInThePast_IsRefusedAndAskedAgain()
    {
        // Finishing sessions 1 to 3 first is what makes "Sleep and routines" available.
        var user = LogInAfter("1", "2", "3");
        PhoneHost.Tap(Item(TestApp.WaitFor("Sleep and routines")));
        TestApp.WaitFor("] time ");
        // Midnight of today is never in the future, so the app must refuse it.
        PhoneHost.Type(Item("] date "), DateTime.Today.ToString("yyyy-MM-dd"));
        PhoneHost.Type(Item("] time "), "00:00");
        PhoneHost.Tap("send_icon.png");
        TestApp.WaitFor("Please choose a time in the future.");
        PhoneHost.Back();

        // After the alert closes, the send icon is still the end of a screen line, meaning the
        // question stays open. The server holds no physical-exercise schedule item.
        Assert.Matches(new Regex(@"\[send_icon\.png\]$", RegexOptions.Multiline), PhoneHost.Screen());
        Assert.DoesNotContain("physical-exercise", TestApp.Api(HttpMethod.Get, "schedule/", user)["schedule_items"]!.Select(item => (string?)item["item_type"]));
    }

    [Fact]
    public void Chat_AnAnswerTheServerRefuses_IsTakenBackAndAskedAgain()
    {
        var user = LogInAfter();
        PhoneHost.Tap(Item(TestApp.WaitFor("/ Welcome")));
        TestApp.WaitFor("Quite good");
        var run = Resumable(user, "1")!;
        // Answers the whole run on the server while the app still shows its first question, so the
        // app's next answer is refused.
        Answer(user, run, TestApp.Api(HttpMethod.Get, $"treatment_session/{run}/", user)["messages"]!);

        PhoneHost.Tap("Quite good");
        TestApp.WaitFor("-- alert");
        PhoneHost.Back();

        // The refused reply is taken back and "Quite good" shows again as an unchosen option.
        TestApp.WaitFor("( ) Quite good");
    }

    [Fact]
    public void Chat_AVideoWatchedToItsEnd_AnswersItsMessage()
    {
        var user = LogInAfter("1");
        PhoneHost.Tap(Item(TestApp.WaitFor("What low mood is")));
        PhoneHost.Tap(TestApp.WaitFor("Big Buck Bunny"));
        // Setting the video slider to 1 counts as watching to the end, which answers the video
        // message with the key "watched".
        PhoneHost.Type(Item(TestApp.WaitFor("slider")), "1");

        TestApp.WaitFor("Which of these have you noticed lately?");
        Assert.Contains("> Watch the film", PhoneHost.Screen()); // the reply, as a resumed session shows it
        var messages = TestApp.Api(HttpMethod.Get, $"treatment_session/{Resumable(user, "2")}/", user)["messages"]!;
        Assert.Equal("watched", (string?)messages[2]!["response_options"]![0]!["key"]);
    }

    [Fact]
    public void Chat_AHeadsetActivity_PreparesAndConnectsTheHeadset_ThenMeetsTheLicenceGate()
    {
        LogInAfter("1", "2");
        PhoneHost.Tap(Item(TestApp.WaitFor("Meet your headset")));
        PhoneHost.Tap(TestApp.WaitFor("Try a tingle"));
        PhoneHost.Tap(TestApp.WaitFor("Next"));
        PhoneHost.Tap(TestApp.WaitFor("Next"));
        PhoneHost.Tap(TestApp.WaitFor("Connect"));
        // Connecting ends at the licence gate, allowed a longer wait. Cancel leaves it and returns
        // to the chat's activity message.
        TestApp.WaitFor("Activate your headset", 30);
        PhoneHost.Tap("Cancel");

        TestApp.WaitFor("Try a tingle");
    }

    #endregion
}
