using System;
using System.Collections.Generic;
using Bramenex.Api.Client.Enums;

namespace Bramenex.Api.Client.Models;

/// <summary>
/// A therapy session. Times lists every timer start and stop reported for it, oldest first.
/// </summary>
public class Session
{
    public int Id { get; set; }
    public int? EventId { get; set; }
    public int ClientId { get; set; }
    public string Name { get; set; }
    public IEnumerable<SessionTime> Times { get; set; }
}

/// <summary>
/// One timer report of a session. Start and End are UTC; the coordinates are null when the
/// device gave no location.
/// </summary>
public class SessionTime
{
    public LearnSessionTimeCommand Command { get; set; }
    public DateTime? Start { get; set; }
    public DateTime? End { get; set; }
    public double? Latitude { get; set; }
    public double? Longitude { get; set; }
    public int UserId { get; set; }
    public DateTime RecordedOn { get; set; }
}
