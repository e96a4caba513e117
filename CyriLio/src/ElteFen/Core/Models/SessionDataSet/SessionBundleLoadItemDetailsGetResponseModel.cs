/*
 * Stores the scalar details of one session item as a local row; the item's graph points, comments
 * and notes are kept in separate row classes that carry the same SessionId and ItemId, so all of
 * them are found by that pair.
 */
using System;
using ElteFen.Core.Database;

namespace ElteFen.Core.Models.SessionDataSet;

/// <summary>The details of one session item (mirrors Responses.SessionBundleLoadItemDetailsGetResponse, without its lists).</summary>
public class SessionBundleLoadItemDetailsGetResponseModel : DatabaseEntity
{
    public int SessionId { get; set; }

    public int ItemId { get; set; }
    public int? ActionId { get; set; }
    public string Description { get; set; }
    public bool AllowComments { get; set; }
    public int CommentCount { get; set; }
    public int? Trials { get; set; }
    public int? MinTrials { get; set; }
    public string Prompts { get; set; }
    public string LastDraft { get; set; }
    public string LastGraphedBy { get; set; }
    public decimal? LastGraphedData { get; set; }
    public DateTime? LastGraphedOn { get; set; }
    public string LastPromptsUsed { get; set; }
}
