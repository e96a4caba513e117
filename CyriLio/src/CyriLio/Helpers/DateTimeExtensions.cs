namespace CyriLio.Helpers;

public static class DateTimeExtensions
{
    /// <summary>Reads a backend time, which is UTC, and gives it in the device's local time.</summary>
    public static DateTime ToUtcAsLocal(this DateTime value) => DateTime.SpecifyKind(value, DateTimeKind.Utc).ToLocalTime();
}
