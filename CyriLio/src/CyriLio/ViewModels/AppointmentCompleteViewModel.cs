/*
 * Loads one appointment's summary and sends the confirmed times. Init finds the appointment by
 * event id, takes its times from GetWorkedTimes, and loads the saved notes through
 * LoadSessionNoteResponses, which also sets the signature flags. _eventModel and _appointmentDate
 * are set by Init, so ConfirmCommand relies on Init having run first. Confirm adds StartTime and
 * EndTime to the appointment's local date and converts the results to UTC. An HTTP failure while
 * loading is reported through ReportSync rather than thrown.
 */
using System.Net.Http;
using System.Windows.Input;
using Bramenex.Api.Client.Enums;
using Bramenex.Api.Client.Models;
using CyriLio.Interfaces;
using CyriLio.ViewModels.Items;
using CyriLio.ViewModels.Items.SessionNotes;
using ElteFen.Core.Models;
using ElteFen.Core.Models.SessionNote;

namespace CyriLio.ViewModels
{
    /// <summary>
    /// The appointment summary before it is confirmed: the worked time between StartTime and
    /// EndTime (local times of the appointment's day), the client, the signatures captured and the
    /// saved notes read-only. Init data is the appointment's EventModel. The times start as the
    /// confirmed ones, else the span of the session clock, else the scheduled ones; Edit lets them
    /// change. Confirm sends them with the completion to the backend and returns to the list.
    /// </summary>
    public class AppointmentCompleteViewModel : ViewModelBase
    {
        private readonly IAppointmentManager _appointmentManager;
        private readonly ISessionTimerManager _sessionTimerManager;
        private readonly IDialogHelper _dialogHelper;

        private EventModel _eventModel;
        /// <summary>
        /// Stays today when no appointment matches the event id. Otherwise Init sets it to the
        /// appointment's local start date, which ConfirmCommand adds both times to.
        /// </summary>
        private DateTime _appointmentDate = DateTime.Today;

        private TimeSpan _startTime;
        public TimeSpan StartTime
        {
            get => _startTime;
            set
            {
                if (_startTime == value) return;
                _startTime = value;
                RaisePropertyChanged();
                // TotalTimeWorked is derived from both times, so each time's setter also raises
                // its change.
                RaisePropertyChanged(nameof(TotalTimeWorked));
            }
        }

        private TimeSpan _endTime;
        public TimeSpan EndTime
        {
            get => _endTime;
            set
            {
                if (_endTime == value) return;
                _endTime = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(TotalTimeWorked));
            }
        }

        /// <summary>EndTime less StartTime; zero while the end is before the start.</summary>
        public TimeSpan TotalTimeWorked => EndTime > StartTime ? EndTime - StartTime : TimeSpan.Zero;

        private bool _editModeEnabled;
        public bool EditModeEnabled
        {
            get => _editModeEnabled;
            set
            {
                if (_editModeEnabled == value) return;
                _editModeEnabled = value;
                RaisePropertyChanged();
            }
        }

        private string _clientName;
        public string ClientName
        {
            get => _clientName;
            set
            {
                if (_clientName == value) return;
                _clientName = value;
                RaisePropertyChanged();
            }
        }

        private bool _hasClientSignature;
        public bool HasClientSignature
        {
            get => _hasClientSignature;
            set
            {
                if (_hasClientSignature == value) return;
                _hasClientSignature = value;
                RaisePropertyChanged();
                // HasAnySignature is derived from both flags, so each flag's setter also raises
                // its change.
                RaisePropertyChanged(nameof(HasAnySignature));
            }
        }

