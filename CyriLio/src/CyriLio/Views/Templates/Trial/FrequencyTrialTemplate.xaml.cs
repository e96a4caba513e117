using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLio.Views.Templates.Trial
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class FrequencyTrialTemplate : Xamarin.Forms.DataTemplate
    {
        public FrequencyTrialTemplate()
        {
            // Builds the card from the paired XAML; without it the template has no content.
            InitializeComponent();
        }
    }
}
