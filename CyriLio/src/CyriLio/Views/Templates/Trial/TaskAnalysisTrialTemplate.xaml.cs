/*
 * Code-behind for a data template whose markup is compiled at build time and loaded when
 * constructed.
 */
using CyriLio.Models.Trials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLio.Views.Templates.Trial
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskAnalysisTrialTemplate : DataTemplate
    {
        public TaskAnalysisTrialTemplate()
        {
            // Loads the paired XAML; without this call the template's content is never built.
            InitializeComponent();
        }
    }
}
