using Flow.Maui.Services.Devices;
using Flow.Maui.SubPages;

namespace Flow.Maui.ViewModels;

/// <summary>A row of the headset account's member list, or a device entry offered when adding a member.</summary>
public class ManageEditMemberViewModel
{
    public string Title { get; set; } = "";
    public string? Tag { get; set; }
    public string DaysLeftText { get; set; } = "";
    public bool IsOwner { get; set; }
    public FlowDevice? FlowDevice { get; set; }
    public BaseSubPage? Page { get; set; }
}
