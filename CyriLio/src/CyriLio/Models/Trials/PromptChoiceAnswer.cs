using CyriLio.ViewModels.Items;

namespace CyriLio.Models.Trials;

/// <summary>
/// A trial answered by choosing one of its prompts. The chosen prompt is the positive one; a choice
/// made through SelectedPrompt is handed to PromptSelectionChanged, whose handler decides it.
/// </summary>
public abstract class PromptChoiceAnswer : BaseItem
{
    public event Action<TrialPrompt> PromptSelectionChanged;

    public ObservableCollection<TrialPrompt> PromptChoices { get; set; }
    public int TrialNumber { get; set; }

    public TrialPrompt SelectedPrompt
    {
        get => PromptChoices?.FirstOrDefault(p => p.IsPositive == true);
        set
        {
            if (value == null || value == SelectedPrompt) return;
            PromptSelectionChanged?.Invoke(value);
        }
    }

    public void UpdatePickerUI() => OnPropertyChanged(nameof(SelectedPrompt));
}

public class TaskAnalysisAnswer : PromptChoiceAnswer
{
    public string TrialTitle { get; set; }
}

public class PercentIndependentTrialAnswer : PromptChoiceAnswer
{
    public string MaxText { get; set; }
}
