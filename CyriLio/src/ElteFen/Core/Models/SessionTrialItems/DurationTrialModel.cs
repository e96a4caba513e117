using Bramenex.Api.Client.Enums;

namespace ElteFen.Core.Models.SessionTrialItems;

/// <summary>Marks that the item was worked on; the duration itself comes from its TrialTimerModel rows.</summary>
public class DurationTrialModel : SessionTrialBaseModel
{
    public override LearnItemType Type => LearnItemType.Duration;
}
