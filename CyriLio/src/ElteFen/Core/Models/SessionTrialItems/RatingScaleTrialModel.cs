/*
 * Records a rating-scale item's response; the nullable Rating allows none chosen.
 */
using Bramenex.Api.Client.Enums;

namespace ElteFen.Core.Models.SessionTrialItems;

public class RatingScaleTrialModel : SessionTrialBaseModel
{
    public override LearnItemType Type => LearnItemType.RatingScale;

    public int? Rating { get; set; }
}
