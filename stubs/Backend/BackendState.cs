using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Bramenex.Api.Client.Models;
using Bramenex.Api.Client.Models.Abc;
using Bramenex.Api.Client.Requests;
using Bramenex.Api.Client.Responses;
using Bramenex.Api.Client.Responses.Abc;

namespace Backend;

/// <summary>
/// The backend's data, in memory. Every change runs under one lock, and lists are replaced rather
/// than changed in place, so an answer being written never sees a list change under it.
/// </summary>
public class BackendState
{
    private readonly object _lock = new();
    private readonly DataFile _data;
    private int _nextDataId;
    private int _nextCommentId;

    public BackendState(DataFile data)
    {
        _data = data;
        foreach (var seed in _data.Appointments.Where(a => a.Day.HasValue))
        {
            var time = TimeSpan.ParseExact(seed.Time ?? "09:00", @"hh\:mm", CultureInfo.InvariantCulture);
            var start = new DateTimeOffset(DateTime.Today.AddDays(seed.Day.Value).Add(time));
            seed.Appointment.EventStart = start.ToUnixTimeMilliseconds();
            seed.Appointment.EventEnd = start.AddMinutes(seed.Minutes).ToUnixTimeMilliseconds();
        }
        var details = _data.Sessions.SelectMany(s => s.ItemDetails).ToList();
        _nextDataId = details.SelectMany(d => d.GraphValues ?? Enumerable.Empty<SessionBundleLoadItemDetails_Data>())
            .Select(g => g.Id).DefaultIfEmpty(0).Max() + 1;
        _nextCommentId = details.SelectMany(d => d.Comments ?? Enumerable.Empty<SessionBundleLoadItemDetails_Comments>())
            .Select(c => c.CommentId).DefaultIfEmpty(0).Max() + 1;
    }

    public UserInfo UserForKey(string apiKey) =>
        string.IsNullOrEmpty(apiKey) ? null : _data.Users.FirstOrDefault(u => u.ApiKey == apiKey)?.User;

    public IEnumerable<ProviderInfo> Providers => _data.Providers;

    // ---- appointments and notes ----

    public IEnumerable<Appointment> Appointments(UserInfo user) =>
        _data.Appointments.Where(a => a.UserId == user.Id).Select(a => a.Appointment).OrderBy(a => a.EventStart).ToList();

    public AppointmentSeed Appointment(UserInfo user, int eventId) =>
        _data.Appointments.FirstOrDefault(a => a.UserId == user.Id && a.Appointment.EventId == eventId);

    public SessionNoteTemplatesGetResponse NoteTemplates(int billingCodeId)
    {
        var links = _data.ServiceCodeTemplates.Where(l => l.BillingCodeId == billingCodeId).ToList();
        return new SessionNoteTemplatesGetResponse
        {
            Templates = _data.NoteTemplates.Where(t => links.Any(l => l.TemplateId == t.TemplateId)).ToList(),
            ServiceCodeTemplates = links
        };
    }

    public NoteResponse NoteResponse(int eventId, int segment, string templateId) =>
        _data.NoteResponses.FirstOrDefault(r => r.EventId == eventId && r.SegmentId == segment && r.TemplateId == templateId);

    public NoteResponse SaveNoteResponse(UserInfo user, int eventId, int segment, string templateId, NoteResponse response)
    {
        lock (_lock)
        {
            response.EventId = eventId;
            response.SegmentId = segment;
            response.TemplateId = templateId;
            response.Signatures = (response.Signatures ?? Enumerable.Empty<NoteSignature>()).ToList();
            response.SavedById = user.Id;
            response.SavedOn = DateTime.UtcNow;
            _data.NoteResponses = _data.NoteResponses
                .Where(r => !(r.EventId == eventId && r.SegmentId == segment && r.TemplateId == templateId))
                .Append(response).ToList();
            return response;
        }
    }

    public Appointment Complete(AppointmentSeed seed, DateTime start, DateTime end)
    {
        lock (_lock)
        {
            seed.Appointment.ConfirmedStart = start;
            seed.Appointment.ConfirmedEnd = end;
            seed.Appointment.IsFinal = true;
            return seed.Appointment;
        }
    }

    // ---- sessions ----

    public SessionSeed Session(int sessionId) => _data.Sessions.FirstOrDefault(s => s.Info?.Session?.Id == sessionId);

    public static bool HasItem(SessionSeed session, int itemId) =>
        (session.Info.BundleItems ?? Enumerable.Empty<BundleItem>()).Any(b => b.Id == itemId);

    public SessionDataCombinedResponse CombinedGraphs(SessionSeed session, IEnumerable<int> itemIds) => new()
    {
        Results = session.CombinedGraphs.Where(c => itemIds.Contains(c.CombinedItemId)).ToList()
    };

