/*
 * Sends errors and button taps to App Center. TrackException copies the caller's properties into a
 * new dictionary before adding Name and UserId, so the caller's dictionary is left as it was.
 * TrackButtonTappedEvent builds its event properties from AppCenterButtonTappedEventArgs.
 */
using Bramenex.Api.Client.Models;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace CyriLio.Services;

public static class AppCenterService
{
    /// <summary>Reports the exception with the given properties plus Name and UserId.</summary>
    public static void TrackException(string name, UserInfo user, Exception ex, Dictionary<string, string> properties)
    {
        var tracked = properties == null ? new Dictionary<string, string>() : new Dictionary<string, string>(properties);
        tracked["Name"] = name;
        // Without a user, UserId is stored as null. A Name or UserId key already in properties is
        // overwritten.
        tracked["UserId"] = user?.Id.ToString();
        Crashes.TrackError(ex, tracked);
    }

    public static void TrackButtonTappedEvent(AppCenterButtonTappedEventArgs args) =>
        Analytics.TrackEvent(args.EventName, new Dictionary<string, string>
        {
            ["MethodName"] = args.MethodName,
            ["ScreenName"] = args.ScreenName,
            ["UserId"] = args.User?.Id.ToString()
        });
}

public class AppCenterButtonTappedEventArgs : EventArgs
{
    public string EventName { get; set; }
    public string MethodName { get; set; }
    public string ScreenName { get; set; }
    public UserInfo User { get; set; }
}
