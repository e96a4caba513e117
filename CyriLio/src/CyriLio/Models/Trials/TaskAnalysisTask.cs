namespace CyriLio.Models.Trials;

/// <summary>
/// One step of a task analysis chain, with the prompts allowed on it.
/// </summary>
public class TaskAnalysisTask
{
    public TaskAnalysisTask(int taskId, int trialNumber, string title, bool isCurrentFocus)
    {
        TaskId = taskId;
        TrialNumber = trialNumber;
        Title = title;
        IsCurrentFocus = isCurrentFocus;
    }

    public int TaskId { get; }
    public int TrialNumber { get; }
    public int TrialIndex => TrialNumber;
    public string Title { get; }
    public bool IsCurrentFocus { get; }
    public List<TrialPrompt> Prompts { get; set; }
}
