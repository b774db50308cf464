/*
 * Keeps the client-side state of one chat session: the message list, whether more messages are
 * expected, the session status string and a lifecycle state. The constructor picks
 * CompletedSessionLoaded for a session whose status is "finished" and Started for any other
 * status. From CompletedSessionLoaded no further state change is allowed, so answering is refused
 * and Stop does nothing. RespondToMessage sends an answer through MainApiClient, appends the
 * returned messages and moves to Finished when the server sends none or the last one needs no
 * reply. ResetChatSession cuts the list back at a message and appends the server's replacement.
 * Listeners follow along through StateChanged, MessagesAdded and MessagesRemoved.
 */
using System.Collections.Concurrent;
using Flow.Maui.Api;
using Flow.Maui.Api.V2;
using Flow.Maui.Models;

namespace Flow.Maui.SessionControllers;

public class ChatSessionController
{
    public delegate void SessionStateChangedEventHandler(
        ChatSessionControllerState state
    );

    /// <summary>
    /// useDelay is passed through from AddMessages; RespondToMessage sends true and
    /// ResetChatSession sends false.
    /// </summary>
    public delegate void MessageAddedEventHandler(
        IList<UserMessageModel> messages,
        bool useDelay = true
    );

    public delegate void MessageRemovedEventHandler(IList<UserMessageModel> messages);

    public event SessionStateChangedEventHandler? StateChanged;
    public event MessageAddedEventHandler? MessagesAdded;
    public event MessageRemovedEventHandler? MessagesRemoved;

    public ChatSessionControllerState State { get; private set; } =
        ChatSessionControllerState.Undefined;
    public MainApiClient MainApiClient { get; private set; } = null!;
    public UserSessionModel UserSession { get; private set; } = null!;
    public List<UserMessageModel> Messages { get; private set; } = null!;
    public bool HasMoreMessages { get; private set; } = false;
    /// <summary>
    /// Holds "running" only until the constructor overwrites it with the session's status, or "" if
    /// that is null; Stop may later set it to "stopped".
    /// </summary>
    public string UserSessionStatus { get; private set; } = "running";
    public bool CompletedSessionLoaded
    {
        get { return State == ChatSessionControllerState.CompletedSessionLoaded; }
    }

    public ChatSessionController(UserSessionModel userSession, MainApiClient apiClient)
    {
        UserSession = userSession;
        UserSessionStatus = userSession.Status ?? "";
        MainApiClient = apiClient;
        Messages = new List<UserMessageModel>(50);

        // Only the exact status "finished" opens the session read-only; any other value, including
        // "", starts it live.
        if (UserSessionStatus == "finished")
        {
            UpdateState(ChatSessionControllerState.CompletedSessionLoaded);
        }
        else
        {
            UpdateState(ChatSessionControllerState.Started);
        }
    }

    /// <summary>
    /// Appends to Messages before raising MessagesAdded, so handlers already see the new items in
    /// the list.
    /// </summary>
    public void AddMessages(
        IList<UserMessageModel> messages,
        bool useDelay = true
    )
    {
        Messages.AddRange(messages);
        MessagesAdded?.Invoke(messages, useDelay);
    }

    /// <summary>
    /// Raises StateChanged only on an actual change. Once the state is CompletedSessionLoaded every
    /// call throws, even for the same state, so callers check CompletedSessionLoaded first.
    /// </summary>
    private void UpdateState(ChatSessionControllerState newState)
    {
        if (State == ChatSessionControllerState.CompletedSessionLoaded)
        {
            throw new Exception("Cannot change state of a completed session under review.");
        }

        if (newState != State)
        {
            State = newState;
            StateChanged?.Invoke(State);
        }
    }

    public bool IsFinished()
    {
        return State == ChatSessionControllerState.Finished;
    }

    public bool IsUserSessionFinished()
    {
        return UserSessionStatus == "finished";
    }

    /// <summary>
    /// A second call sees Stopped and does nothing. The "stopped" status is sent to the server only
    /// when the session status was not already "finished".
    /// </summary>
    public async Task Stop()
    {
        if (
            State != ChatSessionControllerState.Stopped
            && State != ChatSessionControllerState.CompletedSessionLoaded
        )
        {
            UpdateState(ChatSessionControllerState.Stopped);
            if (!IsUserSessionFinished())
            {
                UserSessionStatus = "stopped";
                await SaveSessionStatus();
            }
        }
    }

