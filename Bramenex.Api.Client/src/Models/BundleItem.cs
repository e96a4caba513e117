using System;
using Bramenex.Api.Client.Enums;

namespace Bramenex.Api.Client.Models;

/// <summary>
/// One target or behaviour of a session's bundle. The app copies every member into its local
/// BundleItemModel, so each type here equals the local one. SessionType 1 is an inline target,
/// 2 a pinned one; any other value keeps the item off the trial lists.
/// </summary>
public class BundleItem
{
    public int Id { get; set; }
    public LearnItemType Type { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public bool IsBehavior { get; set; }
    public int SessionType { get; set; }
    public int SortOrder { get; set; }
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
