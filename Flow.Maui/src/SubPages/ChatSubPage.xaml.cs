/*
 * Opens a treatment session run in a chat view and keeps it in step with a ChatSessionController.
 * The two static factories get the controller from the ChatSessionManager, either new, resumed or
 * reviewed, and show an alert and return null when the API fails. The constructor draws the loaded
 * messages and subscribes to MessagesAdded and MessagesRemoved, which redraw the list as the bot
 * answers or a reset drops messages. ShowInput builds the input for the last unanswered message,
 * and Send posts the answer and then calls ShowInput again or Finish. Headset activities may start
 * a stimulation session, whose state changes present and dismiss overlay pages above the chat.
 */
using Flow.Maui.Api;
using Flow.Maui.Localization;
using Flow.Maui.Models;
using Flow.Maui.SessionControllers;
using Flow.Maui.SubPages.ChatActivitySubPages;
using Flow.Maui.SubPages.Headset;
using Flow.Maui.SubPages.Stimulation;
using Flow.Maui.Views;
using Flow.Maui.Views.ChatInputViews;

namespace Flow.Maui.SubPages;

/// <summary>
/// The chat screen of one run of a treatment session. The bot messages come from the
/// ChatSessionController, and the last message that needs an answer gets its input below the list.
/// A finished run opens read-only.
/// </summary>
public partial class ChatSubPage : BaseSubPage
{
    /// <summary>
    /// Shared with the manager that created it; the page subscribes to its events and unsubscribes
    /// in OnRemoved.
    /// </summary>
    readonly ChatSessionController session;
    /// <summary>
    /// The session (item) id the run was started for; empty when a finished run is reviewed.
    /// </summary>
    readonly string sessionId;
    /// <summary>
    /// Options toggled so far on a multiple-choice message; ClearInput empties it whenever the
    /// input is rebuilt.
    /// </summary>
    readonly List<MessageResponseOptionModel> checkedOptions = new();
    /// <summary>
    /// The message whose input is on screen, or null. Send ignores any other message, so a second
    /// tap after ClearInput, or a callback from an old video, sends nothing.
    /// </summary>
    UserMessageModel? awaitedMessage;
    /// <summary>
    /// Task of the latest batch from MessagesAdded. Send and ChangeAnswer await it, so the next
    /// input appears only after the delayed bot messages are shown.
    /// </summary>
    Task showingMessages = Task.CompletedTask;
    /// <summary>
    /// Set only by a start-stimulation activity; its StateChanged handler is moved to each new
    /// session and removed in OnRemoved.
    /// </summary>
    StimulationSessionController? stimulationSession;

    /// <summary>
    /// Returns null after an alert when the API fails, so callers present the page only when it is
    /// non-null.
    /// </summary>
    public static async Task<ChatSubPage?> InitStartedSessionChatSubPage(string itemId)
    {
        var chatSessionManager = App.AppManager.ChatSessionManager;
        try
        {
            var userSessionId = await chatSessionManager.GetResumableSession(itemId);
            // The resume dialog shows only when a resumable session exists; confirming resumes it,
            // declining creates a new one for the same item.
            var resume = userSessionId != null && await Confirm.ShowAsyncSafe(Lang.ResumeSessionAlert_text,
                Lang.ResumeSessionAlert_title, Lang.ResumeSessionAlert_ResumeButton_title,
                Lang.ResumeSessionAlert_RestartButton_title);

            var chatSession = resume
                ? await chatSessionManager.ResumeSession(userSessionId!, TimeZoneInfo.Local.Id)
                : await chatSessionManager.CreateSession(TimeZoneInfo.Local.Id, itemId);
            // The item id becomes sessionId, which IsTreatmentSessionPage and Finish compare
            // against.
            return new ChatSubPage(chatSession, itemId);
        }
        catch (ApiClientException ex)
        {
            await ShowOpenError(ex);
            return null;
        }
    }

    /// <summary>
    /// Reopens a finished run by its user session id.
    /// </summary>
    public static async Task<ChatSubPage?> InitReviewCompletedChatSubPage(string userSessionId)
    {
        try
        {
            var chatSession = await App.AppManager.ChatSessionManager.ResumeSession(userSessionId, TimeZoneInfo.Local.Id);
            return new ChatSubPage(chatSession, "");
        }
        catch (ApiClientException ex)
        {
            await ShowOpenError(ex);
            return null;
        }
    }