    public async Task RespondToMessage(UserMessageModel message)
    {
        if (CompletedSessionLoaded)
        {
            throw new Exception("Cannot respond to finished session");
        }

        try
        {
            // Stays null when nothing is selected, so the API gets null rather than an empty
            // array; a null option key is sent as "".
            string[]? optionKeys = null;

            if (message.SelectedOptions != null && message.SelectedOptions.Count > 0)
            {
                List<string> optionKeysList = new List<string>(message.SelectedOptions.Count);
                foreach (MessageResponseOptionModel option in message.SelectedOptions)
                {
                    optionKeysList.Add(option.key ?? "");
                }

                optionKeys = optionKeysList.ToArray();
            }

            RespondToTreatmentSessionResponseModel messageResponse = await MainApiClient.RespondToChatSessionMessage(
                UserSession.Id,
                message.Id,
                optionKeys,
                message.ResponseValue
            );
            // Example: a reply with three messages whose last has NeedsResponse false adds all
            // three and then moves to Finished; a null or empty list goes straight to Finished.
            HasMoreMessages =
                messageResponse.Messages != null && messageResponse.Messages.Count > 0;

            bool isLastMessages = false;

            if (HasMoreMessages)
            {
                AddMessages(messageResponse.Messages!, true);

                UserMessageModel lastMessage = messageResponse.Messages![
                    messageResponse.Messages.Count - 1
                ];
                isLastMessages = !lastMessage.NeedsResponse;
            }

            if (!HasMoreMessages || isLastMessages)
            {
                // Cleared here as well, so after a final batch of messages HasMoreMessages reads
                // false.
                HasMoreMessages = false;
                UpdateState(ChatSessionControllerState.Finished);
            }
        }
        catch (ApiClientException ex)
        {
            throw;
        }
    }

    /// <summary>
    /// The server call comes first; the local list is trimmed only once it returns, and the
    /// replacement message is added without delay.
    /// </summary>
    public async Task ResetChatSession(string lastMessageId)
    {
        ResetTreatmentSessionResponseModel resetResponse =
            await MainApiClient.ResetChatSession(UserSession.Id, lastMessageId);
        RemoveNewerMessagesIncluding(lastMessageId);

        if (resetResponse.Message != null)
        {
            AddMessages(new List<UserMessageModel>() { resetResponse.Message }, false);
        }
    }

    /// <summary>
    /// Removes the message with this id and every message after it; with five messages and the id
    /// at index 2, indices 2 to 4 go. The id must be in Messages, otherwise IndexOf gives -1 and
    /// GetRange throws.
    /// </summary>
    private void RemoveNewerMessagesIncluding(string messageId)
    {
        UserMessageModel? firstNewerMessage = Messages.FirstOrDefault(
            (message) => message.Id == messageId
        );
        int firstNewerMessageIndex = Messages.IndexOf(firstNewerMessage!);
        List<UserMessageModel> removedMessages = Messages.GetRange(
            firstNewerMessageIndex,
            Messages.Count - firstNewerMessageIndex
        );
        Messages.RemoveRange(
            firstNewerMessageIndex,
            Messages.Count - firstNewerMessageIndex
        );

        MessagesRemoved?.Invoke(removedMessages!);
    }

    /// <summary>
    /// Sends UserSessionStatus to the server and adopts the returned session if one comes back.
    /// ApiClientException is swallowed, so Stop completes even when saving the status fails.
    /// </summary>
    private async Task SaveSessionStatus()
    {
        if (CompletedSessionLoaded)
        {
            // Cannot modify the session status for a completed session
        }
        else
        {
            try
            {
                ChatSessionStatusResponseModel response = await MainApiClient.PutChatSessionStatus(
                    UserSession.Id,
                    UserSessionStatus
                );
                UserSession = response.UserSession ?? UserSession;
            }
            catch (ApiClientException apiEx)
            {
                // Do nothing
            }
        }
    }
}

/// <summary>
/// Undefined is the value held before the constructor's first UpdateState call.
/// </summary>
public enum ChatSessionControllerState
{
    Undefined = 0,
    CompletedSessionLoaded = 1,
    Started = 2,
    Finished = 3,
    Stopped = 4
}
