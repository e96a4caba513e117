using ElteFen.Core.Database;

namespace ElteFen.Core.Models.SessionDataSet;

/// <summary>One step of a task analysis item (mirrors Responses.SessionBundleLoadItems_Task).</summary>
public class SessionBundleLoadItems_TaskModel : DatabaseEntity
{
    public int SessionId { get; set; }

    public int Id { get; set; }
    public int ItemId { get; set; }
    public string Name { get; set; }
    public int SortOrder { get; set; }

    /// <summary>Local only: the KeyCount of the trial whose score is this step's result.</summary>
    public int Percent { get; set; }
}
