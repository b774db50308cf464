using Flow.Maui.Localization;
using Flow.Maui.Services.Devices;

namespace Flow.Maui.ViewModels;

public class ManageMemberDialogViewModel
{
    /// <summary>id: the entry's serial number or tag. The two flags the caller passes are not used.</summary>
    public ManageMemberDialogViewModel(bool isNewMember, string? id, bool isOwner, bool isEditing)
    {
        Id = id;
        IsOwner = isOwner;
    }

    public string? Id { get; }
    public bool IsOwner { get; }
    public string Title { get; } = Lang.HeadsetAccountPage_ManageMemberTitle;
    public FlowDevice? FlowDevice { get; set; }
}
