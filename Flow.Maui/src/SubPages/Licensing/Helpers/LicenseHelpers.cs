using Flow.Maui.Services.Licensing;
using Flow.Maui.ViewModels;

namespace Flow.Maui.SubPages.Licensing.Helpers;

public static class LicenseHelpers
{
    /// <summary>The first count licence holders as list rows.</summary>
    public static async Task<List<ManageEditMemberViewModel>> MapLicenceHoldersToViewModelsAsync(ILicenseService licenseService, int count) =>
        (await licenseService.GetLicenceHolderViewModelsAsync()).Take(count).ToList();

    /// <summary>The number of headset users: the licence holders, or the rows shown if more.</summary>
    public static async Task<int> GetHeadsetUserCountAsync(ILicenseService licenseService, int shownCount) =>
        Math.Max(shownCount, (await licenseService.GetLicenceHolderViewModelsAsync()).Count);
}
