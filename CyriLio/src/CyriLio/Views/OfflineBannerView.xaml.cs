/*
 * Code-behind for a content view whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfflineBannerView : ContentView
    {
        public OfflineBannerView()
        {
            // Builds the XAML-defined child elements.
            InitializeComponent();
        }
    }
}
