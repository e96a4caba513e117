using Bramenex.Api.Client.Models;
using ElteFen.Core.Models.SessionNote;

namespace CyriLio.Interfaces;

public interface IAppointmentManager
{
    Task<IEnumerable<AppointmentBillingLine>> GetAppointmentBillingDetailsAsync(int eventId);
    Task<IEnumerable<SessionNoteTemplate>> GetSessionNoteTemplatesForServiceCodeAsync(int billingCodeId);
    Task<ICollection<ServiceCodeSessionNoteTemplates>> GetServiceCodeSessionNoteTemplatesForServiceCodeAsync(int billingCodeId);
    Task<SessionNoteResponse> GetSingleSessionNoteResponseAsync(int eventId, int segmentId, string templateId);
}
