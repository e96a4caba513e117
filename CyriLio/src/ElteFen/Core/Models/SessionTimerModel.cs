using System;
using ElteFen.Core.Database;
using ElteFen.Core.Helpers;
using SQLite;

namespace ElteFen.Core.Models;

/// <summary>A user's start/stop record of the session clock; an open record has no End.</summary>
public class SessionTimerModel : DatabaseEntity
{
    private DateTime _start;
    private DateTime? _end;

    public int SessionId { get; set; }

    public int UserId { get; set; }

    /// <summary>UTC.</summary>
    public DateTime Start
    {
        get => _start;
        set => _start = UtcTime.From(value);
    }

    /// <summary>UTC; null while the session clock runs.</summary>
    public DateTime? End
    {
        get => _end;
        set => _end = UtcTime.From(value);
    }

    [Ignore]
    public bool IsActive => End == null;
}
