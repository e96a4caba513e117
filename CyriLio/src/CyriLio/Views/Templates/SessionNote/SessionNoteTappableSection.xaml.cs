/*
 * Defines a Xamarin.Forms DataTemplate whose content is declared in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLio.Views.Templates.SessionNote
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SessionNoteTappableSection : DataTemplate
    {
        public SessionNoteTappableSection()
        {
            // Loads the template content declared in the paired XAML file.
            InitializeComponent();
        }
    }
}
