// Stands in for SkiaSharp.Extended.Svg's SKSvg: hands the SVG to Svg.Skia and keeps the picture it records.
using System.IO;

namespace SkiaSharp.Extended.Svg
{
    public class SKSvg
    {
        private readonly global::Svg.Skia.SKSvg svg = new global::Svg.Skia.SKSvg();

        public SKPicture Picture { get; private set; }

        public SKRect ViewBox { get; private set; }

        public SKPicture Load(Stream stream)
        {
            Picture = svg.Load(stream);
            ViewBox = Picture?.CullRect ?? SKRect.Empty;
            return Picture;
        }
    }
}
