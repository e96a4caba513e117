using Bramenex.Api.Client.Enums;
using SQLite;

namespace ElteFen.Core.Models.SessionTrialItems;

/// <summary>One row per step (TrialIndex); Id holds the step's task id.</summary>
public class TaskAnalysisTrialModel : SessionTrialBaseModel
{
    public override LearnItemType Type => LearnItemType.TaskAnalysis;

    public int TrialIndex { get; set; }

    public string Title { get; set; }

    /// <summary>The chosen prompt: -1 independent, below -1 NR/ERR, above 0 a prompt id.</summary>
    public int SelectedPromptId { get; set; }

    /// <summary>Another name for SelectedPromptId.</summary>
    [Ignore]
    public int PromptId
    {
        get => SelectedPromptId;
        set => SelectedPromptId = value;
    }

    public bool IsCurrentFocus { get; set; }

    public int KeyCount { get; set; }

    public int Score { get; set; }
}
