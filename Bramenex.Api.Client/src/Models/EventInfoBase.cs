/*
 * Abstract base that groups an event's shared fields; it can only be used through a derived class.
 */
namespace Bramenex.Api.Client.Models;

public abstract class EventInfoBase
{
    public int EventId { get; set; }
    /// <summary>
    /// EventStart and EventEnd are plain long numbers; nothing here converts them or checks that
    /// start precedes end.
    /// </summary>
    public long EventStart { get; set; }
    public long EventEnd { get; set; }
    /// <summary>
    /// String properties have no initializer, so they stay null until set.
    /// </summary>
    public string EventName { get; set; }
    public string EventNote { get; set; }
    public int ContactAddressId { get; set; }
    public int DriveTimeInMinutes { get; set; }
    public string EventDescription { get; set; }
    public bool IsActive { get; set; }
    public bool IsFinal { get; set; }
    public decimal Mileage { get; set; }
    public int ServiceLocationId { get; set; }
}
