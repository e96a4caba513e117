using System.Net.Http;
using System.Windows.Input;
using CyriLio.Interfaces;
using CyriLio.ViewModels.Items;
using FreshMvvm;

namespace CyriLio.ViewModels
{
    /// <summary>
    /// The appointment list: the current user's appointments whose client, event or address
    /// contain the search text (all of them for an empty search), oldest first and grouped by day,
    /// without the days before today while HidePastAppointments is on. An appointment with a
    /// session opens it (SessionDetailViewModel, init data the session id as an int).
    /// </summary>
    public class AppointmentSearchViewModel : ViewModelBase
    {
        private readonly IAppointmentManager _appointmentManager;
        private List<AppointmentItemViewModel> _appointments;

        private string _searchText;
        public string SearchText
        {
            get => _searchText;
            set
            {
                if (_searchText == value) return;
                _searchText = value;
                RaisePropertyChanged();
            }
        }

        private bool _hidePastAppointments;
        public bool HidePastAppointments
        {
            get => _hidePastAppointments;
            set
            {
                if (_hidePastAppointments == value) return;
                _hidePastAppointments = value;
                RaisePropertyChanged();
                ApplySearch();
            }
        }

        private ObservableCollection<AppointmentItemViewModel> _searchResults = new ObservableCollection<AppointmentItemViewModel>();
        public ObservableCollection<AppointmentItemViewModel> SearchResults
        {
            get => _searchResults;
            set
            {
                if (Equals(_searchResults, value)) return;
                _searchResults = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Created by the page's XAML, and again by FreshPageModelResolver, whose instance replaces
        /// the XAML one as binding context; services come from FreshIOC.
        /// </summary>
        public AppointmentSearchViewModel() : base(false, true)
        {
            _appointmentManager = FreshIOC.Container.Resolve<IAppointmentManager>();
        }

        private ICommand _searchCommand;
        /// <summary>Parameter: the search text (the search bar's text).</summary>
        public ICommand SearchCommand => _searchCommand ??= new CanExecuteCommand(async parameter =>
        {
            if (parameter is string text)
                SearchText = text;

            if (_appointments == null)
                await LoadAppointments();
            else
                ApplySearch();
        });

        /// <summary>Each appearance reloads the list, so a confirmed appointment shows as it now is.</summary>
        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            await LoadAppointments();
        }

        /// <summary>Without a connection the list loaded before stays, with the offline banner.</summary>
        private async Task LoadAppointments()
        {
            try
            {
                var appointments = await _appointmentManager.GetAppointmentsAsync();
                _appointments = appointments
                    .Select(a => new AppointmentItemViewModel(a, OpenAppointment))
                    .OrderBy(a => a.StartTime)
                    .ToList();
                ReportSync(true);
            }
            catch (HttpRequestException)
            {
                ReportSync(false);
            }

            ApplySearch();
        }

        private void ApplySearch()
        {
            if (_appointments == null) return;

            var today = DateTime.Today;
            SearchResults = new ObservableCollection<AppointmentItemViewModel>(_appointments
                .Where(a => !HidePastAppointments || a.StartTime >= today)
                .Where(a => a.Matches(SearchText)));
        }

        private async Task OpenAppointment(AppointmentItemViewModel appointment)
        {
            // Without a session there is nothing to open; without CoreMethods this is the XAML's
            // instance, which nothing navigates from.
            if (!appointment.SessionId.HasValue || CoreMethods == null) return;

            await CoreMethods.PushPageModel<SessionDetailViewModel>(appointment.SessionId.Value);
        }
    }
}
