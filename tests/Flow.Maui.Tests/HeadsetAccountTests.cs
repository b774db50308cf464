using Flow.Maui.SubPages.Licensing;
using Microsoft.Maui.Controls;
using Xunit;

namespace Flow.Maui.Tests;

/// <summary>
/// Runs on the app started as the host starts it (issue 11): MauiProgram.CreateMauiApp() with
/// IPlatformApplication.Current set (the page takes its services from it), App with its resources,
/// a dispatcher, Essentials, the named font size service (FontSize="Micro"), and the FlowApi
/// replacement at Config.MainApiUrl, which answers license/main/ without a licence.
/// </summary>
public class HeadsetAccountTests
{
    [Fact(Skip = "needs the host's platform setup (issue 11)")]
    public async Task OpeningThePageWithTheLicenceRefusedShowsNoPlanAndNoMembers()
    {
        var page = new HeadsetAccountSubPage();
        page.OnAppeared();

        var plan = page.FindByName<Frame>("PlanFrame");
        var members = page.FindByName<Frame>("MembersFrame");
        for (var tries = 0; (plan.IsVisible || members.IsVisible) && tries < 100; tries++)
            await Task.Delay(100);

        Assert.False(plan.IsVisible);
        Assert.False(members.IsVisible);
        Assert.False(page.FindByName<Frame>("SubscriptionPausedFrame").IsVisible);
        Assert.False(page.FindByName<Frame>("TooManyMembersFrame").IsVisible);
    }
}
