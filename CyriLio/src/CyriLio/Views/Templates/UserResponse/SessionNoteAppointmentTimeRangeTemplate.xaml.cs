/*
 * Defines a DataTemplate whose layout comes from its compiled XAML, which is loaded when the
 * template is constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLio.Views.Templates.UserResponse
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SessionNoteAppointmentTimeRangeTemplate : DataTemplate
    {
        public SessionNoteAppointmentTimeRangeTemplate()
        {
            // Loads the XAML-declared content; without this call the template would define no
            // view.
            InitializeComponent();
        }
    }
}