        private bool _hasProviderSignature;
        public bool HasProviderSignature
        {
            get => _hasProviderSignature;
            set
            {
                if (_hasProviderSignature == value) return;
                _hasProviderSignature = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(HasAnySignature));
            }
        }

        public bool HasAnySignature => HasClientSignature || HasProviderSignature;

        private List<SessionNoteSummaryGroupItemViewModel> _sessionNoteSummaryGroups = new List<SessionNoteSummaryGroupItemViewModel>();
        public List<SessionNoteSummaryGroupItemViewModel> SessionNoteSummaryGroups
        {
            get => _sessionNoteSummaryGroups;
            set
            {
                // List<T> does not override Equals, so this compares references, and assigning a
                // new list always notifies.
                if (Equals(_sessionNoteSummaryGroups, value)) return;
                _sessionNoteSummaryGroups = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(HasSessionNoteResponses));
            }
        }

        /// <summary>
        /// False when no billing line and template had a saved note response.
        /// </summary>
        public bool HasSessionNoteResponses => SessionNoteSummaryGroups.Any();

        public AppointmentCompleteViewModel(IAppointmentManager appointmentManager, ISessionTimerManager sessionTimerManager,
            IDialogHelper dialogHelper) : base(false, true)
        {
            _appointmentManager = appointmentManager;
            _sessionTimerManager = sessionTimerManager;
            _dialogHelper = dialogHelper;
        }

        private ICommand _editButtonTappedCommand;
        public ICommand EditButtonTappedCommand => _editButtonTappedCommand ??= new CanExecuteCommand(() => EditModeEnabled = !EditModeEnabled);

        private ICommand _closeCompletePageCommand;
        public ICommand CloseCompletePageCommand => _closeCompletePageCommand ??= new CanExecuteCommand(() => CoreMethods.PopPageModel());

        private ICommand _confirmCommand;
        /// <summary>The backend refuses an end before the start; its answer is shown and the page stays.</summary>
        public ICommand ConfirmCommand => _confirmCommand ??= new CanExecuteCommand(async () =>
        {
            // Only HttpRequestException is caught. The dialog is hidden before the alert so it
            // does not cover it, and the page stays open for another try.
            _dialogHelper.ShowDialog("Loading");
            try
            {
                // _appointmentDate is local midnight of the appointment's day. With StartTime
                // 09:30 this sends 09:30 local time on that day, converted to UTC by the device's
                // time zone. An EndTime before StartTime is sent as it is.
                await _appointmentManager.CompleteAppointmentAsync(_eventModel.Id,
                    (_appointmentDate + StartTime).ToUniversalTime(),
                    (_appointmentDate + EndTime).ToUniversalTime());
            }
            catch (HttpRequestException ex)
            {
                _dialogHelper.HideDialog();
                await CoreMethods.DisplayAlert(Resource.Error, ex.Message, "OK");
                return;
            }

            _dialogHelper.HideDialog();
            // On success, pops every page above the navigation root.
            await CurrentPage.Navigation.PopToRootAsync();
        });

        /// <summary>Runs as async void, so the page may show before loading ends.</summary>
        public override async void Init(object initData)
        {
            // Any init data other than an EventModel fails this cast.
            _eventModel = (EventModel)initData;

            _dialogHelper.ShowDialog("Loading");
            try
            {
                // Fetches all appointments and picks the one for this event. When none matches,
                // the name stays unset, the times stay at 00:00 and the date stays today, but
                // notes still load.
                var appointment = (await _appointmentManager.GetAppointmentsAsync()).FirstOrDefault(a => a.EventId == _eventModel.Id);
                if (appointment != null)
                {
                    // Trim drops the space left when a name part is missing; a first name with a
                    // null last name gives just the first name.
                    ClientName = $"{appointment.ClientFirstName} {appointment.ClientLastName}".Trim();
                    _appointmentDate = appointment.StartUtc.ToLocalTime().Date;

                    var (start, end) = await GetWorkedTimes(appointment);
                    // Only the time of day is kept. A worked span that crosses midnight therefore
                    // ends before it starts here, and TotalTimeWorked shows zero.
                    StartTime = start.TimeOfDay;
                    EndTime = end.TimeOfDay;
                }

                await LoadSessionNoteResponses();
                // Reported as synced only once both the appointment and the notes have loaded.
                ReportSync(true);
            }
            catch (HttpRequestException)
            {
                // A failed request keeps whatever fields were already set before it failed.
                ReportSync(false);
            }
            finally
            {
                _dialogHelper.HideDialog();
            }
        }

        /// <summary>Local start and end: as confirmed, else the session clock's first start to last stop, else as scheduled.</summary>
        private async Task<(DateTime start, DateTime end)> GetWorkedTimes(Appointment appointment)
        {
            // Confirmed times are used only for a final appointment that has both ends set.
            if (appointment.IsFinal && appointment.ConfirmedStart.HasValue && appointment.ConfirmedEnd.HasValue)
                return (appointment.ConfirmedStart.Value.ToUtcAsLocal(), appointment.ConfirmedEnd.Value.ToUtcAsLocal());

            if (appointment.SessionId.HasValue)
            {
                var timers = await _sessionTimerManager.GetSessionTimers(appointment.SessionId.Value);
                if (timers.Any())
                {
                    var start = timers.Min(t => t.Start);
                    // An open timer (End null) makes the end now. For example, timers 09:00–09:40
                    // and 10:00–open give 09:00 to the current time; with no open timer, the
                    // latest stop is used.
                    var end = timers.Any(t => t.End == null) ? DateTime.UtcNow : timers.Max(t => t.End.Value);
                    return (start.ToUtcAsLocal(), end.ToUtcAsLocal());
                }
            }

            // Used with no session, or with a session that has no timers yet.
            return (appointment.StartUtc.ToLocalTime(), appointment.EndUtc.ToLocalTime());
        }

        /// <summary>One summary group per saved note, in billing line and template order.</summary>
        private async Task LoadSessionNoteResponses()
        {
            var groups = new List<SessionNoteSummaryGroupItemViewModel>();
            var signatures = new List<NoteSignature>();

            // Requests run one after another, one per billing line and then one per template of
            // its service code. Any failure ends the whole load.
            foreach (var billingLine in await _appointmentManager.GetAppointmentBillingDetailsAsync(_eventModel.Id))
            {
                foreach (var template in await _appointmentManager.GetSessionNoteTemplatesForServiceCodeAsync(billingLine.BillingCodeId))
                {
                    var response = await _appointmentManager.GetSingleSessionNoteResponseAsync(_eventModel.Id, billingLine.Segment, template.TemplateId);
                    // A template with no saved response gets no group.
                    if (response == null)
                        continue;

                    // Signatures from every note are pooled, so a signature on any one note sets
                    // the flags below.
                    signatures.AddRange(response.Signatures);
                    groups.Add(new SessionNoteSummaryGroupItemViewModel($"{template.Name} ({billingLine.BillingCodeDescription})",
                        CreateReadOnlyItems(response)));
                }
            }

            // A signature counts only if it has at least one stroke point; null or empty Points
            // does not count.
            HasClientSignature = signatures.Any(s => s.SignerType == ContactType.Client && s.Points?.Any() == true);
            HasProviderSignature = signatures.Any(s => s.SignerType == ContactType.Provider && s.Points?.Any() == true);
            // Set last, after both flags, so the page gets one change for the whole list.
            SessionNoteSummaryGroups = groups;
        }

        private static IEnumerable<BaseItem> CreateReadOnlyItems(SessionNoteResponse response)
        {
            // A time range item is added only when the response has both a start and an end.
            if (response.StartTime.HasValue && response.EndTime.HasValue)
            {
                yield return new SessionNoteAppointmentTimeRangeItemViewModel(response.StartTime.Value.ToUtcAsLocal().TimeOfDay,
                    response.EndTime.Value.ToUtcAsLocal().TimeOfDay, false, false);
            }

            // Each response gets a notes item titled with Resource.Notes. Its callback returns a
            // completed task at once.
            yield return new SessionNoteNotesItemViewModel(Resource.Notes, response.Notes, false, true, () => Task.CompletedTask);
        }
    }
}
