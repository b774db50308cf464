/*
 * Draws a toolbar stimulation indicator on a Skia canvas: a filled circle sized by the inherited
 * animation scale, and a clockwise arc from the top showing the percent done. Setting
 * StimulationPercentDone repaints the surface. StartAnimation stops any running animation, then
 * animates the circle scale between 0.58 and 1. Paints and paddings are sized once in the
 * constructor from display density, so drawing works in physical pixels.
 */
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics.Platform;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using ColorExtensions = Flow.Maui.Utils.ColorExtensions;

namespace Flow.Maui.Views.Animation
{
    public class ToolbarSimulationAnimation : StimulationAnimation
    {
        private readonly SKPaint solidArch;
        private readonly SKPaint animatedCircle;

        private readonly double circlePadding;
        public bool IsInnerCircleVisible { get; set; }

        private float stimulationPercentDone;
        public float StimulationPercentDone
        {
            get => stimulationPercentDone;
            set
            {
                stimulationPercentDone = value;
                InvalidateSurface();
            }
        }

        /// <summary>
        /// Density converts the fixed sizes below from device-independent units to the pixel sizes
        /// of the Skia surface.
        /// </summary>
        private readonly double scalingFactor = DeviceDisplay.MainDisplayInfo.Density;

        public ToolbarSimulationAnimation()
        {
            circlePadding = 5 * scalingFactor;

            solidArch = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = SKColor.Parse(ColorExtensions.ToHexString((Color)Application.Current.Resources["FlowTealLightColor"], true)),
                StrokeWidth = (float)(6 * scalingFactor),
                StrokeCap = SKStrokeCap.Round,
                IsAntialias = true,
            };

            animatedCircle = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = SKColor.Parse(ColorExtensions.ToHexString((Color)Application.Current.Resources["FlowYellowLightColor"], true)),
                StrokeWidth = (float)(1 * scalingFactor),
                IsAntialias = true,
            };

            PaintSurface += OnPaintSurface;
        }

        private void OnPaintSurface(object sender, SKPaintSurfaceEventArgs eventArgs)
        {
            var surface = eventArgs.Surface;
            var canvas = surface.Canvas;
            var surfaceInfo = eventArgs.Info;

            // The circle radius is half the shorter side minus padding, so the largest circle fits
            // inside the surface.
            float maximalCircleRadius = (float)(Math.Min(surfaceInfo.Height, surfaceInfo.Width) / 2f - circlePadding);

            canvas.Clear();
            // A scale of zero or less skips the circle entirely.
            if (AnimatedCircleScale > 0)
            {
                var circleRadius = maximalCircleRadius * AnimatedCircleScale;
                canvas.DrawCircle(surfaceInfo.Width / 2f, surfaceInfo.Height / 2f, circleRadius, animatedCircle);
            }

            // The arc's bounds are inset so its 6-unit stroke is not clipped at the surface edges.
            var padding = 3 * scalingFactor;
            var rectangle = surfaceInfo.Rect;
            rectangle.Bottom -= (int)padding;
            rectangle.Top += (int)padding;
            rectangle.Left += (int)padding;
            rectangle.Right -= (int)padding;

            using var path = new SKPath();

            // Percent maps onto 356.5 degrees rather than a full 360, so the rounded ends stay
            // apart at 100%. For example, 50 gives 178.25 degrees. The 0.5-degree floor still
            // draws a dot at zero.
            var degrees = (float)(StimulationPercentDone / 100 * (360 - 3.5));
            degrees = Math.Max(0.5f, degrees);
            // In Skia, 270 degrees points to the top, so progress starts at twelve o'clock and
            // sweeps clockwise.
            path.AddArc(rectangle, 270, degrees);
            canvas.DrawPath(path, solidArch);
        }

        public async Task StartAnimation(bool isScalingUp, double animationDuration, float startScale)
        {
            StopAnimation(); // stops all currently running animations

            // If user provides a start scale convert:
            // - 0% to 58%
            // - 30% to 70%
            // - 50% to 79%
            // - 80% to 92%
            // - 100% to 100%
            float startScaleTransformed = .58f + .42f * startScale;
            // Scaling down ends at 0.58, the same minimum that a start scale of 0 maps to.
            float targetScale = isScalingUp ? 1 : .58f;
            await RunScaleAnimation(animationDuration, startScaleTransformed, targetScale);
        }
    }
}
