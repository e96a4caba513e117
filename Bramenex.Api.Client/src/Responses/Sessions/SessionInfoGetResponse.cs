using System.Collections.Generic;
using Bramenex.Api.Client.Models;

namespace Bramenex.Api.Client.Responses.Sessions;

/// <summary>
/// A session with its bundle items and the goal tree above them.
/// </summary>
public class SessionInfoGetResponse
{
    public Session Session { get; set; }
    public IEnumerable<BundleItem> BundleItems { get; set; }
    public IEnumerable<SessionHierarchy> Hierarchies { get; set; }
}
