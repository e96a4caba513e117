using System;

namespace Bramenex.Api.Client.Responses;

/// <summary>
/// The file (e.g. a learning video) of a session item; Version is null when it has none.
/// </summary>
public class SessionLoadItemFileResponse
{
    public SessionLoadItemFileResponse_Version Version { get; set; }
}

/// <summary>
/// The current version of an item's file. LatestTimeViewed is the playback position in seconds.
/// </summary>
public class SessionLoadItemFileResponse_Version
{
    public int? ResourceId { get; set; }
    public string FileName { get; set; }
    public string OrigFileName { get; set; }
    public string Type { get; set; }
    public string Url { get; set; }
    public string UrlFormat { get; set; }
    public string EncodingFormats { get; set; }
    public string Error { get; set; }
    public DateTime? FileUploaded { get; set; }
    public string UploadedByName { get; set; }
    public bool IsBundlesBucket { get; set; }
    public bool PreventSeek { get; set; }
    public int? LatestTimeViewed { get; set; }
    public string UrlLatestTimeViewed { get; set; }
}
