using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLio.Views
{
    /// <summary>The bottom drawer's title; its binding context is the page's BottomDrawerViewModelBase.</summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BottomDrawerHeaderView : ContentView
    {
        public BottomDrawerHeaderView()
        {
            InitializeComponent();
        }
    }
}
