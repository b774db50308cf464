/*
 * Opens the headset account sub-page for a logged-in test user on the UI thread and lets pending
 * work settle. It then checks that the plan, members, paused-subscription and too-many-members
 * frames all stay hidden.
 */
using Flow.Maui.Host;
using Flow.Maui.SubPages.Licensing;
using Microsoft.Maui.Controls;
using Xunit;

namespace Flow.Maui.Tests;

/// <summary>The headset account page of a logged-in user, whom the server gives no licence.</summary>
public class HeadsetAccountTests
{
    [Fact]
    public void OpeningThePageWithTheLicenceRefusedShowsNoPlanAndNoMembers()
    {
        TestApp.LoggedIn();
        var page = PhoneHost.OnUi(() =>
        {
            var opened = new HeadsetAccountSubPage();
            opened.OnAppeared();
            return opened;
        });
        // Settle lets the loading started by OnAppeared finish before the frames are read.
        PhoneHost.Settle();

        PhoneHost.OnUi(() =>
        {
            Assert.False(page.FindByName<Frame>("PlanFrame").IsVisible);
            Assert.False(page.FindByName<Frame>("MembersFrame").IsVisible);
            Assert.False(page.FindByName<Frame>("SubscriptionPausedFrame").IsVisible);
            Assert.False(page.FindByName<Frame>("TooManyMembersFrame").IsVisible);
            // OnUi returns a value, so the check returns 0.
            return 0;
        });
    }
}
