/*
 * A data template whose content comes from its XAML markup, compiled ahead of time.
 */
using CyriLio.ViewModels.Items.Trials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLio.Views.Templates.Trial
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PercentIndependentTrialTemplate : DataTemplate
    {
        public PercentIndependentTrialTemplate()
        {
            // Loads that markup; without it the template stays empty.
            InitializeComponent();
        }
    }
}
