using System.Collections.Generic;
using Bramenex.Api.Client.Enums;

namespace Bramenex.Api.Client.Responses;

/// <summary>
/// The data settings of a session's items: one datum per item, the prompt list of prompted
/// items (DataAdditional), task analysis steps (Tasks) and mastery criteria with their per-step
/// prompts.
/// </summary>
public class SessionBundleLoadItemsGetResponse
{
    public IEnumerable<SessionBundleLoadItems_Criterion> Criteria { get; set; }
    public IEnumerable<SessionBundleLoadItems_Datum> Data { get; set; }
    public IEnumerable<SessionBundleLoadItems_DataAdditional> DataAdditional { get; set; }
    public IEnumerable<SessionBundleLoadItems_Task> Tasks { get; set; }
}

/// <summary>
/// How an item's data is taken and graphed. ChainingMethod: 0 none (total task), 1 forward,
/// 2 backward. PromptsMinus: a prompted trial counts as not independent.
/// </summary>
public class SessionBundleLoadItems_Datum
{
    public int Id { get; set; }
    public int ItemId { get; set; }
    public LearnItemType Type { get; set; }
    public LearnValueType ValueType { get; set; }
    public int ChainingMethod { get; set; }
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

/// <summary>
/// One prompt level an item offers (e.g. "Verbal"). Id is always set by the server.
/// </summary>
public class SessionBundleLoadItems_DataAdditional
{
    public int? Id { get; set; }
    public int ItemId { get; set; }
    public string Name { get; set; }
    public int? SetId { get; set; }
}

/// <summary>
/// One step of a task analysis item.
/// </summary>
public class SessionBundleLoadItems_Task
{
    public int Id { get; set; }
    public int ItemId { get; set; }
    public string Name { get; set; }
    public int SortOrder { get; set; }
}

/// <summary>
/// A mastery criterion of an item. IsCurrent marks the one in force; Task is the step id it is
/// about (0: all steps). Additional holds the prompts allowed under it.
/// </summary>
public class SessionBundleLoadItems_Criterion
{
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
    public IEnumerable<SessionBundleLoadItems_CriteriaAdditional> Additional { get; set; }
}

/// <summary>
/// A prompt allowed under a criterion. AdditionalId is the prompt's id (its DataAdditional id)
/// and orders the prompts.
/// </summary>
public class SessionBundleLoadItems_CriteriaAdditional
{
    public int Id { get; set; }
    public int CriteriaId { get; set; }
    public int ItemId { get; set; }
    public int AdditionalId { get; set; }
    public string Name { get; set; }
}
