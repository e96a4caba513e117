using System;
using ElteFen.Core.Database;

namespace ElteFen.Core.Models.SessionDataSet;

/// <summary>
/// The file (e.g. a learning video) of a session item (mirrors
/// Responses.SessionLoadItemFileResponse_Version; its Type is FileType here).
/// </summary>
public class SessionItemFileInfoModel : DatabaseEntity
{
    public int SessionId { get; set; }
    public int BundleItemId { get; set; }

    public int? ResourceId { get; set; }
    public string FileName { get; set; }
    public string OrigFileName { get; set; }
    public string FileType { get; set; }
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
