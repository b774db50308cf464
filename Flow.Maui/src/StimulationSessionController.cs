/*
 * Runs one day's 30-minute stimulation budget on a headset. Start asks the headset to ramp up;
 * after that the headset's status events drive the session state and start or stop a one-second
 * timer. Each tick counts down the remaining time, triggers the end sequence near the end and
 * saves progress. At zero each tick asks for a ramp-down until it happens or the session aborts.
 * When stimulation stops, the stretch just run is subtracted from the budget and the session
 * becomes Paused or Finished.
 */
using Flow.Maui.Headset;
using Flow.Maui.Managers;
using Flow.Maui.Utils;
using Segment.Model;

namespace Flow.Maui;

public class StimulationSessionController
{
    NotificationManager notificationManager;
    UserManager userManager;
    StimulationEventsManager stimulationEventsManager;
    SegmentManager trackingManager;

    public event EventHandler Disposed;
    public event EventHandler<StimulationSessionState> StateChanged;

    BaseHeadset Headset { get; }

    const int StimulationSeconds = 1800; //30 min
    const int TimerTickMilliseconds = 1000; //1 s

    /// <summary>
    /// Remaining budget minus the time the headset has stimulated since its stopwatch was last
    /// reset; e.g. 1200 s budget with 300 s in the current stretch gives 900.
    /// </summary>
    public double SecondsLeft => secondsLeftToday - Headset.GetStimulationDuration();

    public double SecondsElapsed => StimulationSeconds - SecondsLeft;

    public Utils.Timer StimulationTimer { get; }

    bool HasStarted => State != StimulationSessionState.NotStarted;

    /// <summary>
    /// Share of the full 1800 s used, from 0 to 100; with 1200 s left, (1 - 1200/1800) * 100 ≈
    /// 33.3.
    /// </summary>
    public float PercentDone => (float)(1-(SecondsLeft/StimulationSeconds)) * 100;

    public bool IsStimulating => State == StimulationSessionState.CurrentHold || State == StimulationSessionState.RampingUp || State == StimulationSessionState.RampingDown;

    public StimulationSessionState State { get; private set; } = StimulationSessionState.NotStarted;

    public StimulationSessionPausedSource StimulationPausingSource { get; private set; } = StimulationSessionPausedSource.Unknown;

    public bool IsFinished => State == StimulationSessionState.Finished;

    public bool IsAborted => State == StimulationSessionState.Aborted;

    public bool IsRunning => (!IsFinished && HasStarted && !IsAborted);

    public double LegacySecondsLeft { get; set; } = StimulationSessionController.StimulationSeconds;

    public bool ShouldAskPainRating { get; set; } = false;

    /// <summary>
    /// Reduced only when a stimulation stretch ends while the session is running, so time in the
    /// current stretch is counted through the headset stopwatch instead.
    /// </summary>
    double secondsLeftToday = StimulationSessionController.StimulationSeconds;
    bool endSequenceStarted = false;
    int rampDownRetryCounter = 0;

    bool isInClinicSession = false; 
    public bool IsInClinicSession 
    {
        get
        {
            return isInClinicSession;
        }
        set
        {
            // Turning a clinic session on restores the full 30 minutes whatever was used today,
            // and SaveCurrentStimulationState skips persisting while it is set.
            isInClinicSession = value;
            if (value)
            {
                secondsLeftToday = StimulationSeconds;
                LegacySecondsLeft = StimulationSeconds;
            }
        }
    }

    public StimulationSessionController(BaseHeadset headset, NotificationManager notificationManager, UserManager userManager, StimulationEventsManager stimulationEventsManager, SegmentManager trackingManager)
    {
        this.Headset = headset;
        this.notificationManager = notificationManager;
        this.userManager = userManager;
        this.stimulationEventsManager = stimulationEventsManager;
        this.trackingManager = trackingManager;

        StimulationTimer = new Utils.Timer(TimerTickMilliseconds);
        StimulationTimer.Elapsed += StimulationTimer_Elapsed;
        UpdateState(StimulationSessionState.NotStarted);

        notificationManager.PauseStimulationAction += LocalNotificationManager_PauseStimulationAction;

        // Resumes today's budget only when the last saved stimulation is dated today; e.g. 600 s
        // stimulated today leaves 1200 s.
        if (userManager.CurrentUserSettings.LastStimulationDateTime.Date == DateTimeOffset.Now.Date)
        {
            secondsLeftToday = StimulationSeconds - userManager.CurrentUserSettings.StimulatedSecondsToday;
            LegacySecondsLeft = StimulationSeconds - userManager.CurrentUserSettings.StimulatedSecondsToday;
        }
        
        headset.ResetStimulationStopwatch();
    }

