using System.Windows.Input;
using CyriLio.ViewModels.Items;

namespace CyriLio.Models.Trials;

/// <summary>
/// A trial answered correct or incorrect. The command takes "True" or "False"; while the answer
/// can be modified it sets IsCorrect (the same value again clears it), and it always raises
/// AnswerSelected so the owner can save it or ask for the session timer first.
/// </summary>
public abstract class CorrectnessAnswer<TAnswer> : BaseItem where TAnswer : CorrectnessAnswer<TAnswer>
{
    public event Action<TAnswer> AnswerSelected;

    public int TrialNumber { get; set; }
    public bool CanBeModified { get; set; }

    private bool? _isCorrect;
    public bool? IsCorrect
    {
        get => _isCorrect;
        set
        {
            if (_isCorrect == value) return;
            _isCorrect = value;
            OnPropertyChanged();
        }
    }

    private ICommand _responseCommand;
    protected ICommand ResponseCommand => _responseCommand ??= new Command<string>(value =>
    {
        if (CanBeModified)
        {
            var correct = bool.Parse(value);
            IsCorrect = IsCorrect == correct ? null : correct;
        }

        AnswerSelected?.Invoke((TAnswer)this);
    });
}

public class PercentCorrectTrialAnswer : CorrectnessAnswer<PercentCorrectTrialAnswer>
{
    public string TrialMax { get; set; }
    public ObservableCollection<PercentCorrectTrialPrompt> PromptChoices { get; set; }
    public ICommand ResponseSelectedFromTrialAnswerCommand => ResponseCommand;
}

public class TimeSampleTrialAnswer : CorrectnessAnswer<TimeSampleTrialAnswer>
{
    public string Title { get; set; }
    public string TimeRange { get; set; }
    public ICommand ResponseFromTimeSamplingAnswerCommand => ResponseCommand;
}

/// <summary>A prompt of one percent correct trial, marked apart from the same prompt in other trials.</summary>
public class PercentCorrectTrialPrompt : TrialPrompt
{
}
