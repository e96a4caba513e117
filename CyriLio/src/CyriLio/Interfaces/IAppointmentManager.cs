using Bramenex.Api.Client.Models;
using ElteFen.Core.Models.SessionNote;

namespace CyriLio.Interfaces;

public interface IAppointmentManager
{
    /// <summary>The current user's appointments, as the backend lists them.</summary>
    Task<IEnumerable<Appointment>> GetAppointmentsAsync();
    Task<IEnumerable<AppointmentBillingLine>> GetAppointmentBillingDetailsAsync(int eventId);
    Task<IEnumerable<SessionNoteTemplate>> GetSessionNoteTemplatesForServiceCodeAsync(int billingCodeId);
    Task<ICollection<ServiceCodeSessionNoteTemplates>> GetServiceCodeSessionNoteTemplatesForServiceCodeAsync(int billingCodeId);
    Task<SessionNoteResponse> GetSingleSessionNoteResponseAsync(int eventId, int segmentId, string templateId);
    /// <summary>Stores the note of the appointment's segment and template (replacing a saved one); returns it as stored.</summary>
    Task<SessionNoteResponse> SaveSessionNoteResponseAsync(int eventId, SessionNoteResponse response);
    /// <summary>Confirms the appointment with its worked start and end (UTC); returns it confirmed.</summary>
    Task<Appointment> CompleteAppointmentAsync(int eventId, DateTime start, DateTime end);
}
