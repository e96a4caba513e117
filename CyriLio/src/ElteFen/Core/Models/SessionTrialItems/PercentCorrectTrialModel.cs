/*
 * Records one percent-correct trial with its positive and negative prompts; IsPositive is
 * nullable, so it can be unset.
 */
using Bramenex.Api.Client.Enums;

namespace ElteFen.Core.Models.SessionTrialItems;

/// <summary>One row per trial number.</summary>
public class PercentCorrectTrialModel : PromptMarkedTrialModel
{
    public override LearnItemType Type => LearnItemType.PercentCorrect;

    public int TrialIndex { get; set; }

    public bool? IsPositive { get; set; }
}
