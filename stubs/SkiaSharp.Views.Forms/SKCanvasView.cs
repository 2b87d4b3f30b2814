// Stands in for SkiaSharp.Views.Forms' SKCanvasView: with no platform renderer, Paint() draws it onto a SkiaSharp surface.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKCanvasView : View
    {
        private bool painted;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            PaintSurface?.Invoke(this, e);
        }

        // Like the real view, a view already on screen is drawn again; one never painted waits for Paint().
        public void InvalidateSurface()
        {
            if (painted)
            {
                Paint();
            }
        }

        // Paints the view and tells whether anything was drawn on it.
        public bool Paint()
        {
            int Side(double laidOut, double request) => (int)Math.Ceiling(laidOut > 0 ? laidOut : request > 0 ? request : 24);

            var info = new SKImageInfo(Side(Width, WidthRequest), Side(Height, HeightRequest));
            using (var surface = SKSurface.Create(info))
            {
                painted = true;
                OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                foreach (var value in surface.PeekPixels().GetPixelSpan())
                {
                    if (value != 0)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
    }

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

    public static class Extensions
    {
        public static SKColor ToSKColor(this Color color)
        {
            return new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
        }
    }
}
