// Stand-in for the FFImageLoading.Svg.Forms package (not served here): only what CyriLio's XAML sets or binds.
// An image view: the image to show (Source), what shows until it is loaded (LoadingPlaceholder), how to size and
// transform it. Nothing is drawn here; the platform has no renderer for it.
using System.Collections.Generic;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(SvgCachedImage));

        public static readonly BindableProperty LoadingPlaceholderProperty =
            BindableProperty.Create(nameof(LoadingPlaceholder), typeof(ImageSource), typeof(SvgCachedImage));

        /// <summary>A file, a URI, or "resource://Assembly.Path.file.svg" for an embedded resource.</summary>
        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public ImageSource LoadingPlaceholder
        {
            get => (ImageSource)GetValue(LoadingPlaceholderProperty);
            set => SetValue(LoadingPlaceholderProperty, value);
        }

        /// <summary>Decode the image at the view's size rather than its own.</summary>
        public bool DownsampleToViewSize { get; set; }

        /// <summary>Downsample sizes are in device-independent units.</summary>
        public bool DownsampleUseDipUnits { get; set; }

        /// <summary>Applied in order when the image is drawn.</summary>
        public IList<ITransformation> Transformations { get; set; } = new List<ITransformation>();
    }
}
