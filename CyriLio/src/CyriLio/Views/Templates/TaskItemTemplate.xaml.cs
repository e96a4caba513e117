/*
 * Code-behind for a data template whose content comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLio.Views.Templates
{   
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskItemTemplate : DataTemplate
    {
        public TaskItemTemplate()
        {
            // Builds the template's content from its XAML markup.
            InitializeComponent();
        }
    }
}
