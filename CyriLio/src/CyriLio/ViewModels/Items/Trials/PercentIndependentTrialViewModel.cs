/*
 * Tracks a percent-independent trial: one PercentIndependentTrialAnswer per trial number, each
 * with its own copy of the prompt choices. The result is the share of answered trials whose choice
 * is the independent prompt, shown as a percentage. LoadCurrentIndTrialAnswer creates the entry
 * for CurrentTrial on first visit and makes it current. The previous and next commands move
 * CurrentTrial and then reload it. Picking a prompt raises the entry's PromptSelectionChanged,
 * which runs ResponseSelectedCommand to mark the choice, save through the trial manager and move
 * to the next trial; reading PercentIndependentValue also resizes the progress bar.
 */
namespace CyriLio.ViewModels.Items.Trials;
using CanExecuteCommand = Helpers.CanExecuteCommand;
using Command = Xamarin.Forms.Command;
using ICommand = System.Windows.Input.ICommand;

public class PercentIndependentTrialViewModel : BaseTrialViewModel
{
    /// <summary>
    /// Entries are keyed by TrialNumber; LoadCurrentIndTrialAnswer adds one only after checking
    /// that none exists for that number.
    /// </summary>
    private ObservableCollection<PercentIndependentTrialAnswer> percentIndependentResponses = new();
    private PercentIndependentTrialAnswer currentIndTrialAnswer;
    /// <summary>
    /// Null or zero means no limit on trials: the label shows Resource.NoMax, the next command
    /// keeps adding trials and the progress bar width is not recalculated.
    /// </summary>
    private int? maxTrialCount;
    private int currentTrial = 1;
    private bool isExpandedView;
    /// <summary>
    /// Prompt choices fetched once from the trial manager and reused as the template for each new
    /// trial.
    /// </summary>
    private List<TrialPrompt> answers;
    private double progressBarWidth;
    private ICommand previousTrialCommand;
    private ICommand nextTrialCommand;
    private ICommand responseSelectedCommand;
    private ICommand percentIndependentEyeTappedCommand;

    public PercentIndependentTrialViewModel(BundleItemModel bundle, ViewModelBase parentVm)
        : base(bundle, parentVm)
    {
        MaxTrialCount = bundle.Trials;
    }

    public ObservableCollection<PercentIndependentTrialAnswer> PercentIndependentResponses
    {
        get => percentIndependentResponses;
        set
        {
            if (Equals(PercentIndependentResponses, value))
                return;

            percentIndependentResponses = value;

            OnPropertyChanged(nameof(PercentIndependentValue));
            OnPropertyChanged();
        }
    }

    public PercentIndependentTrialAnswer CurrentIndTrialAnswer
    {
        get => currentIndTrialAnswer;

        set
        {
            if (Equals(currentIndTrialAnswer, value))
                return;

            currentIndTrialAnswer = value;

            // CurrentTrialPrompts is read from the current answer, so it must be announced again
            // whenever the answer changes.
            OnPropertyChanged(nameof(CurrentTrialPrompts));
            OnPropertyChanged();
        }
    }

    public ObservableCollection<TrialPrompt> CurrentTrialPrompts =>
        CurrentIndTrialAnswer?.PromptChoices;

    public bool ShowProgressBar => MaxTrialCount.HasValue;

    public int? MaxTrialCount
    {
        get => maxTrialCount;

        set
        {
            if (Equals(MaxTrialCount, value))
                return;

            maxTrialCount = value;

            OnPropertyChanged(nameof(ShowProgressBar));
            OnPropertyChanged(nameof(PercentIndependentValue));
            OnPropertyChanged();
        }
    }

    public int CurrentTrial
    {
        get => currentTrial;

        set
        {
            if (currentTrial == value)
                return;

            currentTrial = value;

            OnPropertyChanged();
        }
    }

    public bool IsExpandedView
    {
        get => isExpandedView;

        set
        {
            if (isExpandedView == value)
                return;

            isExpandedView = value;

            OnPropertyChanged(nameof(PercentIndependentEyeTappedCommand));
            OnPropertyChanged();
        }
    }

