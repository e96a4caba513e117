// Stand-in for the FFImageLoading.Transformations package (and FFImageLoading's ITransformation; not served here):
// only what CyriLio's XAML sets. A transformation is the description of how an image is to be drawn.
namespace FFImageLoading.Work
{
    /// <summary>Item type of SvgCachedImage.Transformations.</summary>
    public interface ITransformation
    {
    }
}

namespace FFImageLoading.Transformations
{
    /// <summary>Draws the image cropped to a circle, with a border of BorderSize in BorderHexColor ("ffffff" style).</summary>
    public class CircleTransformation : FFImageLoading.Work.ITransformation
    {
        public double BorderSize { get; set; }
        public string BorderHexColor { get; set; }
    }
}
