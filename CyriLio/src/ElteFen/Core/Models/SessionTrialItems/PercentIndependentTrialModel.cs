using Bramenex.Api.Client.Enums;
using SQLite;

namespace ElteFen.Core.Models.SessionTrialItems;

/// <summary>One row per trial number.</summary>
public class PercentIndependentTrialModel : SessionTrialBaseModel
{
    public override LearnItemType Type => LearnItemType.PercentIndependent;

    public int TrialIndex { get; set; }

    /// <summary>The chosen prompt: -1 independent, below -1 NR/ERR, above 0 a prompt id.</summary>
    public int SelectedPromptId { get; set; }

    /// <summary>Another name for SelectedPromptId.</summary>
    [Ignore]
    public int PromptId
    {
        get => SelectedPromptId;
        set => SelectedPromptId = value;
    }

    /// <summary>
    /// Independent, or prompted while prompts do not count against the trial (the datum's
    /// PromptsMinus off).
    /// </summary>
    public bool IsIndependent(bool countPromptsAsNegative)
        => SelectedPromptId == -1 || (!countPromptsAsNegative && SelectedPromptId > 0);
}
