/*
 * Keeps one level of a session's goal tree as a local row under SessionId; Ancestor is nullable,
 * so a stored level may name no ancestor.
 */
using Bramenex.Api.Client.Enums;
using ElteFen.Core.Database;

namespace ElteFen.Core.Models.SessionDataSet;

/// <summary>One level of a session's goal tree; mirrors Bramenex.Api.Client.Models.SessionHierarchy.</summary>
public class SessionHierarchyModel : DatabaseEntity
{
    public int SessionId { get; set; }

    public int ItemId { get; set; }
    public int? Ancestor { get; set; }
    public int GoalLevel { get; set; }
    public bool HasGoal { get; set; }
    public string Name { get; set; }
    public int SortOrder { get; set; }
    public LearnItemType Type { get; set; }
}
