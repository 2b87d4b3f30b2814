// Stands in for ImageCircle.Forms.Plugin's CircleImage: an Image clipped to the largest centred circle.
using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace ImageCircle.Forms.Plugin.Abstractions
{
    public class CircleImage : Image
    {
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            var radius = System.Math.Min(width, height) / 2;
            Clip = new EllipseGeometry(new Point(width / 2, height / 2), radius, radius);
        }
    }
}
