using CyriLio.ViewModels.Items;

namespace CyriLio.Models.Trials;

/// <summary>
/// One prompting level of a trial, which a clinician marks positive, negative or leaves unset.
/// </summary>
public class TrialPrompt : BaseItem
{
    // The default prompting items, a new one on each read; their ids are the ones the backend reads as
    // IND, NR and ERR.
    public static TrialPrompt IndPromptingItem => new TrialPrompt { Id = -1, Title = "Independent", ShortTitle = "IND", SortOrder = -1 };
    public static TrialPrompt NrPromptingItem => new TrialPrompt { Id = -2, Title = "No Response", ShortTitle = "NR", SortOrder = int.MaxValue - 1 };
    public static TrialPrompt ErrPromptingItem => new TrialPrompt { Id = -3, Title = "Error", ShortTitle = "ERR", SortOrder = int.MaxValue };

    public int Id { get; set; }
    public string Title { get; set; }
    public string ShortTitle { get; set; }
    public string UserTitle => string.IsNullOrEmpty(ShortTitle) ? Title : ShortTitle;
    public int SortOrder { get; set; }
    public int TrialNumber { get; set; }
    public bool IsCurrentFocus { get; set; }

    private bool? _isPositive;
    public bool? IsPositive
    {
        get => _isPositive;
        set
        {
            if (_isPositive == value) return;
            _isPositive = value;
            OnPropertyChanged();
        }
    }

    /// <summary>An unanswered prompt of its own for one trial's answer.</summary>
    public TrialPrompt ForTrial(int trialNumber, bool isCurrentFocus = false) =>
        new TrialPrompt { Id = Id, Title = Title, ShortTitle = ShortTitle, SortOrder = SortOrder, TrialNumber = trialNumber, IsCurrentFocus = isCurrentFocus };
}

public class TrialPromptEqualityComparer : IEqualityComparer<TrialPrompt>
{
    public bool Equals(TrialPrompt x, TrialPrompt y) => x?.Id == y?.Id;

    public int GetHashCode(TrialPrompt obj) => obj.Id.GetHashCode();
}
