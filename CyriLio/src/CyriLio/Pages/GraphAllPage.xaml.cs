/*
 * Code-behind for an ahead-of-time compiled XAML page whose content comes entirely from its
 * markup.
 */
using CyriLio.Views.Templates;
using FreshMvvm;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace CyriLio.Pages {
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GraphAllPage : ContentPage {
        
        public GraphAllPage() {
            // Builds the controls declared in the XAML; without this call the page shows nothing.
            this.InitializeComponent();
        }
    }
}
