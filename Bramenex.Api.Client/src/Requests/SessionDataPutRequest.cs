using System;
using System.Collections.Generic;
using Bramenex.Api.Client.Enums;

namespace Bramenex.Api.Client.Requests;

/// <summary>
/// The graphed values of a session's items, with their prompt data and any timer reports.
/// </summary>
public class SessionDataPutRequest
{
    public List<SessionItemSetValuePutRequest> Values { get; set; }
    public List<SessionItemSetAdditionalDataPutRequest> AdditionalData { get; set; }
    public List<SessionAddTimePostRequest> Times { get; set; }
}

/// <summary>
/// One graphed value of an item. Single-value kinds use Value (and Duration in seconds for rate,
/// duration and time sampling); multi-valued kinds (percent correct, percent independent, time
/// sampling, task analysis) set IsMultiValued and send one MultiValues entry per trial or step.
/// DataId is the item's datum id.
/// </summary>
public class SessionItemSetValuePutRequest
{
    public int? SessionId { get; set; }
    public int ItemId { get; set; }
    public int DataId { get; set; }
    public string Name { get; set; }
    public LearnItemType Type { get; set; }
    public LearnValueType ValueType { get; set; }
    public int ChainingMethod { get; set; }
    public DateTime CreationUTC { get; set; }
    public DateTime DataDate { get; set; }
    public bool FromSession { get; set; }
    public int? CurrentUser { get; set; }
    public decimal? Value { get; set; }
    public int? Duration { get; set; }
    public int? Trials { get; set; }
    public bool IsMultiValued { get; set; }
    public IEnumerable<SetItemMultiValue> MultiValues { get; set; }
    public List<SetAdditionalData> DataAdditional { get; set; }
}

/// <summary>
/// One trial (or task step) of a multi-valued item: Value 1 correct or independent, 0 not,
/// null unanswered.
/// </summary>
public class SetItemMultiValue
{
    public int Item { get; set; }
    public string Name { get; set; }
    public int TrialIndex { get; set; }
    public bool Active { get; set; }
    public decimal? Value { get; set; }
    public List<SetAdditionalData> DataAdditional { get; set; }
}

/// <summary>
/// A prompt used on a trial: Id is the prompt id (-1 independent, -2 NR, -3 ERR), Value 1 for a
/// positive use and 0 for a negative one.
/// </summary>
public class SetAdditionalData
{
    public int Id { get; set; }
    public int DataValueId { get; set; }
    public int Value { get; set; }
}

/// <summary>
/// A no-response ("NR") or error ("ERR") mark on an item's data.
/// </summary>
public class SessionItemSetAdditionalDataPutRequest
{
    public int SessionId { get; set; }
    public int ItemId { get; set; }
    public int DataId { get; set; }
    public string Name { get; set; }
    public bool FromSession { get; set; }
    public int? CurrentUser { get; set; }
}

/// <summary>
/// A session timer start or stop. Times are UTC; the coordinates are null without a location.
/// </summary>
public class SessionAddTimePostRequest
{
    public LearnSessionTimeCommand Command { get; set; }
    public DateTime? Start { get; set; }
    public DateTime? End { get; set; }
    public double? Latitude { get; set; }
    public double? Longitude { get; set; }
}
