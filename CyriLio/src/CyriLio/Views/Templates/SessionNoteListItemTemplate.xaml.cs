/*
 * A list item data template whose layout comes from its paired XAML markup, compiled ahead of
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLio.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SessionNoteListItemTemplate : DataTemplate
    {
        public SessionNoteListItemTemplate()
        {
            // Loads the template content declared in the paired XAML.
            InitializeComponent();
        }
    }
}
