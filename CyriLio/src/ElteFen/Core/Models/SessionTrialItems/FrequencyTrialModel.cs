/*
 * Records a frequency item's unsaved response as the integer Score.
 */
using Bramenex.Api.Client.Enums;

namespace ElteFen.Core.Models.SessionTrialItems;

public class FrequencyTrialModel : SessionTrialBaseModel
{
    public override LearnItemType Type => LearnItemType.Frequency;

    public int Score { get; set; }
}
