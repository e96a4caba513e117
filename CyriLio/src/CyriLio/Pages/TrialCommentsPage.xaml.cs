/*
 * Code-behind of the trial comments page; the constructor only loads its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLio.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrialCommentsPage : ContentPage
    {
        public TrialCommentsPage()
        {
            InitializeComponent();
        }
    }
}
