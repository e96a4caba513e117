using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLio.Views
{
    /// <summary>
    /// The bottom drawer's options, icon glyph and title; a tap runs the page view model's
    /// BottomDrawerOptionTappedCommand with the option.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BottomDrawerContentView : ContentView
    {
        public BottomDrawerContentView()
        {
            InitializeComponent();
        }
    }
}
