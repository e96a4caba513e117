/*
 * A StackLayout card that can hide and show all of its children except the header TitleGrid.
 * TitleText is copied into TitleLabel. ShowChildren sets the visibility of each non-header child
 * and rotates ChevronButton: 0 degrees when the card is expanded, 180 when it is collapsed.
 * Button_Clicked flips ShowChildren, so its own loop and the property callback both apply the same
 * state.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace CyriLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CollapsableCardView : StackLayout
    {
        public CollapsableCardView()
        {
            InitializeComponent();
        }

        #region Bindable Properties
        /// <summary>
        /// Defaults to true, so a new card starts expanded; TwoWay lets a bound source receive
        /// toggles made by the header button.
        /// </summary>
        public static BindableProperty ShowChildrenProperty = BindableProperty.CreateAttached(
            "ShowChildren", typeof(bool), typeof(CollapsableCardView), true, BindingMode.TwoWay, null, ShowChildrenPropertyChanged);

        public bool ShowChildren
        {
            get
            {
                return (bool)GetValue(CollapsableCardView.ShowChildrenProperty);
            }
            set
            {
                // Returning on an equal value skips both SetValue and the extra change
                // notification.
                if (this.ShowChildren == value)
                    return;
                SetValue(CollapsableCardView.ShowChildrenProperty, value);
                OnPropertyChanged(nameof(this.ShowChildren));
            }
        }

        /// <summary>
        /// Defaults to an empty string, so TitleLabel starts blank rather than holding null.
        /// </summary>
        public static BindableProperty TitleTextProperty = BindableProperty.CreateAttached(
            "TitleText", typeof(string), typeof(CollapsableCardView), "", BindingMode.TwoWay, null, TitlePropertyChanged);

        public string TitleText
        {
            get
            {
                return (string)GetValue(CollapsableCardView.TitleTextProperty);
            }
            set
            {
                // Ordinal comparison counts strings as equal only when their characters match
                // exactly, with no culture rules.
                if (string.Equals(this.TitleText, value, StringComparison.Ordinal))
                    return;
                SetValue(CollapsableCardView.TitleTextProperty, value);
                OnPropertyChanged(nameof(this.TitleText));
            }
        }
        #endregion

        static void TitlePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            CollapsableCardView control = (CollapsableCardView)bindable;
            control.TitleLabel.Text = (string)newValue;
        }

        static void ShowChildrenPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            CollapsableCardView control = (CollapsableCardView)bindable;
            // The update is queued on the main thread so a change made off the UI thread still
            // updates the UI there; the task is not awaited, so the callback returns before the
            // update runs.
            Device.InvokeOnMainThreadAsync(() =>
            {
                var rotation = control.ShowChildren ? 0 : 180;
                control.ChevronButton.RotateTo(rotation);
                foreach (var child in control.Children)
                {
                    // The header row stays visible so a collapsed card can still be expanded.
                    if (child == control.TitleGrid)
                        continue;
                    child.IsVisible = control.ShowChildren;
                }
            });
        }

        void Button_Clicked(object sender, EventArgs e)
        {
            // Setting the property also runs ShowChildrenPropertyChanged for the new value.
            this.ShowChildren = !this.ShowChildren;
            var rotation = this.ShowChildren ? 0 : 180;
            ((Button)sender).RotateTo(rotation);
            foreach (var child in this.Children)
            {
                if (child == TitleGrid)
                    continue;
                child.IsVisible = this.ShowChildren;
            }
        }
    }
}
