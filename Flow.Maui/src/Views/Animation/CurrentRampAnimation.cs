/*
 * Draws the ramp view as a solid outer ring, an optional dashed ring at half radius, and a filled
 * circle sized by the inherited animated scale. The constructor builds the paints and hooks the
 * paint handler. StartAnimation cancels any running ramp and drives the base class loop toward
 * full or zero scale, which repaints each frame.
 */
using SkiaSharp;
using SkiaSharp.Views.Maui;
using Flow.Maui.Utils;

namespace Flow.Maui.Views.Animation
{
    public class CurrentRampAnimation : StimulationAnimation
    {
        private readonly SKPaint solidStaticCircle;
        private readonly SKPaint dashedStaticCircle;
        private readonly SKPaint animatedCircle;
        /// <summary>
        /// Gap in pixels kept between the outer ring and the canvas edge.
        /// </summary>
        private readonly double circlePadding;

        /// <summary>
        /// Read only while painting, so a change shows on the next redraw.
        /// </summary>
        public bool IsInnerCircleVisible { get; set; }

        public CurrentRampAnimation()
        {
            var lightGreenColor = SKColor.Parse(((Color)Application.Current.Resources["FlowGreenLightColor"]).ToHexString(true));
            var lightYellowColor = SKColor.Parse(((Color)Application.Current.Resources["FlowYellowLightColor"]).ToHexString(true));
            // Density converts the dp sizes below into canvas pixels.
            var userDisplayDensity = DeviceDisplay.MainDisplayInfo.Density;
            circlePadding = 3 * userDisplayDensity;

            solidStaticCircle = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = lightGreenColor,
                StrokeWidth = (float)(1 * userDisplayDensity),
                IsAntialias = true
            };

            dashedStaticCircle = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = lightGreenColor,
                StrokeWidth = (float)(1 * userDisplayDensity),
                PathEffect = SKPathEffect.CreateDash(new float[] { (float)(5 * userDisplayDensity), (float)(3 * userDisplayDensity) }, 1),
                IsAntialias = true
            };

            animatedCircle = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = lightYellowColor,
                StrokeWidth = (float)(1 * userDisplayDensity),
                IsAntialias = true
            };

            PaintSurface += OnPaintSurface;
        }

        private void OnPaintSurface(object sender, SKPaintSurfaceEventArgs eventArgs)
        {
            var surface = eventArgs.Surface;
            var canvas = surface.Canvas;
            var info = eventArgs.Info;
            // The radius fits the shorter side minus the padding, e.g. 300x400 px at density 2
            // gives 150 - 6 = 144.
            float maximalCircleRadius = (float)(Math.Min(info.Height, info.Width) / 2f - circlePadding);

            // Every frame is redrawn from scratch, so the previous one is wiped first.
            canvas.Clear();

            DrawStaticCircles(canvas, info, maximalCircleRadius);
            DrawAnimatedCircle(canvas, info, maximalCircleRadius);
        }

        public async Task StartAnimation(bool isScalingUp, double animationDuration, float startScale)
        {
            // Cancels a ramp still in progress, and the old loop then exits without setting its
            // own target scale.
            StopAnimation();

            // Up ramps end at the full outer radius and down ramps end at zero, where no filled
            // circle is drawn.
            float targetScale = isScalingUp ? 1f : 0f;
            await RunScaleAnimation(animationDuration, startScale, targetScale);
        }

        private void DrawStaticCircles(SKCanvas canvas, SKImageInfo info, float maximalCircleRadius)
        {
            // Outer circle
            canvas.DrawCircle(info.Width / 2f, info.Height / 2f, maximalCircleRadius, solidStaticCircle);

            // Inner circle
            if (IsInnerCircleVisible)
            {
                canvas.DrawCircle(info.Width / 2f, info.Height / 2f, maximalCircleRadius / 2f, dashedStaticCircle);
            }
        }

        private void DrawAnimatedCircle(SKCanvas canvas, SKImageInfo info, float maximalCircleRadius)
        {
            // A zero scale draws nothing, leaving only the static rings.
            if (AnimatedCircleScale > 0)
            {
                // For example, scale 0.5 with radius 144 gives 72, the same size as the dashed
                // inner ring.
                float circleRadius = maximalCircleRadius * AnimatedCircleScale;
                canvas.DrawCircle(info.Width / 2f, info.Height / 2f, circleRadius, animatedCircle);
            }
        }
    }
}
