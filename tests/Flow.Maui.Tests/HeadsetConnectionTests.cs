using Flow.Maui.Headset;
using Flow.Maui.Managers;
using Flow.Maui.Views;
using Xunit;
using State = Flow.Maui.Headset.HeadsetConnectionHelper.HeadsetConnectionState;

namespace Flow.Maui.Tests;

/// <summary>The connection helper's paths on the app's MockHeadset.</summary>
[Collection(CoreTestApp.Collection)]
public class HeadsetConnectionTests
{
    readonly AppManager app = CoreTestApp.Start();

    [Fact]
    public async Task ConnectHeadset_ScansAndConnects_AndSkipsBothOnceConnected()
    {
        await app.Headset.Disconnect();

        var states = await Connect(helper => helper.ConnectHeadset(), expected: true);
        Assert.Equal([State.Scanning, State.Connecting, State.Done], states);
        Assert.True(app.Headset.IsConnected);

        states = await Connect(helper => helper.ConnectHeadset(), expected: true);
        Assert.Equal([State.Done], states);
    }

    [Fact]
    public async Task ConnectAndInitHeadset_RefusesStimulationWhenTheServerCannotBeReached()
    {
        await app.Headset.Disconnect();
        HeadsetConnectionHelper? used = null;

        var states = await Connect(helper => { used = helper; return helper.ConnectAndInitHeadset(); }, expected: false);

        Assert.Equal([State.Scanning, State.Connecting, State.Initializing, State.Done], states);
        Assert.True(used!.IsUnexpectedError);
    }

    async Task<List<State>> Connect(Func<HeadsetConnectionHelper, Task<bool>> connect, bool expected)
    {
        var states = new List<State>();
        using var helper = new HeadsetConnectionHelper(new SubPageContainer());
        helper.ConnectionStateChanged += (state, _) => states.Add(state);
        Assert.Equal(expected, await connect(helper));
        return states;
    }
}