    static Task ShowOpenError(ApiClientException ex)
    {
        // A stimulation limit gets its own message; every other API error goes through
        // ShowFromException.
        return ex is StimulationLimitExceededException
            ? Alert.ShowAsyncSafe(Lang.CantStimulate_StimulationLimitReached, Lang.Toolbar_CantStimulateScheduledStimulation_Title, Lang.Alert_ok)
            : Alert.ShowFromException(ex);
    }

    ChatSubPage(ChatSessionController session, string sessionId)
    {
        InitializeComponent();

        ShowToolbarBackButton = true;

        this.session = session;
        this.sessionId = sessionId;

        // Messages already loaded are drawn at once, with no reading pause, before the handlers
        // are attached.
        foreach (var message in session.Messages)
        {
            AddMessageViews(message);
        }

        session.MessagesAdded += Session_MessagesAdded;
        session.MessagesRemoved += Session_MessagesRemoved;
        // Called after the views exist, so the input follows the last drawn message.
        ShowInput();
    }

    public override bool IsTreatmentSessionPage(string treatmentSessionId)
    {
        return sessionId == treatmentSessionId;
    }

    public override bool OnBackButton(bool nativeButton)
    {
        // A reviewed run returns true at once; a live run returns false and asks whether to end
        // it.
        if (session.CompletedSessionLoaded) return true;

        AskToEndSession();
        return false;
    }

    public override void OnRemoved()
    {
        // Detaches from the controller, which may live longer than this page.
        session.MessagesAdded -= Session_MessagesAdded;
        session.MessagesRemoved -= Session_MessagesRemoved;

        if (stimulationSession != null)
        {
            stimulationSession.StateChanged -= StimulationSession_StateChanged;
        }
    }

    async void AskToEndSession()
    {
        // Confirming stops the session before the page slides away; declining leaves the chat as
        // it was.
        if (await Confirm.ShowAsyncSafe(Lang.EndSessionAlert_resumable_text, Lang.EndSessionAlert_title,
                Lang.EndSessionAlert_EndButton_title, Lang.EndSessionAlert_ContinueButton_title))
        {
            await session.Stop();
            await Dismiss(SubPageTransition.SlideHorizontal);
        }
    }

    #region Messages

    void Session_MessagesAdded(IList<UserMessageModel> messages, bool useDelay)
    {
        // Each batch replaces the stored task, so later awaits wait only for the newest batch.
        showingMessages = ShowMessages(messages, useDelay);
    }

    void Session_MessagesRemoved(IList<UserMessageModel> messages)
    {
        // The whole list is redrawn from session.Messages rather than the removed items being
        // taken out one by one.
        MessagesLayout.Clear();
        foreach (var message in session.Messages)
        {
            AddMessageViews(message);
        }
    }

    /// <summary>
    /// A batch is shown one message after the other, each after a reading pause that follows the
    /// user's reading speed setting.
    /// </summary>
    async Task ShowMessages(IList<UserMessageModel> messages, bool useDelay)
    {
        foreach (var message in messages)
        {
            if (useDelay)
            {
                // Example: a 50-character text waits 500 + 20 × 50 = 1500 ms, and with a
                // multiplier of 1.5 it waits 2250 ms; from 100 characters on, the 2500 ms cap
                // applies before the multiplier.
                var readingTime = Math.Min(2500, 500 + 20 * message.Text.Length);
                await Task.Delay((int)(readingTime * App.AppManager.UserManager.CurrentUserSettings.TextTimeoutMultiplier));
            }

            AddMessageViews(message);
        }
    }

