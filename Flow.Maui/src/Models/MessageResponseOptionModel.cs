namespace Flow.Maui.Models
{
    /// <summary>
    /// An answer option of a chat message. Like EventModel, the members carry the JSON names.
    /// </summary>
    public class MessageResponseOptionModel
    {
        public string? key { get; set; }
        public string? text { get; set; }
    }
}