    public void ResetStimulationPausedSource()
    {
        StimulationPausingSource = StimulationSessionPausedSource.Unknown;
    }

    void UpdateState(StimulationSessionState newState)
    {
        // Finished and Aborted are terminal: any later call throws, which is why Abort and Finish
        // unhook the headset listener before switching state.
        if (State == StimulationSessionState.Finished || State == StimulationSessionState.Aborted)
            throw new Exception("Cannot change state of a finished/aborted stimulation session.");

        if (newState == State)
            return;

        State = newState;
        StateChanged?.Invoke(this, State);
    }

    /// <summary>
    /// Not awaited by its caller. A reported button press overrides the pause source recorded by
    /// PauseStimulation and is cleared on the headset so it is not reported again.
    /// </summary>
    async void CheckHeadsetButtonPressed()
    {
        bool hasButtonBeenPressed = await Headset.HasButtonBeenPressed();
        if (hasButtonBeenPressed)
        {
            StimulationPausingSource = StimulationSessionPausedSource.HeadsetButton;
            await Headset.ResetButtonHasBeenPressedSetting();
        }
    }

    async void StimulationTimer_Elapsed(object sender, EventArgs e)
    {
        LegacySecondsLeft -= 1;

        // The end sequence is requested once, at 30 s or less remaining; the flag stops later
        // ticks from repeating it.
        if (SecondsLeft <= 30 && !endSequenceStarted)
        {
            endSequenceStarted = true;
            await Headset.StartEndSequence();
        }

        SaveCurrentStimulationState();

        // The timer stops only when the headset reports ramping down, so while that does not
        // happen every tick asks again and counts another retry.
        if (SecondsLeft <= 0)
        {
            await PauseStimulation(StimulationSessionPausedSource.Timer);
            await HandleRampDownRetries();
        }

    }

    /// <summary>
    /// The first call only counts; later calls log a retry, and the twelfth call, with the counter
    /// at 11, stops the timer and aborts.
    /// </summary>
    async Task HandleRampDownRetries()
    {
        if (rampDownRetryCounter > 0)
            trackingManager.TrackDebugEvent("ramp-down-failed-retrying", new Properties()
        {
                { "RetryCount", rampDownRetryCounter },
                { "SessionTimeLeft", SecondsLeft },
                { "LegacySecondsLeft", LegacySecondsLeft }
        });

        if (rampDownRetryCounter>10)
        {
            trackingManager.TrackDebugEvent("ramp-down-failed-aborting", new Properties());
            StimulationTimer.Stop();
            await Abort();
        }

        rampDownRetryCounter++;

    }

    void SaveCurrentStimulationState()
    {
        if (IsInClinicSession) return;

        userManager.CurrentUserSettings.StimulatedSecondsToday = SecondsElapsed;
        // Back-dates the timestamp to when the current stretch began, using the headset's running
        // duration.
        DateTimeOffset stimulationStart = DateTimeOffset.Now - TimeSpan.FromSeconds(Headset.GetStimulationDuration());
        userManager.CurrentUserSettings.LastStimulationDateTime = stimulationStart;
        
        if (userManager.CurrentUserSettings.CurrentStimulationEventBackup != null)
        {
            userManager.CurrentUserSettings.CurrentStimulationEventBackup.value = Headset.GetStimulationDuration();
        }


        // Writes to storage only within the first second of each whole elapsed minute; e.g. 120.4
        // s saves, 121.4 s does not.
        if (SecondsElapsed % 60 < 1)
            userManager.SaveUserSettings();
    }