    void AddMessageViews(UserMessageModel message)
    {
        // An empty text draws no bubble; a title message uses the title label style.
        if (message.Text.Length > 0)
        {
            var style = message.Type == MessageTypes.TITLE ? "TitleLabelBlack" : "TextLabelBlack";
            MessagesLayout.Add(Bubble(message.Text, style, "GreyFrameBackground", LayoutOptions.Start));
        }

        if (message.Media != null)
        {
            var mediaView = new VerticalStackLayout { HorizontalOptions = LayoutOptions.Start, Spacing = 5 };
            mediaView.Add(new Image { Source = message.Media.ThumbnailUrl, HeightRequest = 180, Aspect = Aspect.AspectFill });
            mediaView.Add(new Label { Text = message.Media.Title, Style = GetResource<Style>("TextLabelBlack") });
            if (message.Media.IsVideo)
            {
                // Only a video is tappable; other media show the thumbnail and title alone.
                mediaView.GestureRecognizers.Add(Tap(() => OpenVideo(message)));
            }
            MessagesLayout.Add(mediaView);
        }

        AddAnswerView(message);
    }

    /// <summary>
    /// An answer just sent with no option (a video watched to its end) counts as the message's one
    /// option, as the server stores it and a resumed session shows it.
    /// </summary>
    void AddAnswerView(UserMessageModel message, bool sent = false)
    {
        // Checked in order: free text, then a date shown in local time with the short "g" pattern,
        // then more than one selected option as a count, then the single selected option's text. A
        // null SelectedOptions makes the count test false.
        var answer = message.ResponseValue switch
        {
            FreeTextResponseValueModel freeText => freeText.FreeText,
            DatetimeResponseValueModel datetime => datetime.Datetime.ToLocalTime().ToString("g"),
            _ when message.SelectedOptions?.Count > 1 =>
                string.Format(Lang.ChatResponseViewModel_RenderText__0__options_selected, message.SelectedOptions.Count),
            _ => message.SelectedOption?.text ?? (sent && message.Options?.Count == 1 ? message.Options[0].text : null),
        };
        // A message without any answer gets no answer bubble.
        if (answer == null) return;

        var bubble = Bubble(answer, "TextLabelBlack", "LightBlue", LayoutOptions.End);
        // Answer bubbles can be tapped to change the answer only in a live run.
        if (!session.CompletedSessionLoaded)
        {
            bubble.GestureRecognizers.Add(Tap(() => ChangeAnswer(message)));
        }
        MessagesLayout.Add(bubble);
    }

    static Frame Bubble(string text, string labelStyle, string backgroundColor, LayoutOptions side)
    {
        return new Frame
        {
            Padding = 15,
            HasShadow = false,
            CornerRadius = 20,
            HorizontalOptions = side,
            BackgroundColor = GetResource<Color>(backgroundColor),
            Content = new Label { Text = text, Style = GetResource<Style>(labelStyle) },
        };
    }

    static T GetResource<T>(string key)
    {
        return (T)Application.Current!.Resources[key];
    }

    static TapGestureRecognizer Tap(Action action)
    {
        var tap = new TapGestureRecognizer();
        tap.Tapped += (_, _) => action();
        return tap;
    }

    #endregion

    #region Answers

    /// <summary>
    /// Shows the input for the last message when it still waits for an answer.
    /// </summary>
    void ShowInput()
    {
        // Cleared first, so the old input goes away even when no message now waits for an answer.
        ClearInput();
        _ = MessagesScrollView.ScrollToAsync(MessagesLayout, ScrollToPosition.End, true);

        var message = session.Messages.LastOrDefault();
        // Returns without input for a reviewed run, an empty chat, a message that needs no
        // response, or one already answered or marked as responded.
        if (session.CompletedSessionLoaded || message == null || !message.NeedsResponse
            || message.HasResponse || message.HasResponded)
        {
            return;
        }
        awaitedMessage = message;

        // Headset activities take precedence over the response type, so such a message always gets
        // the big headset button.
        if (message.ActivityType is ActivityTypes.TINGLE or ActivityTypes.START_STIMULATION)
        {
            var headsetButton = new LargeButton
            {
                Text = message.ActivityType == ActivityTypes.TINGLE
                    ? Lang.StartStimulation_TingleButton_title
                    : Lang.StartStimulation_StartStimulationButton_title,
                IsExtraLarge = true,
            };
            headsetButton.Clicked += (_, _) => OpenHeadsetActivity(message);
            InputLayout.Add(headsetButton);
        }
        else if (message.ResponseType == ResponseTypes.FREE_TEXT)
        {
            AddInputView(new FreeTextChatInputView(), message);
        }
        else if (message.ResponseType == ResponseTypes.DATETIME)
        {
            AddInputView(new DateTimeChatInputView(), message);
        }
        else if (message.Options != null)
        {
            AddOptions(message, message.Options);
        }
    }

