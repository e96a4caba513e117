using System;
using Bramenex.Api.Client.Enums;
using ElteFen.Core.Database;

namespace ElteFen.Core.Models.SessionDataSet;

/// <summary>
/// One graph point of a session item (mirrors Responses.SessionBundleLoadItemDetails_Data).
/// Points graphed on this device have DoNotDelete set and the user's id, so a refresh keeps them.
/// </summary>
public class SessionBundleLoadItemDetails_DataModel : DatabaseEntity
{
    public int SessionId { get; set; }
    public int ItemId { get; set; }
    public bool DoNotDelete { get; set; }
    public int? UserId { get; set; }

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