    public SessionAbcDataResponse AbcData(SessionSeed session, IEnumerable<int> itemIds)
    {
        var links = session.AbcItemTemplates.Where(l => itemIds.Contains(l.ItemId)).ToList();
        if (links.Count == 0)
            return new SessionAbcDataResponse { ItemTemplates = links, Templates = new List<AbcTemplate>() };
        return new SessionAbcDataResponse
        {
            Result = new AbcDataResult { SessionId = session.Info.Session.Id, ItemIds = links.Select(l => l.ItemId).Distinct().ToList() },
            ItemTemplates = links,
            Templates = links.Select(l => _data.AbcTemplates.FirstOrDefault(t => t.Id == l.TemplateId)).Where(t => t != null).ToList()
        };
    }

    public void AddTime(SessionSeed session, UserInfo user, SessionAddTimePostRequest time)
    {
        lock (_lock)
        {
            var entry = new SessionTime
            {
                Command = time.Command,
                Start = time.Start,
                End = time.End,
                Latitude = time.Latitude,
                Longitude = time.Longitude,
                UserId = user.Id,
                RecordedOn = DateTime.UtcNow
            };
            session.Info.Session.Times = (session.Info.Session.Times ?? Enumerable.Empty<SessionTime>()).Append(entry).ToList();
        }
    }

    /// <summary>
    /// Each value becomes a graph point of its item (value as GraphValue computes it) and the
    /// item's last-graphed fields; prompt names used go to LastPromptsUsed; Times are added to the
    /// session's times.
    /// </summary>
    public void SetData(SessionSeed session, UserInfo user, SessionDataPutRequest request)
    {
        lock (_lock)
        {
            var prompts = (session.LoadItems?.DataAdditional ?? Enumerable.Empty<SessionBundleLoadItems_DataAdditional>()).ToList();
            foreach (var value in request.Values ?? new List<SessionItemSetValuePutRequest>())
            {
                var details = Details(session, value.ItemId);
                var multiValues = value.MultiValues?.ToList();
                var point = new SessionBundleLoadItemDetails_Data
                {
                    Id = _nextDataId++,
                    Name = value.Name,
                    Type = value.Type,
                    ValueType = value.ValueType,
                    Value = value.GraphValue(),
                    Duration = value.Duration,
                    Trials = value.Trials,
                    TotalCount = value.IsMultiValued ? multiValues?.Count ?? 0 : null,
                    CreationDate = value.CreationUTC,
                    DataDate = value.DataDate
                };
                details.GraphValues = (details.GraphValues ?? Enumerable.Empty<SessionBundleLoadItemDetails_Data>()).Append(point).ToList();
                details.LastGraphedOn = DateTime.UtcNow;
                details.LastGraphedBy = $"{user.FirstName} {user.LastName}";
                details.LastGraphedData = point.Value;

                var usedIds = (value.DataAdditional ?? new List<SetAdditionalData>())
                    .Concat((multiValues ?? new List<SetItemMultiValue>()).SelectMany(m => m.DataAdditional ?? new List<SetAdditionalData>()))
                    .Where(d => d.Value == 1).Select(d => d.Id).Distinct();
                var usedNames = usedIds.Select(id => prompts.FirstOrDefault(p => p.ItemId == value.ItemId && p.Id == id)?.Name ?? id.ToString())
                    .Concat((request.AdditionalData ?? new List<SessionItemSetAdditionalDataPutRequest>())
                        .Where(a => a.ItemId == value.ItemId && !string.IsNullOrEmpty(a.Name)).Select(a => a.Name))
                    .ToList();
                details.LastPromptsUsed = usedNames.Count > 0 ? string.Join(", ", usedNames) : null;

                var item = session.Info.BundleItems.First(b => b.Id == value.ItemId);
                item.DataCount++;
            }
            foreach (var time in request.Times ?? new List<SessionAddTimePostRequest>())
                AddTime(session, user, time);
        }
    }

    public SessionBundleLoadItemDetails_Comments AddComment(SessionSeed session, UserInfo user, int itemId, string text)
    {
        lock (_lock)
        {
            var comment = new SessionBundleLoadItemDetails_Comments
            {
                CommentId = _nextCommentId++,
                Comment = text,
                CommentBy = $"{user.FirstName} {user.LastName}",
                CommentById = user.ContactId,
                CommentOn = DateTime.UtcNow
            };
            var details = Details(session, itemId);
            details.Comments = (details.Comments ?? Enumerable.Empty<SessionBundleLoadItemDetails_Comments>()).Append(comment).ToList();
            details.CommentCount = details.Comments.Count();
            session.Info.BundleItems.First(b => b.Id == itemId).CommentCount = details.CommentCount;
            return comment;
        }
    }

    private static SessionBundleLoadItemDetailsGetResponse Details(SessionSeed session, int itemId)
    {
        var details = session.ItemDetails.FirstOrDefault(d => d.ItemId == itemId);
        if (details == null)
        {
            details = new SessionBundleLoadItemDetailsGetResponse { ItemId = itemId, AllowComments = true };
            session.ItemDetails = session.ItemDetails.Append(details).ToList();
        }
        return details;
    }
}
