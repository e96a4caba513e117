/*
 * A Xamarin.Forms data template whose layout comes from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLio.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GraphAllTargetItemTemplate : DataTemplate
    {
        public GraphAllTargetItemTemplate()
        {
            // Without this call, the template has none of its XAML-defined content.
            InitializeComponent();
        }
    }
}