    public decimal PercentIndependentValue
    {
        get
        {
            var percentIndependent = 0M;

            // Only entries with a selected prompt count as answered; empty entries created just by
            // navigating between trials are ignored.
            var numberEntered = (decimal)(PercentIndependentResponses?.Count(i => i.SelectedPrompt != null) ?? 0);
            var maxTrialToAttempt = (decimal)(MaxTrialCount ?? 0);

            if (numberEntered > 0)
            {
                // Example: 4 answered trials, 3 of them on the independent prompt, gives 3 / 4 =
                // 0.75, returned as 75. With nothing answered the result stays 0, which avoids
                // dividing by zero.
                percentIndependent = (PercentIndependentResponses?.Count(i => i.SelectedPrompt?.Id == TrialPrompt.IndPromptingItem.Id) ?? 0) / numberEntered;
            }

            if (maxTrialToAttempt > 0)
            {
                var widthRatio = numberEntered / maxTrialToAttempt;
                // A side effect of reading the value: the bar scales the screen width by
                // answered/max, so 4 of 10 on a 400-unit-wide screen gives 160. It changes only
                // when this getter is read, which is why callers raise PercentIndependentValue
                // after each change.
                ProgressBarWidth = Device.Info.ScaledScreenSize.Width * (double)widthRatio;
            }

            return percentIndependent * 100;
        }
    }

    public double ProgressBarWidth
    {
        get => progressBarWidth;
        set
        {
            if (progressBarWidth == value)
                return;

            progressBarWidth = value;

            OnPropertyChanged(nameof(ProgressBarWidth));
        }
    }

    public async Task LoadCurrentIndTrialAnswer()
    {
        bool indTrialResponseExists = PercentIndependentResponses.Any(i => i.TrialNumber == CurrentTrial);

        //We only want to display undocumented trials -- no need to duplicate the ones that have responses from the backend.  Get the answers (prompts).

        if (!indTrialResponseExists)
        {
            if (answers == null)
                answers = (await _trialManager.GetTrialPromptChoices(SessionId, BundleItemId, true)).ToList();

            string maxLabel = MaxTrialCount is not null and not 0
                ? $"{MaxTrialCount}"
                : Resource.NoMax;

            // GetNewIndTrialAnswers stamps the copied prompts with CurrentTrial, so CurrentTrial
            // must already hold the new trial number at this point.
            var item = new PercentIndependentTrialAnswer
            {
                MaxText = maxLabel,
                PromptChoices = GetNewIndTrialAnswers(answers),
                TrialNumber = CurrentTrial,
            };

            //We need to know when a response has been selected to calculate the new percentageIndependent.
            item.PromptSelectionChanged += sender =>
            {
                ResponseSelectedCommand.Execute(sender);
            };

            PercentIndependentResponses.Add(item);
        }

        //Now select the correct entry for the currentTrial.  Get it locally (if our function above created it).
        CurrentIndTrialAnswer = PercentIndependentResponses?.FirstOrDefault(i => i.TrialNumber == CurrentTrial);

        OnPropertyChanged(nameof(PercentIndependentValue));
    }

    private ObservableCollection<TrialPrompt> GetNewIndTrialAnswers(List<TrialPrompt> list)
    {
        var listOfAnswers = new List<TrialPrompt>();
        // Each trial gets fresh TrialPrompt copies, so marking a choice positive in one trial does
        // not mark it in another; no selection state is carried over.
        list.ForEach(i =>
        {
            listOfAnswers.Add(new TrialPrompt
            {
                Id = i.Id,
                ShortTitle = i.ShortTitle,
                Title = i.Title,
                TrialNumber = CurrentTrial,
                SortOrder = i.SortOrder,
            });
        });

        // Choices are shown in SortOrder, whatever order the manager returned them in.
        return new ObservableCollection<TrialPrompt>(listOfAnswers.OrderBy(i => i.SortOrder));
    }

