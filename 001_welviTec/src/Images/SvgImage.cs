/*
 * Draws an SVG stored as an embedded resource onto a Skia canvas view, scaled to fit and centered,
 * and optionally tinted with a single color. Setting ResourceId or Color triggers a repaint. On
 * paint, the SVG is loaded lazily from a cache shared by all instances, then drawn.
 */
namespace welviTec.Images
{
    using SkiaSharp;
    using SkiaSharp.Extended.Svg;
    using SkiaSharp.Views.Forms;
    using Xamarin.Forms;
    using System.Collections.Generic;
    using System;
    using System.IO;

    public class SvgImage : SKCanvasView
    {
        public static string ResourceIdsPrefix { get; set; } = string.Empty;

        public static readonly BindableProperty ResourceIdProperty =
            BindableProperty.Create("ResourceId", typeof(string), typeof(SvgImage), null);

        public string ResourceId
        {
            get { return (string)GetValue(ResourceIdProperty); }
            set
            {
                // Ordinal comparison: ids differing only in case count as different resources.
                if (string.Equals(this.ResourceId, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(ResourceIdProperty, value);
                OnPropertyChanged("ResourceId");
            }
        }
        
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create("Color", typeof(Color), typeof(SvgImage), Color.Black);

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set
            {
                if (this.Color == value)
                {
                    return;
                }

                SetValue(ColorProperty, value);
                OnPropertyChanged("Color");
            }
        }

        /// <summary>
        /// Keyed by ResourceId and shared by every instance, so each resource is parsed once per
        /// process and its SKSvg is reused by all views showing it.
        /// </summary>
        private static readonly IDictionary<string, SKSvg> SvgCache = new Dictionary<string, SKSvg>();

        private SKSvg svg;
        
        /// <summary>
        /// Does nothing when this view already holds an SVG or has no ResourceId; OnPropertyChanged
        /// clears the field so a new id gets loaded here.
        /// </summary>
        private void LoadSvgImage()
        {
            if (this.svg != null)
            {
                return;
            }

            if (this.ResourceId == null)
            {
                return;
            }

            // On a cache hit, TryGetValue assigns the field directly.
            if (!SvgCache.TryGetValue(this.ResourceId, out svg))
            {
                // GetType() is the runtime type, so a subclass looks in its own assembly.
                using (var stream = GetType().Assembly.GetManifestResourceStream(this.ResourceId))
                {
                    if (stream == null)
                    {
                        throw new FileNotFoundException(
                            "SvgImage : could not load SVG file. Make sure the ID is correct, the file is there and it is set to Embedded Resource build action.");
                    }

                    this.svg = new SKSvg();
                    this.svg.Load(stream);
                    SvgCache.Add(this.ResourceId, this.svg);
                }
            }
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs evt)
        {
            base.OnPaintSurface(evt);
            // Cleared first so the view shows nothing when there is no SVG to draw.
            evt.Surface.Canvas.Clear();

            this.LoadSvgImage();

            if (this.svg == null)
            {
                return;
            }

            CalculateScale(evt.Info);

            var imageInfo = evt.Info;
            // Moving the origin to the canvas center, scaling, then moving back by the viewBox
            // midpoint centers the picture. Example: a 200x100 canvas and 50x50 viewBox give
            // scaleX 4 and scaleY 2, so the picture is drawn at 100x100, centered.
            evt.Surface.Canvas.Translate(imageInfo.Width / 2f, imageInfo.Height / 2f);

            // get the bounds of the SVG
            var bounds = this.svg.ViewBox;

            // calculate the scaling need to fit to screen
            var scaleX = imageInfo.Width / bounds.Width;
            var scaleY = imageInfo.Height / bounds.Height;
            var scale = Math.Min(scaleX, scaleY);

            // scale correctly
            evt.Surface.Canvas.Scale(scale);

            // translate the rendering area to the center
            evt.Surface.Canvas.Translate(-bounds.MidX, -bounds.MidY);

            // draw, in Color once it is set
            using (var paint = IsSet(ColorProperty) ? new SKPaint { ColorFilter = SKColorFilter.CreateBlendMode(this.Color.ToSKColor(), SKBlendMode.SrcIn) } : null)
            {
                // With SrcIn, each drawn pixel takes the tint color and keeps the picture's alpha.
                // Without an explicitly set Color, paint is null and the SVG keeps its own colors.
                evt.Surface.Canvas.DrawPicture(this.svg.Picture, paint);
            }
        }
        
        /// <summary>
        /// Maps the larger side of the picture's cull rect onto the smaller side of the canvas.
        /// Example: 300x200 canvas and 100x50 cull rect give 200/100 = 2.
        /// </summary>
        private SKMatrix CalculateScale(SKImageInfo info)
        {
            var fillMin = Math.Min(info.Width, info.Height);
            var svgMax = Math.Max(this.svg.Picture.CullRect.Width, this.svg.Picture.CullRect.Height);
            var uniformScale = fillMin / svgMax;

            return SKMatrix.MakeScale(uniformScale, uniformScale);
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == ResourceIdProperty.PropertyName)
            {
                this.svg = null;
            }

            // Either change makes the next paint pick up the new image or tint.
            if (propertyName == ResourceIdProperty.PropertyName || propertyName == ColorProperty.PropertyName)
            {
                this.InvalidateSurface();
            }
        }
    }
}