    void ClearInput()
    {
        awaitedMessage = null;
        checkedOptions.Clear();
        foreach (var inputView in InputLayout.OfType<BaseChatInputView>())
        {
            inputView.OnDisappearing();
        }
        InputLayout.Clear();
    }

    void AddInputView(BaseChatInputView inputView, UserMessageModel message)
    {
        inputView.Message = message;
        // The input view passes the response value, which Respond stores before sending.
        inputView.OptionSelected += (_, responseValue, _) => Respond(message, responseValue);
        InputLayout.Add(inputView);
        inputView.OnAppeared();
    }

    /// <summary>
    /// One option answers at once; a multiple-choice message is answered with the checked options
    /// once their number is within its limits.
    /// </summary>
    void AddOptions(UserMessageModel message, IList<MessageResponseOptionModel> options)
    {
        // Single-choice messages send on the first tap; the send button is added only for multiple
        // choice.
        var isMultipleChoice = message.ResponseType == ResponseTypes.MULTIPLE_CHOICE;
        var sendButton = new LargeButton { IsSendButton = true, IsEnabled = false, HorizontalOptions = LayoutOptions.End };
        sendButton.Clicked += async (_, _) =>
        {
            // The list is copied because Send calls ClearInput, which empties checkedOptions;
            // without the copy the selection would be lost.
            message.SelectedOptions = checkedOptions.ToList();
            await Send(message);
        };

        foreach (var option in options)
        {
            var optionButton = new LargeRadioButton { Text = option.text };
            optionButton.Tapped += async (_, _) =>
            {
                if (!isMultipleChoice)
                {
                    message.SelectedOptions = [option];
                    await Send(message);
                    return;
                }

                // Remove returns false when the option was not checked, so a tap adds it; a second
                // tap removes it.
                if (!checkedOptions.Remove(option))
                {
                    checkedOptions.Add(option);
                }
                optionButton.IsChecked = checkedOptions.Contains(option);
                // The send button is enabled only while ValidateNumResponses accepts the number of
                // checked options.
                sendButton.IsEnabled = message.ValidateNumResponses(checkedOptions.Count);
            };
            InputLayout.Add(optionButton);
        }

        if (isMultipleChoice)
        {
            InputLayout.Add(sendButton);
        }
    }

    async void Respond(UserMessageModel message, object? responseValue)
    {
        message.ResponseValue = responseValue;
        await Send(message);
    }

    async Task Send(UserMessageModel message)
    {
        // Runs only for the awaited message, and ClearInput sets that to null at once, so one
        // answer is sent once.
        if (message != awaitedMessage) return;
        ClearInput();

        // The count before the answer bubble marks where to roll back from on failure.
        var answerViewsIndex = MessagesLayout.Count;
        AddAnswerView(message, sent: true);
        try
        {
            await session.RespondToMessage(message);
            message.HasResponded = true;
            // Waits for the reply batch that the response produced before the input is rebuilt.
            await showingMessages;
        }
        catch (ApiClientException ex)
        {
            // Removes the answer bubble and every view added after it, then clears the answer so
            // the message reads as unanswered again.
            while (MessagesLayout.Count > answerViewsIndex)
            {
                MessagesLayout.RemoveAt(answerViewsIndex);
            }
            message.SelectedOptions = null;
            message.ResponseValue = null;
            await Alert.ShowFromException(ex);
        }

        // After a failure the run is normally not finished, so ShowInput offers the same message
        // again.
        if (session.IsFinished())
        {
            await Finish();
        }
        else
        {
            ShowInput();
        }
    }

    async void ChangeAnswer(UserMessageModel message)
    {
        // Changing an answer is offered only while some message waits for input.
        if (awaitedMessage == null) return;
        if (!await Confirm.ShowAsyncSafe(Lang.AskIfChangeAswer_Message, "", Lang.AskIfChangeAswer_Yes, Lang.AskIfChangeAswer_No)) return;

        ClearInput();
        try
        {
            // The session is reset back to the tapped message; ShowInput then builds input for
            // whatever is last, and it also runs after a failed reset so the input comes back.
            await session.ResetChatSession(message.Id);
            await showingMessages;
        }
        catch (ApiClientException ex)
        {
            await Alert.ShowFromException(ex);
        }
        ShowInput();
    }

