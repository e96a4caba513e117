/*
 * Edits one session note. Init reads the appointment, any saved response and the provider list
 * from the backend, then builds the time range, the notes item and two signature items, filled
 * from the saved response where one exists. CanSave gates the save command, and the time range and
 * each item call ChangeCanExecute on every property change so the button follows their state.
 * SaveSessionNote turns the date, the times, the notes and the signed signatures into a
 * SessionNoteResponse, stores it, closes the page and broadcasts the stored copy. _isLoaded and
 * _isSaving keep Save off before a successful load and during a save.
 */
using System.Net.Http;
using System.Windows.Input;
using Bramenex.Api.Client.Enums;
using Bramenex.Api.Client.Models;
using CyriLio.Interfaces;
using CyriLio.ViewModels.Items.SessionNotes;
using ElteFen.Core.Models;
using ElteFen.Core.Models.SessionNote;

namespace CyriLio.ViewModels
{
    /// <summary>
    /// One session note of an appointment's billing segment: the time range it covers, its text
    /// notes and its signatures, shown again from the saved note if there is one. Init data is
    /// Tuple&lt;SessionNoteTemplate, EventModel, int segmentId&gt;. Saving stores the note at the backend,
    /// closes the note and sends SESSION_NOTE_SAVED with the stored response.
    /// </summary>
    public class SessionNoteViewModel : ViewModelBase
    {
        /// <summary>
        /// Sent with this view model as the sender and the backend's stored SessionNoteResponse as
        /// the argument; listeners subscribe by this name.
        /// </summary>
        public const string SessionNoteSavedMessage = "SESSION_NOTE_SAVED";

        private readonly IAppointmentManager _appointmentManager;
        private readonly IUserManager _userManager;

        private SessionNoteTemplate _template;
        private EventModel _eventModel;
        private int _segmentId;
        /// <summary>
        /// The local date that each time of day is added to on save; Init replaces it with the
        /// appointment's local start date.
        /// </summary>
        private DateTime _appointmentDate = DateTime.Today;
        /// <summary>
        /// Read when a signature row is tapped, so the signature page gets the list Init loaded; it
        /// stays empty if the load failed.
        /// </summary>
        private IEnumerable<ProviderInfo> _providers = Enumerable.Empty<ProviderInfo>();
        /// <summary>
        /// _isLoaded turns true only after all three backend reads succeed; _isSaving is true for
        /// the span of one save.
        /// </summary>
        private bool _isLoaded;
        private bool _isSaving;

        private string _title;
        public string Title
        {
            get => _title;
            set
            {
                if (_title == value) return;
                _title = value;
                RaisePropertyChanged();
            }
        }

        private string _description;
        public string Description
        {
            get => _description;
            set
            {
                if (_description == value) return;
                _description = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(HasDescription));
            }
        }

        public bool HasDescription => !string.IsNullOrWhiteSpace(Description);

        private SessionNoteAppointmentTimeRangeItemViewModel _appointmentTimeRange;
        public SessionNoteAppointmentTimeRangeItemViewModel AppointmentTimeRange
        {
            get => _appointmentTimeRange;
            set
            {
                if (Equals(_appointmentTimeRange, value)) return;
                _appointmentTimeRange = value;
                RaisePropertyChanged();
            }
        }

        private SessionNoteNotesItemViewModel _notesItem;
        private SessionNoteSignatureItemViewModel _clientSignatureItem;
        private SessionNoteSignatureItemViewModel _providerSignatureItem;

        private List<SessionNoteTappableSectionViewModel> _sections = new List<SessionNoteTappableSectionViewModel>();
        /// <summary>The notes section and the signatures section.</summary>
        public List<SessionNoteTappableSectionViewModel> Sections
        {
            get => _sections;
            set
            {
                if (Equals(_sections, value)) return;
                _sections = value;
                RaisePropertyChanged();
            }
        }

        public SessionNoteViewModel(IAppointmentManager appointmentManager, IUserManager userManager) : base(false, true)
        {
            _appointmentManager = appointmentManager;
            _userManager = userManager;
        }

