/*
 * Records a score item's decimal ScoreValue, with its prompts marked positive or negative.
 */
using Bramenex.Api.Client.Enums;

namespace ElteFen.Core.Models.SessionTrialItems;

public class ScoreTrialModel : PromptMarkedTrialModel
{
    public override LearnItemType Type => LearnItemType.Score;

    public decimal ScoreValue { get; set; }
}
