using Bramenex.Api.Client.Enums;

namespace Bramenex.Api.Client.Models;

/// <summary>
/// One level of the goal tree a session's items hang under. Ancestor is the item id of the
/// parent level, null at the top.
/// </summary>
public class SessionHierarchy
{
    public int ItemId { get; set; }
    public int? Ancestor { get; set; }
    public int GoalLevel { get; set; }
    public bool HasGoal { get; set; }
    public string Name { get; set; }
    public int SortOrder { get; set; }
    public LearnItemType Type { get; set; }
}