    /// <summary>
    /// Presents the finished page over the chat, then takes the chat out from behind it.
    /// </summary>
    async Task Finish()
    {
        // Kept in a local because this page is dismissed from the container after the finished
        // page is presented.
        var parentContainer = ParentContainer;
        if (parentContainer == null) return;

        // An empty key is used when the user session has no session.
        var finishedSubPage = new ChatFinishedSubPage(session.UserSession.Session?.Key ?? "", session.UserSession.Id);
        await parentContainer.PresentSubPage(finishedSubPage, SubPageTransition.SlideHorizontal);
        App.AppManager.ChatSessionManager.NotifyChatSessionCompleted(sessionId);
        parentContainer.DismissTreatmentSessionPages(sessionId);
    }

    #endregion

    #region Activities

    async void OpenVideo(UserMessageModel message)
    {
        if (ParentContainer == null || message.Media == null) return;

        var videoSubPage = new YouTubeActivitySubPage(message.Media.ProviderId);
        // Only the awaited message's video can send an answer; older videos open just for viewing.
        if (message == awaitedMessage)
        {
            videoSubPage.RespondCallback = responseValue => Respond(message, responseValue);
        }
        await ParentContainer.PresentSubPage(videoSubPage, SubPageTransition.SlideHorizontal);
    }

    /// <summary>
    /// A tingle only tests the headset; a start-stimulation activity starts a stimulation session,
    /// whose ramping and paused pages the chat shows.
    /// </summary>
    async void OpenHeadsetActivity(UserMessageModel message)
    {
        if (ParentContainer == null) return;

        var onlyTingle = message.ActivityType == ActivityTypes.TINGLE;
        // A tingle leaves the stimulation field as it is and passes it on unchanged.
        if (!onlyTingle)
        {
            if (stimulationSession != null)
            {
                // Detaching from the old session first keeps the handler from running twice per
                // state change.
                stimulationSession.StateChanged -= StimulationSession_StateChanged;
            }
            App.AppManager.InitNewStimulationSession();
            stimulationSession = App.AppManager.CurrentStimulationSession;
            // Assumes InitNewStimulationSession has set CurrentStimulationSession.
            stimulationSession!.StateChanged += StimulationSession_StateChanged;
        }

        await ParentContainer.PresentSubPage(new PrepareHeadsetSequenceSubPage
        {
            OnlyTingle = onlyTingle,
            StimulationSession = stimulationSession,
            RespondCallback = responseValue => Respond(message, responseValue),
        }, SubPageTransition.SlideHorizontal);
    }

    async void StimulationSession_StateChanged(object? sender, StimulationSessionState state)
    {
        var parentContainer = ParentContainer;
        if (parentContainer == null || stimulationSession == null) return;

        // The new overlay is presented before the other overlay beneath it is dismissed. A hold, a
        // finish or an abort removes both overlays and shows the chat again.
        switch (state)
        {
            case StimulationSessionState.RampingUp:
            case StimulationSessionState.RampingDown:
                await parentContainer.PresentSubPage(new RampingStimulationSubPage(), SubPageTransition.Fade);
                await parentContainer.DismissPageTypes([typeof(PausedStimulationSubPage)], SubPageTransition.None);
                break;
            case StimulationSessionState.CurrentHold:
                await parentContainer.DismissPageTypes([typeof(RampingStimulationSubPage), typeof(PausedStimulationSubPage)], SubPageTransition.Fade);
                break;
            case StimulationSessionState.Paused:
                await parentContainer.PresentSubPage(new PausedStimulationSubPage(stimulationSession), SubPageTransition.Fade);
                await parentContainer.DismissPageTypes([typeof(RampingStimulationSubPage)], SubPageTransition.None);
                break;
            case StimulationSessionState.Finished:
            case StimulationSessionState.Aborted:
                await parentContainer.DismissPageTypes([typeof(RampingStimulationSubPage), typeof(PausedStimulationSubPage)], SubPageTransition.SlideHorizontal);
                break;
        }
    }

    #endregion
}
