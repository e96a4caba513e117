using Xamarin.Forms.Xaml;

namespace CyriLio.Views.Templates.Trial
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PercentCorrectTrialTemplate : Xamarin.Forms.DataTemplate
    {
        public PercentCorrectTrialTemplate()
        {
            // Loads the compiled XAML, whose x:Class must name this type.
            this.InitializeComponent();
        }
    }
}
