/*
 * Code-behind for a compiled XAML data template that spins the tapped restart frame as feedback.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLio.Views.Templates.Trial
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimeSamplingTrialTemplate : DataTemplate
    {
        public TimeSamplingTrialTemplate()
        {
            InitializeComponent();
        }

        private async void RestartTimeSamplingTimer_Tapped_Animate(object sender, EventArgs e)
        {
            // Relative rotation adds 180 degrees per tap over 250 ms; a sender that is not a Frame
            // throws.
            await ((Frame)sender).RelRotateTo(180, 250, Easing.SpringOut);
        }
    }
}
