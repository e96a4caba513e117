/*
 * Keeps, per session and item, the settings that decide how the item's data is taken and graphed:
 * the trial kind and value type, the timer, the trial counts, and the graph's styling and bounds.
 */
using Bramenex.Api.Client.Enums;
using ElteFen.Core.Database;

namespace ElteFen.Core.Models.SessionDataSet;

/// <summary>How a session item's data is taken and graphed (mirrors Responses.SessionBundleLoadItems_Datum).</summary>
public class SessionBundleLoadItems_DatumModel : DatabaseEntity
{
    public int SessionId { get; set; }

    public int Id { get; set; }
    public int ItemId { get; set; }
    public LearnItemType Type { get; set; }
    public LearnValueType ValueType { get; set; }
    public int ChainingMethod { get; set; }
    /// <summary>
    /// When set, a chosen prompt does not make a trial independent;
    /// PercentIndependentTrialModel.IsIndependent takes this as its countPromptsAsNegative
    /// argument.
    /// </summary>
    public bool PromptsMinus { get; set; }
    public bool UntrainedSteps { get; set; }
    public int? TimerMin { get; set; }
    public int? TimerSec { get; set; }
    public int? Trials { get; set; }
    public int? MinTrials { get; set; }
    public int? Total { get; set; }
    public int SortOrder { get; set; }
    public int AppliableScope { get; set; }
    public bool AutoZeroGraph { get; set; }
    public int DataGrouping { get; set; }
    public bool FirstTrial { get; set; }
    public string GraphColor { get; set; }
    public decimal? GraphMax { get; set; }
    public decimal? GraphMin { get; set; }
    public bool GraphPerSession { get; set; }
    public string GraphShape { get; set; }
    public bool InitialInSession { get; set; }
    public int ItemType { get; set; }
    public int SessionType { get; set; }
    public int? SessionTypeId { get; set; }
    public bool ShowPhaseLabel { get; set; }
    public string YaxisLabel { get; set; }
}
