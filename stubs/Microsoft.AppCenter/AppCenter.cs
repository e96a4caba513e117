// Stand-in for the Microsoft.AppCenter packages (not served here): only what CyriLio calls.
// There is no AppCenter service here: what is tracked is kept in memory and written to System.Diagnostics.Debug.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        private static readonly List<(string Name, IDictionary<string, string> Properties)> _events =
            new List<(string Name, IDictionary<string, string> Properties)>();

        /// <summary>Every tracked event, oldest first.</summary>
        public static IReadOnlyList<(string Name, IDictionary<string, string> Properties)> TrackedEvents
        {
            get { lock (_events) return _events.ToArray(); }
        }

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            var copy = properties == null ? null : new Dictionary<string, string>(properties);
            lock (_events) _events.Add((name, copy));
            Debug.WriteLine($"Analytics.TrackEvent {name} {Text.Of(copy)}");
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        private static readonly List<(Exception Exception, IDictionary<string, string> Properties)> _errors =
            new List<(Exception Exception, IDictionary<string, string> Properties)>();

        /// <summary>Every tracked error, oldest first.</summary>
        public static IReadOnlyList<(Exception Exception, IDictionary<string, string> Properties)> TrackedErrors
        {
            get { lock (_errors) return _errors.ToArray(); }
        }

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            var copy = properties == null ? null : new Dictionary<string, string>(properties);
            lock (_errors) _errors.Add((exception, copy));
            Debug.WriteLine($"Crashes.TrackError {exception?.GetType().Name}: {exception?.Message} {Text.Of(copy)}");
        }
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