    public ICommand PreviousTrialCommand
    {
        get
        {
            return previousTrialCommand ??= new CanExecuteCommand(async () =>
            {
                if (await UserDeclinedPromptForActiveTimer())
                    return;

                if (CurrentTrial == 1)
                    return;

                CurrentTrial--;

                await LoadCurrentIndTrialAnswer();
            });
        }
    }

    public ICommand NextTrialCommand
    {
        get
        {
            return nextTrialCommand ??= new CanExecuteCommand(async () =>
            {
                if (await UserDeclinedPromptForActiveTimer())
                    return;

                // With no limit (null or 0) this check is false, so next keeps adding trials.
                if (MaxTrialCount > 0 && CurrentTrial == MaxTrialCount)
                    return;

                CurrentTrial++;
                await LoadCurrentIndTrialAnswer();
            });
        }
    }

    public ICommand ResponseSelectedCommand
    {
        get
        {
            return responseSelectedCommand ??= new Xamarin.Forms.Command<TrialPrompt>(async itemBeingSelected =>
            {
                bool goToNext = true;

                if (await UserDeclinedPromptForActiveTimer())
                    return;

                // Auto-advance stops on the last trial or when the limit is zero; a null limit
                // makes both comparisons false, so selections keep advancing. The check uses the
                // trial shown before any switch below.
                if (MaxTrialCount is <= 0 || CurrentTrial >= MaxTrialCount)
                    goToNext = false;

                //UI could be set to another trial if they were on another trail and clicked the button to change responses here.
                if (CurrentIndTrialAnswer.TrialNumber != itemBeingSelected.TrialNumber)
                {
                    CurrentIndTrialAnswer = PercentIndependentResponses.FirstOrDefault(i => i.TrialNumber == itemBeingSelected.TrialNumber);
                    // If no entry matches the prompt's trial, CurrentTrial falls back to 1.
                    CurrentTrial = CurrentIndTrialAnswer?.TrialNumber ?? 1;
                }

                // Tapping the prompt that is already selected clears it and stays on this trial.
                // Otherwise the earlier positive choice is cleared first, so the trial keeps a
                // single positive choice.
                if (CurrentIndTrialAnswer?.SelectedPrompt?.Id == itemBeingSelected?.Id)
                {
                    goToNext = false;
                    itemBeingSelected.IsPositive = null;
                }
                else
                {
                    var previouslySelected = CurrentIndTrialAnswer?.PromptChoices.FirstOrDefault(i => i.IsPositive is true);

                    if (previouslySelected != null)
                        previouslySelected.IsPositive = null;

                    itemBeingSelected.IsPositive = true;
                }

                // Update underlying Picker UI
                CurrentIndTrialAnswer?.UpdatePickerUI();

                // Save the selection without incrementing the Trial Number.
                await _trialManager.SaveTrialResponse(this);

                // When an choice has been selected, we want to move to the next spot.
                if (goToNext)
                {
                    // LoadCurrentIndTrialAnswer raises PercentIndependentValue itself, so the
                    // return skips the second raise below.
                    CurrentTrial++;

                    await LoadCurrentIndTrialAnswer();
                    return;
                }

                // Without advancing, the percentage still changes after a selection or
                // deselection, so it is announced here.
                OnPropertyChanged(nameof(PercentIndependentValue));
            });
        }
    }

    public ICommand PercentIndependentEyeTappedCommand
    {
        get
        {
            return percentIndependentEyeTappedCommand ??= new CanExecuteCommand<TrialPrompt>(itemBeingSelected =>
            {
                // The IsExpandedView setter also announces this command; the new state is sent to
                // tracking under the view model and command names.
                IsExpandedView = !IsExpandedView;
                TrackTrialEyeTappedCommand($"{nameof(PercentIndependentTrialViewModel)}.{nameof(PercentIndependentEyeTappedCommand)}", IsExpandedView);
            });
        }
    }
}
