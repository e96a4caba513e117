using System;
using System.Collections.Generic;
using Bramenex.Api.Client.Enums;

namespace Bramenex.Api.Client.Responses;

/// <summary>
/// The details of one session item: graph points so far, comments and notes, and what was last
/// graphed.
/// </summary>
public class SessionBundleLoadItemDetailsGetResponse
{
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
    public IEnumerable<SessionBundleLoadItemDetails_Comments> Comments { get; set; }
    public IEnumerable<SessionBundleLoadItemDetails_Data> GraphValues { get; set; }
    public IEnumerable<SessionBundleLoadItemDetails_Notes> Notes { get; set; }
}

/// <summary>
/// One graph point of an item. Duration is in seconds.
/// </summary>
public class SessionBundleLoadItemDetails_Data
{
    public int Id { get; set; }
    public int? ActivityId { get; set; }
    public string Name { get; set; }
    public LearnItemType Type { get; set; }
    public LearnValueType ValueType { get; set; }
    public decimal Value { get; set; }
    public int? Duration { get; set; }
    public int? Trials { get; set; }
    public int? TotalCount { get; set; }
    public string LabelCurrentPhase { get; set; }
    public DateTime CreationDate { get; set; }
    public DateTime DataDate { get; set; }
}

public class SessionBundleLoadItemDetails_Comments
{
    public int CommentId { get; set; }
    public string Comment { get; set; }
    public string CommentBy { get; set; }
    public int CommentById { get; set; }
    public DateTime CommentOn { get; set; }
    public DateTime? ResolvedAt { get; set; }
    public string ResolvedBy { get; set; }
}

/// <summary>
/// One answered note field of an item; Type says how Answer is to be read.
/// </summary>
public class SessionBundleLoadItemDetails_Notes
{
    public string Name { get; set; }
    public string ParentName { get; set; }
    public string Description { get; set; }
    public string Answer { get; set; }
    public LearnItemNoteType Type { get; set; }
}
