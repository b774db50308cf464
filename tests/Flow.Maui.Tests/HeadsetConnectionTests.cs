/*
 * Drives HeadsetConnectionHelper on the app's mock headset and checks the sequence of
 * ConnectionStateChanged states it reports. Connect builds a helper on a new SubPageContainer,
 * records every state, checks the bool that the connect call returns and disposes the helper. Each
 * test disconnects the headset first, so the scan path runs.
 */
using System.Net;
using System.Net.Sockets;
using Flow.Maui.Api.V2;
using Flow.Maui.Headset;
using Flow.Maui.Host;
using Flow.Maui.Managers;
using Flow.Maui.Views;
using Xunit;
using State = Flow.Maui.Headset.HeadsetConnectionHelper.HeadsetConnectionState;

namespace Flow.Maui.Tests;

/// <summary>The connection helper's paths on the app's MockHeadset.</summary>
public class HeadsetConnectionTests
{
    readonly AppManager app = TestApp.Start();

    [Fact]
    public async Task ConnectHeadset_ScansAndConnects_AndSkipsBothOnceConnected()
    {
        await app.Headset.Disconnect();

        // The scan may report the headset more than once: each report says Connecting again.
        var states = await Connect(helper => helper.ConnectHeadset(), expected: true);
        Assert.Equal([State.Scanning, State.Connecting, State.Done], states.Distinct());
        Assert.True(app.Headset.IsConnected);

        states = await Connect(helper => helper.ConnectHeadset(), expected: true);
        // Once the headset is connected, a second call skips scanning and connecting and reports
        // only Done.
        Assert.Equal([State.Done], states);
    }

    [Fact]
    public async Task ConnectAndInitHeadset_RefusesStimulationWhenTheServerCannotBeReached()
    {
        await app.Headset.Disconnect();
        HeadsetConnectionHelper? used = null;
        var served = app.MainApiClient;
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var unserved = new MainApiClient($"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/api/");
        probe.Stop();
        // MainApiClient is swapped by reflection for a client aimed at a port that was just
        // released, so initialisation cannot reach the server; finally puts the served client
        // back.
        var client = typeof(AppManager).GetProperty(nameof(AppManager.MainApiClient))!;
        client.SetValue(app, unserved);
        List<State> states;
        try
        {
            // The connection is started but not awaited yet, because it waits on the error alert
            // that the background task closes with Back.
            var connecting = Connect(helper => { used = helper; return helper.ConnectAndInitHeadset(); }, expected: false);
            // The app shows the error in an alert and goes on once it is closed.
            await Task.Run(() => { TestApp.WaitFor("-- alert"); PhoneHost.Back(); });
            states = await connecting;
        }
        finally
        {
            client.SetValue(app, served);
        }

        // Initializing is reached and the run still ends Done, while the call returns false and
        // IsUnexpectedError is set.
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
