using System;
using System.Text.Json.Serialization;

namespace Bramenex.Api.Client.Models;

/// <summary>
/// A client appointment of the current user. EventStart and EventEnd are Unix times in
/// milliseconds (UTC); StartUtc and EndUtc read them as dates. SessionId is null for an
/// appointment without a session. IsFinal is set once the appointment is confirmed, together with
/// the confirmed (worked) start and end.
/// </summary>
public class Appointment : EventInfoBase
{
    public int? SessionId { get; set; }
    public int ClientId { get; set; }
    public string ClientFirstName { get; set; }
    public string ClientLastName { get; set; }
    public string ImageUrl { get; set; }
    public string Address { get; set; }
    public double? Latitude { get; set; }
    public double? Longitude { get; set; }
    public DateTime? ConfirmedStart { get; set; }
    public DateTime? ConfirmedEnd { get; set; }

    [JsonIgnore]
    public DateTime StartUtc => DateTimeOffset.FromUnixTimeMilliseconds(EventStart).UtcDateTime;

    [JsonIgnore]
    public DateTime EndUtc => DateTimeOffset.FromUnixTimeMilliseconds(EventEnd).UtcDateTime;
}

/// <summary>
/// One billed service of an appointment. Segment tells apart two lines of the same appointment;
/// session notes are kept per segment.
/// </summary>
public class AppointmentBillingLine
{
    public int BillingCodeId { get; set; }
    public string BillingCodeDescription { get; set; }
    public int Segment { get; set; }
}
