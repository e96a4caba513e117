using CyriLio.Views.Templates.UserResponse;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLio.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SessionNotePage : ContentPage
    {
        public SessionNotePage()
        {
            InitializeComponent();

            // The time range is one item, shown through the same template the summary uses.
            AppointmentTimeRangeView.Content = (View)new SessionNoteAppointmentTimeRangeTemplate().CreateContent();
        }
    }
}