        /// <summary>
        /// True once the note is loaded, editable, its time range has no error and every required
        /// part is complete.
        /// </summary>
        public bool CanSave => _isLoaded && !_isSaving
                               && AppointmentTimeRange is { IsEditable: true, HasError: false }
                               && Sections.SelectMany(s => s.SignatureItems).All(i => !i.IsRequired || i.IsComplete);

        private Command _saveSessionNoteCommand;
        /// <summary>
        /// Created lazily, so the null-conditional ChangeCanExecute calls elsewhere do nothing
        /// until it exists; once created, its predicate reads CanSave fresh.
        /// </summary>
        public ICommand SaveSessionNoteCommand => _saveSessionNoteCommand ??= new Command(async () => await SaveSessionNote(), () => CanSave);

        private ICommand _closeSessionNoteCommand;
        /// <summary>
        /// Closes without storing anything.
        /// </summary>
        public ICommand CloseSessionNoteCommand => _closeSessionNoteCommand ??= new CanExecuteCommand(() => CoreMethods.PopPageModel(true));

        private async Task SaveSessionNote()
        {
            // Checked again because the command can be run regardless of the button's state;
            // SetSaving(true) then blocks a second tap until the finally block clears it.
            if (!CanSave) return;

            SetSaving(true);
            try
            {
                // Each time is the note's local date plus a time of day, converted to UTC, so a
                // 09:00–10:30 range is sent as those local times on the appointment's day in UTC.
                // Only signatures with strokes are sent, so an unsigned client signature is left
                // out.
                var response = new SessionNoteResponse
                {
                    SegmentId = _segmentId,
                    TemplateId = _template.TemplateId,
                    StartTime = (_appointmentDate + AppointmentTimeRange.StartTime).ToUniversalTime(),
                    EndTime = (_appointmentDate + AppointmentTimeRange.EndTime).ToUniversalTime(),
                    Notes = _notesItem.Notes,
                    Signatures = new[] { _clientSignatureItem, _providerSignatureItem }
                        .Where(s => s.Points.Any())
                        .Select(s => new NoteSignature
                        {
                            SignerType = s.SignerType,
                            ContactId = s.ContactId,
                            Name = s.Name,
                            Points = s.Points.Select(p => new SignaturePoint { X = p.X, Y = p.Y }).ToList()
                        })
                        .ToList()
                };

                var saved = await _appointmentManager.SaveSessionNoteResponseAsync(_eventModel.Id, response);

                // Closed first, so the list is showing (and listening) again when the message arrives.
                await CoreMethods.PopPageModel(true);
                MessagingCenter.Send(this, SessionNoteSavedMessage, saved);
            }
            catch (HttpRequestException ex)
            {
                // On failure the page stays open with the entered data, so the user can try again.
                await CoreMethods.DisplayAlert(Resource.Error, ex.Message, "OK");
            }
            finally
            {
                SetSaving(false);
            }
        }