    public async Task Start()
    {
        ResetStimulationPausedSource();

        // Only a fresh or paused session can start, and only if the headset permits ramping up.
        if (State == StimulationSessionState.Paused || State == StimulationSessionState.NotStarted)
        {
            if (Headset.IsRampUpAllowed())
            {
                // Subscribing once keeps the handler from being attached twice across pause and
                // resume.
                if (State == StimulationSessionState.NotStarted) //only initial start, not after pause!,
                    Headset.StimulationStatusChanged += Headset_StimulationStatusChanged;

                await Headset.RampUp();
            }
        }
    }

    public async Task PauseStimulation(StimulationSessionPausedSource source = StimulationSessionPausedSource.Unknown)
    {
        // Nothing happens unless the session is stimulating and the headset is stimulating without
        // already ramping down, so repeated requests neither resend the ramp-down nor overwrite
        // the source.
        if (!IsStimulating)
            return;

        if (Headset.IsStimulating && !Headset.IsRampingDown)
        {
            StimulationPausingSource = source;
            await Headset.RampDown();
        }
    }

    public async Task Abort()
    {
        CleanUpEventListeners();
        UpdateState(StimulationSessionState.Aborted);
        await DisconnectHeadset();
    }

    async Task Finish()
    {
        CleanUpEventListeners();
        UpdateState(StimulationSessionState.Finished);
        await DisconnectHeadset();
    }

    public void Dispose()
    {
        CleanUpEventListeners();
        notificationManager.PauseStimulationAction -= LocalNotificationManager_PauseStimulationAction;
        StimulationTimer.Stop();
        Disposed?.Invoke(this, null);
    }

    void CleanUpEventListeners()
    {
        Headset.StimulationStatusChanged -= Headset_StimulationStatusChanged;
    }

    /// <summary>
    /// Ramp-up starts the timer and creates a backup event, ramp-down saves progress and stops the
    /// timer, and a full stop ends the current stretch.
    /// </summary>
    async void Headset_StimulationStatusChanged(HeadsetStimulationStatus status)
    {
        // Don't do anything until tingling has finished
        if (Headset.IsTingling)
            return;

        if (Headset.IsRamping)
        {
            if (Headset.IsRampingUp)
            {
                StimulationTimer.Start();
                UpdateState(StimulationSessionState.RampingUp);
                userManager.CurrentUserSettings.CurrentStimulationEventBackup = stimulationEventsManager.CreateStimulationEvent(Headset.GetStimulationDuration());
            }
            else
            {
                SaveCurrentStimulationState();
                StimulationTimer.Stop();
                CheckHeadsetButtonPressed();
                UpdateState(StimulationSessionState.RampingDown);
            }
        }
        else if (status == HeadsetStimulationStatus.CurrentHold)
        {
            UpdateState(StimulationSessionState.CurrentHold);
        }
        else if (!Headset.IsStimulating)
        {
            StimulationTimer.Stop();
                    
            if (status == HeadsetStimulationStatus.Fault)
                StimulationPausingSource = StimulationSessionPausedSource.Fault;
                    
            // The stretch is moved from the stopwatch into the budget, leaving SecondsLeft
            // unchanged; e.g. budget 1200 with 300 s run becomes 900 and 0.
            if (IsRunning)
            {
                secondsLeftToday -= Headset.GetStimulationDuration();
                Headset.ResetStimulationStopwatch();
                        
                if (SecondsLeft <= 0)
                {
                    await Finish();
                    // Notifications appear only while the app is in the background and the
                    // platform opts in.
                    if (App.AppManager.RunningInBackground && PlatformUtils.ShallUseBackgroundStimulationNotifications())
                        notificationManager.ShowStimulationFinishedNotification();
                }
                else
                {
                    UpdateState(StimulationSessionState.Paused);
                    if (App.AppManager.RunningInBackground && PlatformUtils.ShallUseBackgroundStimulationNotifications())
                        notificationManager.ShowStimulationPausedNotification();
                }
            }
        }
    }

    async Task DisconnectHeadset()
    {
        if(Headset.IsConnected)
            await Headset.DisconnectWhenTakenOff();
    }

    async void LocalNotificationManager_PauseStimulationAction()
    {
        try
        {
            await PauseStimulation(StimulationSessionPausedSource.LocalIOsNotification);
        }
        catch (Exception ex)
        {
            trackingManager.TrackDebugEvent("notification-pause-failed", new Properties()
            {
                { "Error", ex.Message }
            });
        }
    }
}
