using System;

namespace ElteFen.Core.Helpers;

/// <summary>
/// The store gives dates back without their kind; timer times are UTC, so they are marked UTC
/// again when set (a local time is converted).
/// </summary>
internal static class UtcTime
{
    public static DateTime From(DateTime value) => value.Kind switch
    {
        DateTimeKind.Utc => value,
        DateTimeKind.Local => value.ToUniversalTime(),
        _ => DateTime.SpecifyKind(value, DateTimeKind.Utc),
    };

    public static DateTime? From(DateTime? value) => value == null ? null : From(value.Value);
}
