using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLio.Views.Templates.Trial
{
    /// <summary>
    /// This class represents a data template for trial percent correct.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PercentCorrectTrialTemplate : DataTemplate
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PercentCorrectTrialTemplate"/> class.
        /// </summary>
        public PercentCorrectTrialTemplate()
        {
            // Loads the compiled markup layout; without this call the template has no content to
            // create items from.
            this.InitializeComponent();
        }
    }
}
