using Bramenex.Api.Client.Enums;

namespace ElteFen.Core.Models.SessionTrialItems;

/// <summary>The count; its time comes from the item's TrialTimerModel rows.</summary>
public class RateTrialModel : SessionTrialBaseModel
{
    public override LearnItemType Type => LearnItemType.Rate;

    public int Score { get; set; }
}
