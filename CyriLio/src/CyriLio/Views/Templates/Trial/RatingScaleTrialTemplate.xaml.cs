/*
 * Builds a Xamarin.Forms data template whose content is declared in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLio.Views.Templates.Trial
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RatingScaleTrialTemplate : DataTemplate
    {
        public RatingScaleTrialTemplate()
        {
            // Loads the XAML-declared content into this template; without it the template stays
            // empty.
            InitializeComponent();
        }
    }
}
