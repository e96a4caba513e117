using CyriLio.Models.Trials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLio.Views.Templates.Trial {
	[XamlCompilation( XamlCompilationOptions.Compile )]
	public partial class PercentCorrectTrialTemplate : DataTemplate {
		#region Constructor
		public PercentCorrectTrialTemplate() {
			// Builds the template's layout from its XAML, compiled ahead by the attribute.
			InitializeComponent();
		}
		#endregion
	}
}
