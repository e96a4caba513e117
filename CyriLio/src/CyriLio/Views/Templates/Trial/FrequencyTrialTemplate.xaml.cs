/*
 * Code-behind for a Xamarin.Forms DataTemplate whose layout comes from its XAML file, compiled at
 * build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLio.Views.Templates.Trial
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FrequencyTrialTemplate : DataTemplate
    {
        public FrequencyTrialTemplate()
        {
            // Applies the XAML-defined template content, which would otherwise never be loaded.
            InitializeComponent();
        }
    }
}
