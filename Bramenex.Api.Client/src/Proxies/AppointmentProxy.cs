using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Bramenex.Api.Client.Models;
using Bramenex.Api.Client.Requests;
using Bramenex.Api.Client.Responses;

namespace Bramenex.Api.Client.Proxies;

/// <summary>
/// The current user's appointments, their billing lines, session notes and confirmation.
/// </summary>
public class AppointmentProxy : ProxyBase
{
    public AppointmentProxy(string baseAddress, string apiKey, HttpMessageHandler handler = null)
        : base(baseAddress, apiKey, handler)
    {
    }

    public virtual Task<IEnumerable<Appointment>> GetAppointmentsAsync() =>
        GetAsync<IEnumerable<Appointment>>("appointments");

    public virtual Task<IEnumerable<AppointmentBillingLine>> GetAppointmentBillingAsync(int eventId) =>
        GetAsync<IEnumerable<AppointmentBillingLine>>($"appointments/{eventId}/billing");

    public virtual Task<SessionNoteTemplatesGetResponse> GetSessionNoteTemplatesAsync(int billingCodeId) =>
        GetAsync<SessionNoteTemplatesGetResponse>($"service-codes/{billingCodeId}/note-templates");

    /// <summary>The saved note, or null when none is saved yet.</summary>
    public virtual Task<NoteResponse> GetSessionNoteResponseAsync(int eventId, int segment, string templateId) =>
        GetAsync<NoteResponse>($"appointments/{eventId}/notes/{segment}/{Escape(templateId)}");

    /// <summary>Saves (replaces) the note of response.EventId/SegmentId/TemplateId and returns it as stored.</summary>
    public virtual Task<NoteResponse> SaveSessionNoteResponseAsync(NoteResponse response) =>
        SendAsync<NoteResponse>(HttpMethod.Put,
            $"appointments/{response.EventId}/notes/{response.SegmentId}/{Escape(response.TemplateId)}", response);

    /// <summary>Confirms the appointment with the worked start and end (UTC); returns it confirmed.</summary>
    public virtual Task<Appointment> CompleteAppointmentAsync(int eventId, DateTime start, DateTime end) =>
        SendAsync<Appointment>(HttpMethod.Post, $"appointments/{eventId}/complete",
            new AppointmentCompletePostRequest { Start = start, End = end });
}
