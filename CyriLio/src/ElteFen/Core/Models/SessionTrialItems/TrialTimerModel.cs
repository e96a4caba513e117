using System;
using ElteFen.Core.Database;
using ElteFen.Core.Helpers;
using SQLite;

namespace ElteFen.Core.Models.SessionTrialItems;

/// <summary>One start/stop interval of an item's own timer; an open interval has no End.</summary>
public class TrialTimerModel : DatabaseEntity
{
    private DateTime _start;
    private DateTime? _end;
    private DateTime _timeStamp = DateTime.UtcNow;

    public int SessionId { get; set; }

    public int BundleItemId { get; set; }

    public int UserId { get; set; }

    /// <summary>UTC.</summary>
    public DateTime Start
    {
        get => _start;
        set => _start = UtcTime.From(value);
    }

    /// <summary>UTC; null while the timer runs.</summary>
    public DateTime? End
    {
        get => _end;
        set => _end = UtcTime.From(value);
    }

    /// <summary>When the entry was made; the newest entry tells whether the item's clock runs.</summary>
    public DateTime TimeStamp
    {
        get => _timeStamp;
        set => _timeStamp = UtcTime.From(value);
    }

    [Ignore]
    public bool IsActive => End == null;

    /// <summary>End - Start; for a running timer, the time since Start. Never negative.</summary>
    [Ignore]
    public TimeSpan Duration
    {
        get
        {
            var duration = (End ?? DateTime.UtcNow) - Start;
            return duration < TimeSpan.Zero ? TimeSpan.Zero : duration;
        }
    }
}
