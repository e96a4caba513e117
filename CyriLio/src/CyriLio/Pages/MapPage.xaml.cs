/*
 * Moves the map and slides an appointment drawer in response to MessagingCenter messages while the
 * page is visible. OnAppearing subscribes to a location-ready message that centres the map on the
 * view model's user location, and to two marker-tapped messages told apart by their argument
 * types. OnDisappearing removes the same three subscriptions. On iOS the master-detail swipe
 * gesture is turned off while the page is shown.
 */
using System;
using CyriLio.ViewModels;
using CyriLio.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLio.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapPage
    {
        /// <summary>
        /// Tracks whether the drawer was last slid up, so a tap on another pin can first drop it.
        /// </summary>
        private bool _DrawerIsOpen;

        /// <summary>
        /// Upward offset for the open drawer, computed on the first tap and then reused.
        /// </summary>
        private double? drawerHeight;

        public MapPage()                
        {
            InitializeComponent ();
        }

        protected override void OnAppearing()
        {            
            base.OnAppearing();

            MessagingCenter.Instance.Subscribe<MapViewModel>(this, "MAP_PAGE_LOCATION_READY", vm => {

                // The 0.01 spans are degrees of latitude and longitude.
                var userPos = new Xamarin.Forms.Maps.MapSpan(new Xamarin.Forms.Maps.Position(vm.UserLocation.Latitude, vm.UserLocation.Longitude), 0.01, 0.01);
                map.MoveToRegion(userPos);

            });

            MessagingCenter.Instance.Subscribe<Xamarin.Forms.Maps.Map, CyriLio.Models.Map.CrPin>(this, "MAP_PAGE_MARKER_TAPPED", async (map, pin) =>
            {
                if (_DrawerIsOpen)
                {

                    var vm = BindingContext as MapViewModel;
                    if ((vm != null) && (vm.SelectedCrPin != pin))
                    {
                        // Translating to the page height moves the drawer below the visible area
                        // before it rises again.
                        await AppointmentDrawer.TranslateTo(AppointmentDrawer.X, Height, 250, null);
                    }
                }

                _DrawerIsOpen = true;

                if (drawerHeight == null)
                {
                    // A negative Y lifts the drawer by its own height; iOS lifts it 40 units
                    // further.
                    if (Device.RuntimePlatform == Device.Android)
                        drawerHeight = -AppointmentDrawer.Height;
                    else
                        drawerHeight = -(AppointmentDrawer.Height + 40);
                }

                await AppointmentDrawer.TranslateTo(AppointmentDrawer.X, drawerHeight.Value, 250, Easing.SpringOut);

            });

            // Same message name but no pin argument, so MessagingCenter routes it to this handler,
            // which closes the drawer.
            MessagingCenter.Instance.Subscribe<Xamarin.Forms.Maps.Map>(this, "MAP_PAGE_MARKER_TAPPED", map  =>
            {
                _DrawerIsOpen = false;
                AppointmentDrawer.TranslateTo(AppointmentDrawer.X, Height, 250, null);
            });

            if (Device.RuntimePlatform == Device.iOS)
            {
                this.SetGestureEnabled(false);
            }

        }

        protected override void OnDisappearing()
        {
            // These must match the Subscribe type arguments, or OnAppearing would add duplicate
            // handlers.
            MessagingCenter.Instance.Unsubscribe<MapViewModel>(this, "MAP_PAGE_LOCATION_READY");
            MessagingCenter.Instance.Unsubscribe<Xamarin.Forms.Maps.Map, CyriLio.Models.Map.CrPin>(this, "MAP_PAGE_MARKER_TAPPED");
            MessagingCenter.Instance.Unsubscribe<Xamarin.Forms.Maps.Map>(this, "MAP_PAGE_MARKER_TAPPED");

            if (Device.RuntimePlatform == Device.iOS)
            {
                this.SetGestureEnabled(true);
            }

            base.OnDisappearing();
        }

        void SetGestureEnabled(bool isGestureEnabled)
        {
            if (Application.Current.MainPage is CrMasterDetailPage masterDetailPage)
            {
                masterDetailPage.IsGestureEnabled = isGestureEnabled;
            }
        }

    }
}
