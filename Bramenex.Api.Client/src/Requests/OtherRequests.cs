using System;

namespace Bramenex.Api.Client.Requests;

/// <summary>
/// A new comment on a session item.
/// </summary>
public class SessionItemCommentPostRequest
{
    public string Comment { get; set; }
}

/// <summary>
/// Confirms an appointment with the start and end actually worked (UTC).
/// </summary>
public class AppointmentCompletePostRequest
{
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
}
