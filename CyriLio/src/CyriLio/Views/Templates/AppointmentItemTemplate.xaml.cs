using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLio.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppointmentItemTemplate : DataTemplate
    {
        public AppointmentItemTemplate()
        {
            // Loads the appointment row; its binding context is an AppointmentItemViewModel.
            InitializeComponent();
        }
    }
}
