/*
 * A DataTemplate whose content is defined in its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLio.Views.Templates.Trial
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScoreTrialTemplate : DataTemplate
    {
        /// <summary>
        /// InitializeComponent builds the template's content from that XAML when it is constructed.
        /// </summary>
        public ScoreTrialTemplate() => InitializeComponent();
    }
}
