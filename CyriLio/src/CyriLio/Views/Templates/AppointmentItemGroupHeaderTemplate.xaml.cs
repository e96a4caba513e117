using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLio.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppointmentItemGroupHeaderTemplate : DataTemplate
    {
        public AppointmentItemGroupHeaderTemplate()
        {
            // Loads the day header; its binding context is the group, whose Key is the day (GroupKey).
            InitializeComponent();
        }
    }
}
