using System.Globalization;
using System.Net.Http;
using System.Windows.Input;
using Bramenex.Api.Client.Models;
using CyriLio.Helpers;
using CyriLio.Interfaces;
using CyriLio.Models.Map;
using CyriLio.Views;
using Xamarin.Essentials;

namespace CyriLio.ViewModels
{
    /// <summary>
    /// The appointment map: one pin per appointment that has coordinates. A tapped pin becomes
    /// SelectedCrPin (the page's drawer shows it), a tap on the map clears it. The device's location,
    /// when there is one, is announced with MAP_PAGE_LOCATION_READY so the page centers on it;
    /// without one the map stays where it is.
    /// </summary>
    public class MapViewModel : ViewModelBase
    {
        public const string LocationReadyMessage = "MAP_PAGE_LOCATION_READY";

        private readonly IAppointmentManager _appointmentManager;
        private List<Appointment> _appointments = new List<Appointment>();

        private ObservableCollection<CrPin> _mapPins = new ObservableCollection<CrPin>();
        public ObservableCollection<CrPin> MapPins
        {
            get => _mapPins;
            set
            {
                if (Equals(_mapPins, value)) return;
                _mapPins = value;
                RaisePropertyChanged();
            }
        }

        private CrPin _selectedCrPin;
        public CrPin SelectedCrPin
        {
            get => _selectedCrPin;
            set
            {
                if (Equals(_selectedCrPin, value)) return;
                _selectedCrPin = value;
                RaisePropertyChanged();
            }
        }

        private Location _userLocation;
        /// <summary>The device's last known location; null when the device gives none.</summary>
        public Location UserLocation
        {
            get => _userLocation;
            set
            {
                if (Equals(_userLocation, value)) return;
                _userLocation = value;
                RaisePropertyChanged();
            }
        }

        public MapViewModel(IAppointmentManager appointmentManager) : base(false, true)
        {
            _appointmentManager = appointmentManager;
        }

        private ICommand _openAppointmentDetailsCommand;
        /// <summary>Opens the session of the selected pin's appointment (SessionDetailViewModel, the session id as an int).</summary>
        public ICommand OpenAppointmentDetailsCommand => _openAppointmentDetailsCommand ??= new CanExecuteCommand(async () =>
        {
            var sessionId = _appointments.FirstOrDefault(a => a.EventId == SelectedCrPin?.AppointmentId)?.SessionId;
            if (sessionId == null) return;

            await CoreMethods.PushPageModel<SessionDetailViewModel>(sessionId.Value);
        });

        private ICommand _navigateToAddressCommand;
        /// <summary>Opens the device's maps app with directions to the selected appointment.</summary>
        public ICommand NavigateToAddressCommand => _navigateToAddressCommand ??= new CanExecuteCommand(async () =>
        {
            var pin = SelectedCrPin;
            if (pin == null) return;

            try
            {
                await Xamarin.Essentials.Map.OpenAsync(pin.Position.Latitude, pin.Position.Longitude, new MapLaunchOptions
                {
                    Name = pin.Address,
                    NavigationMode = Xamarin.Essentials.NavigationMode.Driving
                });
            }
            catch (Exception ex)
            {
                // No maps app, or a platform without one.
                await CoreMethods.DisplayAlert(Resource.Error, ex.Message, "OK");
            }
        });

        /// <summary>
        /// The page subscribes to the map's messages before this runs, so it has already compared
        /// the tapped pin with the one selected before.
        /// </summary>
        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            MessagingCenter.Subscribe<Xamarin.Forms.Maps.Map, CrPin>(this, CrMap.MarkerTappedMessage, (map, pin) => SelectedCrPin = pin);
            MessagingCenter.Subscribe<Xamarin.Forms.Maps.Map>(this, CrMap.MarkerTappedMessage, map => SelectedCrPin = null);

            await LoadPins();

            UserLocation = await SessionTimerHelper.GetLastKnownLocation();
            if (UserLocation != null)
                MessagingCenter.Send(this, LocationReadyMessage);
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            MessagingCenter.Unsubscribe<Xamarin.Forms.Maps.Map, CrPin>(this, CrMap.MarkerTappedMessage);
            MessagingCenter.Unsubscribe<Xamarin.Forms.Maps.Map>(this, CrMap.MarkerTappedMessage);

            base.ViewIsDisappearing(sender, e);
        }

        /// <summary>Without a connection the pins loaded before stay, with the offline banner.</summary>
        private async Task LoadPins()
        {
            try
            {
                _appointments = (await _appointmentManager.GetAppointmentsAsync()).OrderBy(a => a.EventStart).ToList();
                ReportSync(true);
            }
            catch (HttpRequestException)
            {
                ReportSync(false);
                return;
            }

            MapPins = new ObservableCollection<CrPin>(_appointments
                .Where(a => a.Latitude.HasValue && a.Longitude.HasValue)
                .Select(CreatePin));

            // The selection follows to its appointment's new pin; it is dropped when the appointment is gone.
            if (SelectedCrPin != null)
                SelectedCrPin = MapPins.FirstOrDefault(p => p.AppointmentId == SelectedCrPin.AppointmentId);
        }

        private static CrPin CreatePin(Appointment appointment)
        {
            var start = appointment.StartUtc.ToLocalTime();
            return new CrPin
            {
                AppointmentId = appointment.EventId,
                DayName = start.ToString("dddd, MMMM d", CultureInfo.CurrentCulture),
                StartTime = start,
                Duration = appointment.EndUtc - appointment.StartUtc,
                Position = new Xamarin.Forms.Maps.Position(appointment.Latitude.Value, appointment.Longitude.Value),
                ClientFirstName = appointment.ClientFirstName,
                ClientLastName = appointment.ClientLastName,
                ImageUrl = string.IsNullOrWhiteSpace(appointment.ImageUrl) ? null : appointment.ImageUrl,
                EventName = appointment.EventName,
                Address = appointment.Address,
                Label = appointment.EventId.ToString(CultureInfo.InvariantCulture)
            };
        }
    }
}
