// Stand-in for the Microsoft.AppCenter packages (not served here): only what CyriLio calls.
// There is no AppCenter service here: what is tracked is written to System.Diagnostics.Debug.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
            Debug.WriteLine($"Analytics.TrackEvent {name} {Text.Of(properties)}");
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null) =>
            Debug.WriteLine($"Crashes.TrackError {exception?.GetType().Name}: {exception?.Message} {Text.Of(properties)}");
    }
}

namespace Microsoft.AppCenter
{
    internal static class Text
    {
        internal static string Of(IDictionary<string, string> properties) =>
            properties == null ? "" : string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}"));
    }
}
