/*
 * Code-behind for a XAML page whose constructor loads its compiled markup.
 */
using CyriLio.ViewModels;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLio.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AppointmentSearchPage
	{
		public AppointmentSearchPage ()
		{
			// Builds the XAML-declared controls, so named elements exist only after this call.
			InitializeComponent ();
		}
	}
}
