/*
 * Canvas base that changes a shared scale linearly over time, redrawing about 30 times a second
 * until the duration ends or the run is cancelled. Subclasses read the scale while painting.
 */
using SkiaSharp.Views.Maui.Controls;
using System.Diagnostics;

namespace Flow.Maui.Views.Animation
{
    public abstract class StimulationAnimation : SKCanvasView
    {
        /// <summary>
        /// About 33.3 ms between frames.
        /// </summary>
        private const float FrameTime = 1000f / 30f;
        /// <summary>
        /// Holds the source of the latest run, and StopAnimation cancels that run.
        /// </summary>
        private CancellationTokenSource animationCancellationTokenSource;

        protected float AnimatedCircleScale;

        protected void StopAnimation()
        {
            if (animationCancellationTokenSource != null)
            {
                animationCancellationTokenSource.Cancel();
            }
        }

        protected async Task RunScaleAnimation(double animationDuration, float startScale, float targetScale)
        {
            animationCancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = animationCancellationTokenSource.Token;

            AnimatedCircleScale = startScale;
            // The duration is given in seconds.
            var durationInMilliseconds = animationDuration * 1000;
            var scaleChange = targetScale - startScale;
            var wasCancelled = false;

            var stopwatch = new Stopwatch();
            stopwatch.Start();

            while (stopwatch.ElapsedMilliseconds < durationInMilliseconds)
            {
                // For example, 500 ms into a 2 s ramp from 0.2 to 1 gives progress 0.25 and scale
                // 0.2 + 0.8 × 0.25 = 0.4.
                var progress = stopwatch.ElapsedMilliseconds / durationInMilliseconds;
                AnimatedCircleScale = (float)(progress * scaleChange) + startScale;
                InvalidateSurface();

                try
                {
                    // Cancellation ends the wait early, and the check below then leaves the loop.
                    await Task.Delay(TimeSpan.FromMilliseconds(FrameTime), cancellationToken);
                }
                catch (TaskCanceledException)
                {
                    // Task was cancelled, no need to take action.
                }

                if (cancellationToken.IsCancellationRequested)
                {
                    wasCancelled = true;
                    break;
                }
            }

            stopwatch.Stop();

            // Elapsed time seldom lands exactly on the end, so a finished run snaps to the target,
            // while a cancelled run leaves the scale untouched.
            if (!wasCancelled)
            {
                AnimatedCircleScale = targetScale;
                InvalidateSurface();
            }
        }
    }
}
