/*
 * Base for chat answer inputs. Assigning Message runs the subclass hook OnMessageSet. Subclasses
 * report an answer through NotifyOptionSelected, which raises OptionSelected with the current
 * message attached. They publish the height they need through NeededHeight so the host can resize
 * them.
 */
using System.Threading.Tasks;
using Flow.Maui.Models;
using Microsoft.Maui.Controls;
using UserMessageModel = Flow.Maui.Models.UserMessageModel;

namespace Flow.Maui.Views.ChatInputViews;

public abstract class BaseChatInputView : ContentView
{
    public delegate void OptionSelectedEventHandler(IList<MessageResponseOptionModel> responseOptions,
        object responseValue, UserMessageModel message);


    private UserMessageModel message;

    protected BaseChatInputView()
    {
        BackgroundColor = Colors.White;
    }

    public UserMessageModel Message
    {
        get => message;
        set
        {
            // The field is stored before OnMessageSet runs, so the hook can already read Message.
            message = value;
            OnMessageSet();
        }
    }

    protected abstract void OnMessageSet();

    public event OptionSelectedEventHandler OptionSelected;


    public abstract bool IsInputEnabled { get; set; }

    protected void NotifyOptionSelected(MessageResponseOptionModel[] options, object responseValue)
    {
        OptionSelected?.Invoke(options, responseValue, message);
    }

    public virtual void OnAppeared()
    {
        // Input is enabled only when a message exists and has no response yet; a null Message
        // gives false.
        IsInputEnabled = Message?.HasResponse == false;
    }

    public virtual void OnDisappearing()
    {
    }

    public delegate Task NeededHeightChangedEventHandler(double neededHeight);

    public event NeededHeightChangedEventHandler NeededHeightChanged;


    /// <summary>
    /// -1 means no height has been reported yet, so any first height other than -1 raises
    /// NeededHeightChanged.
    /// </summary>
    private double neededHeight = -1;

    public double NeededHeight
    {
        get => neededHeight;
        protected set
        {
            // Example: setting 50.04 and then 50.01 rounds both to 50.0, so the second set raises
            // no event.
            var rounded = Math.Round(value, 1);
            //Let just handle an approximation, we often get small differences
            var changed = !rounded.Equals(neededHeight);
            if (changed)
            {
                neededHeight = rounded;
                NeededHeightChanged?.Invoke(neededHeight);
            }
        }
    }
}
