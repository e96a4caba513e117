/*
 * Shows a session's details and works with the shared drawer menu on MainPage.Instance. The
 * constructor binds the view model and gives it a callback that closes the drawer, and tapping an
 * activity item also closes it. When the page appears it asks the main page to refresh the drawer.
 * The back button closes an open drawer before normal back handling runs. A layout handler changes
 * the page colour and a chevron image depending on whether the bound group is expanded.
 */
using System;
using CyriLio.Models;
using CyriLio.ViewModels;
using Syncfusion.SfNavigationDrawer.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLio.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SessionDetailPage : ContentPage
    {
        private bool _toolbarBackButtonOverridden;
        private string _lastSelectedItemTitle;
        private readonly SessionDetailViewModel _sessionDetailViewModel;

        public SessionDetailPage(SessionDetailViewModel sessionDetailViewModel)
        {
            InitializeComponent();

            ToolbarItems.Add(new MenuToolbarItem(this));

            // The view model is both the binding context and the field used on the next line, so
            // it must be assigned before the callback is set.
            BindingContext = _sessionDetailViewModel = sessionDetailViewModel;

            // Lets the view model close the drawer without holding a reference to the page.
            _sessionDetailViewModel.EditEpaPlanViewEpaDetailTappedAction = OnEditEpaPlanViewEpaDetailTapped;
        }

        /// <summary>The drawer is the main page's menu.</summary>
        private bool IsDrawerOpen => MainPage.Instance.IsPresented;

        private void CloseDrawer() => MainPage.Instance.IsPresented = false;

        private void OnEditEpaPlanViewEpaDetailTapped() => CloseDrawer();

        private void OnActivityItemTapped(object sender, ItemEventArgs e)
        {
            CloseDrawer();
        }

        protected override void OnAppearing()
        {
            // The drawer belongs to the main page, so it is refreshed each time this page shows.
            MainPage.Instance.InvalidateDrawer();

            base.OnAppearing();
        }

        protected override bool OnBackButtonPressed()
        {
            if (IsDrawerOpen)
            {
                CloseDrawer();

                // Returning true uses up the press, so a press with the drawer open only closes
                // the drawer.
                return true;
            }

            return base.OnBackButtonPressed();
        }

        private void OnBindableLayoutPropertyChanged(object sender, BindableLayoutPropertyChangedEventArgs e)
        {
            var layout = sender as Layout;
            var tappableLayout = sender as TappableLayout;

            // Anything that is not a layout bound to a SessionIndexTreeViewItemGroup counts as
            // collapsed and goes to the else branch.
            var isExpanded = (layout?.BindingContext as SessionIndexTreeViewItemGroup)?.IsExpanded ?? false;

            if (isExpanded)
            {
                BackgroundColor = (Color)Application.Current.Resources["SkyBlueColor"];

                switch (layout)
                {
                    case Grid _:
                        TabletDrillDownImageView.Source = (FileImageSource)Application.Current.Resources["LessThanShevranImageSource"];

                        tappableLayout.StartColor = (Color)Application.Current.Resources["BlueColor"];
                        tappableLayout.EndColor = Color.Transparent;

                        // The padding is 10 on the left and right and 5 on the top and bottom.
                        tappableLayout.CellPadding = new Thickness(10, 5);
                        break;

                    case StackLayout stackLayout:
                        TabletDrillDownImageView.Source = (FileImageSource)Application.Current.Resources["DrillDownDownImageSource"];
                        break;
                }
            }
            else
            {
                BackgroundColor = Color.White;

                // Collapsing only resets a Grid, so a StackLayout keeps its last image.
                switch (layout)
                {
                    case Grid _:
                        TabletDrillDownImageView.Source = (FileImageSource)Application.Current.Resources["GreaterThanShevranImageSource"];
                        tappableLayout.StartColor = Color.Transparent;
                        tappableLayout.EndColor = Color.White; break;
                }
            }
        }

        private void OnBackButtonTapped(object sender, EventArgs e)
        {
            // Goes back by selecting the Epas menu item.
            MainPage.Instance.SelectMenuItem(MenuItem.Epas);
        }
    }
}
