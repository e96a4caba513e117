/*
 * A plain stored row for one bundle item of one session, keyed by the DbId generated in
 * DatabaseEntity; it holds data only and has no behaviour.
 */
using System;
using Bramenex.Api.Client.Enums;
using ElteFen.Core.Database;

namespace ElteFen.Core.Models.SessionDataSet;

/// <summary>
/// The local copy of one bundle item (target or behaviour) of a session, found by SessionId and
/// Id. The members mirror Bramenex.Api.Client.Models.BundleItem.
/// </summary>
public class BundleItemModel : DatabaseEntity
{
    /// <summary>
    /// No key or index is declared on SessionId or Id, so the same item can be stored once per
    /// session, and a lookup must match both.
    /// </summary>
    public int SessionId { get; set; }

    public int Id { get; set; }
    public LearnItemType Type { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public bool IsBehavior { get; set; }
    public int SessionType { get; set; }
    public int SortOrder { get; set; }
    /// <summary>
    /// Trials, TimerMin, TimerSec and Total are nullable, so an absent value is stored as NULL
    /// rather than 0.
    /// </summary>
    public int? Trials { get; set; }
    public int? TimerMin { get; set; }
    public int? TimerSec { get; set; }
    public int? Total { get; set; }
    public bool AutoZeroGraph { get; set; }
    public LearnGoalStatus GoalStatus { get; set; }
    public LearnItemStatus Status { get; set; }
    public bool AllowComments { get; set; }
    public int CommentCount { get; set; }
    public int DataCount { get; set; }
    public int AuthorId { get; set; }
    public string AuthorName { get; set; }
    /// <summary>
    /// Unlike the timer times, these dates do not pass through UtcTime, so their Kind after reading
    /// is whatever the store returns.
    /// </summary>
    public DateTime? CreationDate { get; set; }
    public int? DeletedBy { get; set; }
    public DateTime? DeletedDate { get; set; }
    public int? GoalId { get; set; }
    public bool HasBeenActive { get; set; }
    public bool HasGoal { get; set; }
    public bool InSession { get; set; }
    public bool IsLocked { get; set; }
    public DateTime? LastUpdated { get; set; }
    public int? LastUpdatedBy { get; set; }
    public int? MasterId { get; set; }
    public string NoteName { get; set; }
    public int? OriginalId { get; set; }
    public int ParentLevel { get; set; }
    public string ParentName { get; set; }
    public int Permission { get; set; }
    public bool SyncWithMainTimer { get; set; }
    public bool Template { get; set; }
}