        /// <summary>
        /// Runs as async void: the page shows while the appointment, the saved note and the providers
        /// load, and Save stays off until they have.
        /// </summary>
        public override async void Init(object initData)
        {
            (_template, _eventModel, _segmentId) = (Tuple<SessionNoteTemplate, EventModel, int>)initData;
            Title = _template.Name;
            Description = _template.Description;

            Appointment appointment = null;
            SessionNoteResponse savedResponse = null;
            var loaded = false;
            try
            {
                // Matched on the event id; a miss leaves appointment null without an error. The
                // three reads run in turn, and a failure in any one of them leaves loaded false.
                appointment = (await _appointmentManager.GetAppointmentsAsync()).FirstOrDefault(a => a.EventId == _eventModel.Id);
                savedResponse = await _appointmentManager.GetSingleSessionNoteResponseAsync(_eventModel.Id, _segmentId, _template.TemplateId);
                _providers = (await _userManager.GetProvidersAsync()).ToList();
                loaded = true;
                ReportSync(true);
            }
            catch (HttpRequestException)
            {
                // Without a connection the note shows blank with the offline banner, and Save stays
                // off so a saved note is not replaced by it.
                ReportSync(false);
            }

            // A confirmed appointment's notes can be read but no longer changed.
            var isEditable = appointment?.IsFinal != true;

            // Each time falls back in order: first the saved response, then the appointment, then
            // now for the start and the start itself for the end, which gives an empty range.
            var start = savedResponse?.StartTime?.ToUtcAsLocal() ?? appointment?.StartUtc.ToLocalTime() ?? DateTime.Now;
            var end = savedResponse?.EndTime?.ToUtcAsLocal() ?? appointment?.EndUtc.ToLocalTime() ?? start;
            // The date comes from the appointment when there is one, so saved times keep the
            // appointment's day; otherwise it comes from the start chosen above.
            _appointmentDate = (appointment?.StartUtc.ToLocalTime() ?? start).Date;

            AppointmentTimeRange = new SessionNoteAppointmentTimeRangeItemViewModel(start.TimeOfDay, end.TimeOfDay, true, isEditable);
            // Any change to the range, its error state included, re-evaluates the save button.
            AppointmentTimeRange.PropertyChanged += (sender, e) => _saveSessionNoteCommand?.ChangeCanExecute();

            // The notes item is read-only when the appointment is final; a tap opens the notes
            // editor on this same item.
            _notesItem = new SessionNoteNotesItemViewModel(Resource.Notes, savedResponse?.Notes, true, !isEditable,
                () => CoreMethods.PushPageModel<NotesViewModel>(_notesItem));

            // The client signature is optional and the provider's is required, so CanSave waits
            // only on the provider's.
            _clientSignatureItem = CreateSignatureItem(Resource.ClientSignature, ContactType.Client, false, isEditable, savedResponse);
            _providerSignatureItem = CreateSignatureItem(Resource.ProviderSignature, ContactType.Provider, true, isEditable, savedResponse);

            foreach (var item in new SessionNoteTappableItemViewModel[] { _notesItem, _clientSignatureItem, _providerSignatureItem })
                item.PropertyChanged += (sender, e) => _saveSessionNoteCommand?.ChangeCanExecute();

            Sections = new List<SessionNoteTappableSectionViewModel>
            {
                new SessionNoteTappableSectionViewModel(Resource.Notes, new SessionNoteTappableItemViewModel[] { _notesItem }),
                new SessionNoteTappableSectionViewModel(Resource.Signatures, new SessionNoteTappableItemViewModel[] { _clientSignatureItem, _providerSignatureItem })
            };

            // Set last, after the items exist, so CanSave cannot turn on before there is something
            // to save; the explicit notifications cover the case where no item changes afterwards.
            _isLoaded = loaded;
            RaisePropertyChanged(nameof(CanSave));
            _saveSessionNoteCommand?.ChangeCanExecute();
        }

        private SessionNoteSignatureItemViewModel CreateSignatureItem(string title, ContactType signerType, bool isRequired, bool isEditable,
            SessionNoteResponse savedResponse)
        {
            // Declared first so that the tap callback can refer to its own item; the callback
            // passes that item and the current provider list to the signature page, which writes
            // back into it.
            SessionNoteSignatureItemViewModel item = null;
            item = new SessionNoteSignatureItemViewModel(title, signerType, isRequired, async () =>
            {
                // The strokes of a confirmed appointment's note stay as they were signed.
                if (isEditable)
                    await CoreMethods.PushPageModel<SessionNoteSignatureViewModel>(Tuple.Create(item, _providers));
            });

            // Saved signatures are matched by signer type and the first match is taken; with no
            // match the item starts blank.
            var saved = savedResponse?.Signatures.FirstOrDefault(s => s.SignerType == signerType);
            if (saved != null)
            {
                item.Name = saved.Name;
                item.ContactId = saved.ContactId;
                item.Points = saved.Points?.Select(p => new Point(p.X, p.Y)).ToList();
            }

            return item;
        }

        private void SetSaving(bool isSaving)
        {
            // Both the bindings and the command are told, since CanSave is computed and has no
            // setter of its own.
            _isSaving = isSaving;
            RaisePropertyChanged(nameof(CanSave));
            _saveSessionNoteCommand?.ChangeCanExecute();
        }
    }
}
