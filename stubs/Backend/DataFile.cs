using System.Collections.Generic;
using Bramenex.Api.Client.Models;
using Bramenex.Api.Client.Models.Abc;
using Bramenex.Api.Client.Responses;
using Bramenex.Api.Client.Responses.Sessions;

namespace Backend;

/// <summary>
/// The JSON file the backend loads at start (camelCase names, enums as numbers).
/// </summary>
public class DataFile
{
    public List<UserSeed> Users { get; set; } = new();
    public List<ProviderInfo> Providers { get; set; } = new();
    public List<AppointmentSeed> Appointments { get; set; } = new();
    public List<NoteTemplate> NoteTemplates { get; set; } = new();
    public List<ServiceCodeNoteTemplate> ServiceCodeTemplates { get; set; } = new();
    public List<NoteResponse> NoteResponses { get; set; } = new();
    public List<AbcTemplate> AbcTemplates { get; set; } = new();
    public List<SessionSeed> Sessions { get; set; } = new();
}

public class UserSeed
{
    public string ApiKey { get; set; }
    public UserInfo User { get; set; }
}

/// <summary>
/// An appointment of UserId. When Day is set, the start is Time ("HH:mm", local) on today plus
/// Day days and the end Minutes later; otherwise the appointment's EventStart/EventEnd stand.
/// </summary>
public class AppointmentSeed
{
    public int UserId { get; set; }
    public int? Day { get; set; }
    public string Time { get; set; }
    public int Minutes { get; set; } = 60;
    public Appointment Appointment { get; set; }
    public List<AppointmentBillingLine> Billing { get; set; } = new();
}

public class SessionSeed
{
    public SessionInfoGetResponse Info { get; set; }
    public SessionBundleLoadItemsGetResponse LoadItems { get; set; }
    public List<SessionBundleLoadItemDetailsGetResponse> ItemDetails { get; set; } = new();
    public List<AbcItemTemplate> AbcItemTemplates { get; set; } = new();
    public List<SessionDataCombinedDataSet> CombinedGraphs { get; set; } = new();
    public List<ItemFile> Files { get; set; } = new();
}

public class ItemFile
{
    public int ItemId { get; set; }
    public SessionLoadItemFileResponse_Version Version { get; set; }
}
