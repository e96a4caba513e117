/*
 * Code-behind for a Xamarin.Forms page whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLio.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SessionNotesListPage : ContentPage
	{
		public SessionNotesListPage()
		{
			// Builds the XAML-declared controls, which are null until this call runs.
			InitializeComponent();
		}
	}
}
