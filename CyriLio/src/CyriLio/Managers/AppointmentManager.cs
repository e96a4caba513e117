/*
 * Wraps AppointmentProxy for the appointment screens, mapping backend note templates and note
 * responses into the app's SessionNoteTemplate, ServiceCodeSessionNoteTemplates and
 * SessionNoteResponse types. Listing appointments first makes sure IUserManager has a current
 * user. Saving a note builds a NoteResponse that carries the event id, then maps the stored result
 * back through ToSessionNoteResponse, the same mapping used when reading one note.
 */
using Bramenex.Api.Client.Models;
using Bramenex.Api.Client.Proxies;
using CyriLio.Interfaces;
using ElteFen.Core.Models.SessionNote;

namespace CyriLio.Managers
{
    /// <summary>
    /// Reads an appointment's billing lines and its session-note templates and responses from the
    /// backend.
    /// </summary>
    public class AppointmentManager : IAppointmentManager
    {
        private readonly AppointmentProxy _appointmentProxy;
        private readonly IUserManager _userManager;

        public AppointmentManager(AppointmentProxy appointmentProxy, IUserManager userManager)
        {
            _appointmentProxy = appointmentProxy;
            _userManager = userManager;
        }

        /// <summary>A start without the backend left no user: the API key's user is loaded first.</summary>
        public async Task<IEnumerable<Appointment>> GetAppointmentsAsync()
        {
            if (_userManager.CurrentUser == null)
                await _userManager.LoadCurrentUserAsync();
            return await _appointmentProxy.GetAppointmentsAsync();
        }

        public Task<IEnumerable<AppointmentBillingLine>> GetAppointmentBillingDetailsAsync(int eventId) =>
            _appointmentProxy.GetAppointmentBillingAsync(eventId);

        /// <summary>
        /// Both template methods call the same proxy endpoint. This one keeps its Templates list
        /// and the next keeps its ServiceCodeTemplates, so each call makes its own request.
        /// </summary>
        public async Task<IEnumerable<SessionNoteTemplate>> GetSessionNoteTemplatesForServiceCodeAsync(int billingCodeId) =>
            (await _appointmentProxy.GetSessionNoteTemplatesAsync(billingCodeId)).Templates
                .Select(t => new SessionNoteTemplate { TemplateId = t.TemplateId, Name = t.Name, Description = t.Description }).ToList();

        public async Task<ICollection<ServiceCodeSessionNoteTemplates>> GetServiceCodeSessionNoteTemplatesForServiceCodeAsync(int billingCodeId) =>
            (await _appointmentProxy.GetSessionNoteTemplatesAsync(billingCodeId)).ServiceCodeTemplates
                .Select(t => new ServiceCodeSessionNoteTemplates { TemplateId = t.TemplateId, IsRequired = t.IsRequired }).ToList();

        public async Task<SessionNoteResponse> GetSingleSessionNoteResponseAsync(int eventId, int segmentId, string templateId)
        {
            var response = await _appointmentProxy.GetSessionNoteResponseAsync(eventId, segmentId, templateId);
            // A missing response is passed on as null rather than mapped, so callers must check
            // for null before using it.
            return response == null ? null : ToSessionNoteResponse(response);
        }

        public async Task<SessionNoteResponse> SaveSessionNoteResponseAsync(int eventId, SessionNoteResponse response)
        {
            // SessionNoteResponse has no event id, so it comes from the argument; the other fields
            // are copied one for one.
            var saved = await _appointmentProxy.SaveSessionNoteResponseAsync(new NoteResponse
            {
                EventId = eventId,
                SegmentId = response.SegmentId,
                TemplateId = response.TemplateId,
                StartTime = response.StartTime,
                EndTime = response.EndTime,
                Notes = response.Notes,
                Signatures = response.Signatures
            });
            return ToSessionNoteResponse(saved);
        }

        public Task<Appointment> CompleteAppointmentAsync(int eventId, DateTime start, DateTime end) =>
            _appointmentProxy.CompleteAppointmentAsync(eventId, start, end);

        /// <summary>
        /// Signatures may come back null; they are turned into an empty list so callers can
        /// enumerate them and add to them without a null check.
        /// </summary>
        private static SessionNoteResponse ToSessionNoteResponse(NoteResponse response) => new SessionNoteResponse
        {
            SegmentId = response.SegmentId,
            TemplateId = response.TemplateId,
            StartTime = response.StartTime,
            EndTime = response.EndTime,
            Notes = response.Notes,
            Signatures = response.Signatures?.ToList() ?? new List<NoteSignature>()
        };
    }
}
