using System;
using CyriLio.Interfaces;
using ElteFen.Core.Database;
using SQLite;

namespace ElteFen.Core.Models.SessionDataSet;

/// <summary>
/// A comment on a session item (mirrors Responses.SessionBundleLoadItemDetails_Comments). Rows
/// with DoNotDelete, or of another user, survive a refresh.
/// </summary>
public class SessionBundleLoadItemDetails_CommentsModel : DatabaseEntity, IComment
{
    public int SessionId { get; set; }
    public int ItemId { get; set; }
    public bool DoNotDelete { get; set; }
    public int? UserId { get; set; }

    public int CommentId { get; set; }
    public string Comment { get; set; }
    public string CommentBy { get; set; }
    public int CommentById { get; set; }
    public DateTime CommentOn { get; set; }
    public DateTime? ResolvedAt { get; set; }
    public string ResolvedBy { get; set; }

    // As CommentList shows it: no picture of the author (the placeholder shows), the author, the time.
    [Ignore]
    public string ImageSource => null;

    [Ignore]
    public string Title => CommentBy;

    [Ignore]
    public DateTime CommentReceivedDate => CommentOn;
}
