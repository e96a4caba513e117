/*
 * Loads a compiled XAML data template whose tap handler spins the tapped frame half a turn.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLio.Views.Templates.Trial
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RateTrialTemplate : DataTemplate
    {
        public RateTrialTemplate()
        {
            InitializeComponent();
        }

        private async void RestartRateTimer_Tapped_Animate(object sender, EventArgs e)
        {
            // Rotation is relative, so each tap adds 180 degrees over 250 ms; the sender must be a
            // Frame or the cast throws.
            await ((Frame)sender).RelRotateTo(180, 250, Easing.SpringOut);
        }
    }
}
