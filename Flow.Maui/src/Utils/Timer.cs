/*
 * Start loops, awaiting a delay and then raising Elapsed, until Stop clears the shared running
 * flag; a pending delay is not cancelled, so Start's task finishes only after the current wait
 * ends.
 */
using System;
using System.Threading.Tasks;

namespace Flow.Maui.Utils
{
    public class Timer
    {
        private int _waitTime;
        private bool _isRunning;

        public Timer(EventHandler callback, int waitTime)
        {
            _waitTime = waitTime;
            Elapsed += callback;
        }

        public int WaitTime { get => _waitTime; set => _waitTime = value; }
        public bool IsRunning { get => _isRunning; set => _isRunning = value; }

        public event EventHandler Elapsed;

        protected virtual void OnTimerElapsed()
        {
            Elapsed?.Invoke(this, new EventArgs());
        }

        public Timer(int waitTime)
        {
            WaitTime = waitTime;
        }

        public async Task Start()
        {
            IsRunning = true;

            while (IsRunning)
            {
                // The wait is read on each pass, so a new WaitTime applies from the next delay.
                await Task.Delay(_waitTime);
                // Rechecked after the delay so that a Stop during the wait prevents one more
                // Elapsed.
                if (IsRunning)
                {
                    OnTimerElapsed();
                }
            }
        }

        public void Stop()
        {
            IsRunning = false;
        }
    }
}
