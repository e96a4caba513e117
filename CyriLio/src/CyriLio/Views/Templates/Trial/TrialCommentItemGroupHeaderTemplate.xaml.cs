/*
 * Code-behind for a data template whose layout comes from XAML compiled at build time; the
 * constructor loads that markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLio.Views.Templates.Trial
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrialCommentItemGroupHeaderTemplate : DataTemplate
    {
        public TrialCommentItemGroupHeaderTemplate()
        {
            InitializeComponent();
        }
    }
}
