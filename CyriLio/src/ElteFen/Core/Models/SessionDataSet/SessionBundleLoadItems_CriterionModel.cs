using Bramenex.Api.Client.Enums;
using ElteFen.Core.Database;

namespace ElteFen.Core.Models.SessionDataSet;

/// <summary>
/// A mastery criterion of a session item (mirrors Responses.SessionBundleLoadItems_Criterion).
/// Its DbId is the key its CriteriaAdditional rows point to.
/// </summary>
public class SessionBundleLoadItems_CriterionModel : DatabaseEntity
{
    public int SessionId { get; set; }

    public int Id { get; set; }
    public int ItemId { get; set; }
    public bool? IsCurrent { get; set; }
    public int Task { get; set; }
    public int SortOrder { get; set; }
    public decimal? Value { get; set; }
    public LearnValueType ValueType { get; set; }
    public bool AddPhaseChange { get; set; }
    public string PhaseChangeLabel { get; set; }
    public int CalcType { get; set; }
    public bool CompleteGoal { get; set; }
    public bool IsOrdered { get; set; }
    public bool ProgressNext { get; set; }
    public int? Sessions { get; set; }
    public int? TimeFrame { get; set; }
    public int? TimeFrameType { get; set; }
}
