/*
 * Code-behind for a compiled XAML data template whose tap handler turns the tapped Frame by half a
 * turn.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLio.Views.Templates.Trial
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DurationTrialTemplate : DataTemplate
    {
        public DurationTrialTemplate() : base()
        {
            InitializeComponent();
        }

        async void RestartDurationTimer_Tapped_Animate(object sender, EventArgs e)
        {
            // The rotation is relative, so each tap adds 180 degrees over 250 ms; a sender that is
            // not a Frame makes the cast throw.
            await ((Frame)sender).RelRotateTo(180, 250, Easing.SpringOut);
        }
    }
}
