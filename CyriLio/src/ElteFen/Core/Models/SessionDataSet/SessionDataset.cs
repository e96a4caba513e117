using System.Collections.Generic;
using Bramenex.Api.Client.Responses;
using Bramenex.Api.Client.Responses.Sessions;

namespace ElteFen.Core.Models.SessionDataSet;

/// <summary>
/// One session's downloaded data, which SessionDataSetMapper turns into local rows. SessionId is
/// set from Info.Session.Id when it is mapped.
/// </summary>
public class SessionDataset
{
    public int SessionId { get; set; }

    public SessionInfoGetResponse Info { get; set; }

    public SessionBundleLoadItemsGetResponse Data { get; set; }

    public IEnumerable<SessionBundleLoadItemDetailsGetResponse> ItemDetails { get; set; }
}
