/*
 * Tests ChatSessionController, the message models and the date-time chat input against
 * RecordingApi, a local HttpListener that a MainApiClient talks to. RecordingApi serves in a loop
 * on a background task. It records each request's method, path and body and answers with the
 * queued texts in order, then "{}". Disposing it closes the listener, which ends the loop. Run
 * builds a controller for the user session "us1" with a given status and seeds it with messages.
 * Each test then checks the requests sent and the resulting messages, events and state.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Flow.Maui.Api.V2;
using Flow.Maui.Models;
using Flow.Maui.SessionControllers;
using Flow.Maui.Views.ChatInputViews;
using Microsoft.Maui.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Flow.Maui.Tests;

/// <summary>
/// A local HttpListener behind a MainApiClient: it records every request and answers them in turn
/// with the given replies ("{}" once they run out).
/// </summary>
internal sealed class RecordingApi : IDisposable
{
    private readonly HttpListener listener = new();
    /// <summary>
    /// Replies are dequeued one per request, so tests list them in the order the controller makes
    /// its calls.
    /// </summary>
    private readonly Queue<string> replies;

    public List<(string Method, string Path, string Body)> Requests { get; } = new();
    public MainApiClient Client { get; }

    public RecordingApi(params string[] replies)
    {
        this.replies = new Queue<string>(replies);
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        _ = Task.Run(Serve);
        Client = new MainApiClient($"http://127.0.0.1:{port}/api/");
    }

    private async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            // GetContextAsync throws once Dispose closes the listener; returning here ends the
            // loop.
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }
            using var reader = new StreamReader(context.Request.InputStream);
            // Only the absolute path is kept, so query strings are not compared in these tests.
            Requests.Add((context.Request.HttpMethod, context.Request.Url!.AbsolutePath, await reader.ReadToEndAsync()));
            // Every reply goes out with HttpListener's default status, 200.
            await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(replies.Count > 0 ? replies.Dequeue() : "{}"));
            context.Response.Close();
        }
    }

    public void Dispose() => listener.Close();
}

/// <summary>
/// The rules the chat screen relies on in ChatSessionController and the message model: batches up
/// to the next question, finishing, changing an answer, quitting and reopening a run.
/// </summary>
public class ChatRulesTests
{
    /// <summary>
    /// Builds a question with one option per key, whose text is the key upper-cased, e.g. "yes"
    /// gives "YES".
    /// </summary>
    private static UserMessageModel Question(string id, params string[] keys) => new()
    {
        Id = id,
        Text = "?",
        Options = keys.Select(key => new MessageResponseOptionModel { key = key, text = key.ToUpper() }).ToList(),
    };

    private static ChatSessionController Run(RecordingApi api, string status, params UserMessageModel[] messages)
    {
        var session = new ChatSessionController(new UserSessionModel { Id = "us1", Status = status }, api.Client);
        session.AddMessages(messages, false);
        return session;
    }

    #region Batching

    [Fact]
    public async Task Answer_AppendsTheBatchUpToTheNextQuestion()
    {
        // The reply holds a plain message followed by a question, so the whole reply arrives as
        // one batch ending at the next question.
        using var api = new RecordingApi("""{"messages": [{"id": "m2", "text": "Good."}, {"id": "m3", "text": "Which?", "options": [{"key": "a", "text": "A"}]}]}""");
        var session = Run(api, "running", Question("m1", "yes", "no"));
        var batchSizes = new List<int>();
        // Records the size of each MessagesAdded batch; the expected [2] means m2 and m3 arrive in
        // a single event.
        session.MessagesAdded += (messages, useDelay) => batchSizes.Add(messages.Count);
        session.Messages[0].SelectedOptions = [session.Messages[0].Options![0]];

        await session.RespondToMessage(session.Messages[0]);

        // The chosen option's key goes into the PUT path: treatment_session/{user
        // session}/{message}/response/{key}/.
        Assert.Equal(("PUT", "/api/v2/treatment_session/us1/m1/response/yes/"), (api.Requests[0].Method, api.Requests[0].Path));
        Assert.Equal(["m1", "m2", "m3"], session.Messages.Select(message => message.Id));
        Assert.Equal([2], batchSizes);
        Assert.Equal(ChatSessionControllerState.Started, session.State);
        Assert.True(session.Messages[^1].NeedsResponse);
    }

    [Fact]
    public async Task Answer_SendsChosenKeysInThePathAndTypedValuesInTheBody()
    {
        using var api = new RecordingApi("""{"messages": [{"id": "m2", "text": "?", "response_type": "free-text"}]}""", """{"messages": [{"id": "m3", "text": "?", "response_type": "free-text"}]}""");
        var session = Run(api, "running", Question("m1", "a", "b", "c"));
        // Two of the three options are chosen, so their keys are joined with a comma, giving
        // response/a,b/.
        session.Messages[0].SelectedOptions = session.Messages[0].Options!.Take(2).ToList();

        await session.RespondToMessage(session.Messages[0]);
        // A free-text answer puts no key in the path; its value goes into the JSON body as
        // free_text.
        session.Messages[1].ResponseValue = new FreeTextResponseValueModel { FreeText = "Walking" };
        await session.RespondToMessage(session.Messages[1]);

        Assert.Equal("/api/v2/treatment_session/us1/m1/response/a,b/", api.Requests[0].Path);
        Assert.Equal("/api/v2/treatment_session/us1/m2/response/", api.Requests[1].Path);
        Assert.Equal("Walking", (string?)JObject.Parse(api.Requests[1].Body)["free_text"]);
    }

    /// <summary>
    /// Limits are inclusive: with 2 to 3, choosing 2 or 3 passes while 1 or 4 fails. With -1 for
    /// both, 5 passes but 0 still fails.
    /// </summary>
    [Theory]
    [InlineData(2, 3, 1, false)]
    [InlineData(2, 3, 2, true)]
    [InlineData(2, 3, 3, true)]
    [InlineData(2, 3, 4, false)]
    [InlineData(-1, -1, 0, false)]
    [InlineData(-1, -1, 5, true)]
    public void MultipleChoice_CanBeSentOnlyWithinItsLimits(int min, int max, int chosen, bool allowed)
    {
        var message = new UserMessageModel { MinNumResponses = min, MaxNumResponses = max };

        Assert.Equal(allowed, message.ValidateNumResponses(chosen));
    }

    #endregion

    #region Finish

    /// <summary>
    /// A reply with only a closing message, or with no message at all, leaves no open question, so
    /// the run counts as finished with nothing more to load.
    /// </summary>
    [Theory]
    [InlineData("""{"messages": [{"id": "m2", "text": "See you tomorrow."}]}""")]
    [InlineData("""{"messages": []}""")]
    public async Task Answer_FinishesTheRunWhenNoQuestionFollows(string reply)
    {
        using var api = new RecordingApi(reply);
        var session = Run(api, "running", Question("m1", "ok"));
        session.Messages[0].SelectedOptions = [session.Messages[0].Options![0]];

        await session.RespondToMessage(session.Messages[0]);

        Assert.True(session.IsFinished());
        Assert.False(session.HasMoreMessages);
    }

    #endregion

    #region Reset

    [Fact]
    public async Task Reset_DropsTheMessageAndLaterOnesAndAsksItAgain()
    {
        // The reset reply returns one message, the question asked again, under "message" rather
        // than "messages".
        using var api = new RecordingApi("""{"message": {"id": "m2", "text": "Again?", "options": [{"key": "a", "text": "A"}]}}""");
        var answered = Question("m2", "a");
        answered.SelectedOptions = [answered.Options![0]];
        // m2 already has an answer and m3 follows it; resetting m2 must remove both and add m2
        // back unanswered.
        var session = Run(api, "running", Question("m1", "x"), answered, Question("m3", "y"));
        IList<UserMessageModel>? removed = null;
        session.MessagesRemoved += messages => removed = messages;

        await session.ResetChatSession("m2");

        Assert.Equal(("POST", "/api/v2/treatment_session/us1/m2/reset/"), (api.Requests[0].Method, api.Requests[0].Path));
        // MessagesRemoved reports the dropped messages, from the reset one to the end.
        Assert.Equal(["m2", "m3"], removed!.Select(message => message.Id));
        Assert.Equal(["m1", "m2"], session.Messages.Select(message => message.Id));
        Assert.False(session.Messages[^1].HasResponse);
    }

    #endregion

    #region Quit and resume

    [Fact]
    public async Task Quit_StopsTheRunSoItStaysResumable()
    {
        // The first reply confirms the stopped status; the second answers the resumable lookup
        // with the same session id.
        using var api = new RecordingApi("""{"user_session": {"id": "us1", "status": "stopped"}}""", """{"session_id": "us1"}""");
        var session = Run(api, "running", Question("m1", "a"));

        await session.Stop();
        var resumable = await api.Client.GetResumableChatSession("s1");

        Assert.Equal(ChatSessionControllerState.Stopped, session.State);
        Assert.Equal(("PUT", "/api/v2/treatment_session/us1/status/"), (api.Requests[0].Method, api.Requests[0].Path));
        // Stopping sends a PUT to .../status/ with status "stopped" in the body, and the later
        // lookup under "s1" returns the session_id "us1" from its reply.
        Assert.Equal("stopped", (string?)JObject.Parse(api.Requests[0].Body)["status"]);
        Assert.Equal("/api/v2/treatment_session/resumable/s1/", api.Requests[1].Path);
        Assert.Equal("us1", resumable);
    }

    [Fact]
    public void Resume_ShowsEarlierAnswersAndAwaitsTheOpenQuestion()
    {
        // The reply describes a stopped run. m1 is answered by option through response_options. m2
        // is answered by free text through response_value. m3 is a date-time question with no
        // answer.
        var reply = JsonConvert.DeserializeObject<TreatmentSessionResponseModel>("""
            {"user_session": {"id": "us1", "status": "stopped"},
             "messages": [{"id": "m1", "text": "?", "options": [{"key": "a", "text": "A"}], "response_options": [{"key": "a", "text": "A"}]},
                          {"id": "m2", "text": "?", "response_type": "free-text", "response_value": {"free_text": "Walking"}},
                          {"id": "m3", "text": "?", "response_type": "datetime"}]}
            """)!;
        using var api = new RecordingApi();
        // The run is seeded with the server's "stopped" status, yet the controller opens it as
        // Started, with m3 still awaiting an answer.
        var session = Run(api, reply.UserSession!.Status!, reply.Messages!.ToArray());

        Assert.Equal(ChatSessionControllerState.Started, session.State);
        Assert.Equal("A", session.Messages[0].SelectedOption?.text);
        Assert.Equal("Walking", (session.Messages[1].ResponseValue as FreeTextResponseValueModel)?.FreeText);
        Assert.True(session.Messages[2].NeedsResponse && !session.Messages[2].HasResponse);
    }

    [Fact]
    public async Task FinishedRun_OpensReadOnly()
    {
        using var api = new RecordingApi();
        // A run with status "finished" opens read-only: answering throws, Stop sends nothing, and
        // CompletedSessionLoaded is set.
        var session = Run(api, "finished", Question("m1", "a"));

        // xUnit's ThrowsAsync<T> accepts only the exact type, so the answer must fail with a plain
        // Exception.
        await Assert.ThrowsAsync<Exception>(() => session.RespondToMessage(session.Messages[0]));
        await session.Stop();

        Assert.True(session.CompletedSessionLoaded);
        // No request reaches the server for a finished run, neither from the refused answer nor
        // from Stop.
        Assert.Empty(api.Requests);
    }

    #endregion

    #region Inputs

    [Fact]
    public void DateTimeInput_EastOfUtc_TakesATimeAnHourAhead()
    {
        TestApp.Start();
        // Saves TZ, sets it to Etc/GMT-2, which in POSIX naming is two hours east of UTC, and
        // clears the cached zone data so local time follows it; finally restores both.
        var zone = Environment.GetEnvironmentVariable("TZ");
        Environment.SetEnvironmentVariable("TZ", "Etc/GMT-2");
        TimeZoneInfo.ClearCachedData();
        try
        {
            object? answer = null;
            var input = new DateTimeChatInputView();
            input.OptionSelected += (options, value, message) => answer = value;
            // A moment one hour ahead in local time is set through the date and time pickers,
            // found by their XAML names.
            var inAnHour = DateTime.Now.AddHours(1);
            input.FindByName<DatePicker>("DatePickerField").Date = inAnHour.Date;
            input.FindByName<TimePicker>("TimePickerField").Time = inAnHour.TimeOfDay;

            // The private click handler is invoked by reflection to confirm without a tap;
            // OptionSelected must then deliver a DatetimeResponseValueModel, so the time is
            // accepted.
            typeof(DateTimeChatInputView).GetMethod("ConfirmButton_Clicked", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(input, [null, EventArgs.Empty]);

            Assert.IsType<DatetimeResponseValueModel>(answer);
        }
        finally
        {
            Environment.SetEnvironmentVariable("TZ", zone);
            TimeZoneInfo.ClearCachedData();
        }
    }

    #endregion
}
