// Stand-in for the SkiaSharp.Views.Maui packages (not served here): a view the app paints with
// SkiaSharp. InvalidateSurface paints at once on a real SkiaSharp surface of the view's size in
// pixels (its size times the display density; 100 x 100 units while the view has no size yet).
namespace SkiaSharp.Views.Maui
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }
}

namespace SkiaSharp.Views.Maui.Controls
{
    public class SKCanvasView : View
    {
        const int FallbackSize = 100;

        public event EventHandler<SKPaintSurfaceEventArgs>? PaintSurface;

        public void InvalidateSurface()
        {
            var density = DeviceDisplay.MainDisplayInfo.Density is > 0 and var d ? d : 1;
            var info = new SKImageInfo(Pixels(Width, density), Pixels(Height, density));
            using var surface = SKSurface.Create(info);
            PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
        }

        static int Pixels(double size, double density) => (int)Math.Ceiling((size > 0 ? size : FallbackSize) * density);
    }
}
