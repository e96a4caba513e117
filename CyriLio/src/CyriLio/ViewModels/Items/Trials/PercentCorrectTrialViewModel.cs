/*
 * Drives a trial screen that steps through numbered trials, where each trial holds an answer whose
 * prompts the user marks positive or negative, and reports the share of answered trials that were
 * correct. LoadCurrentTrialAnswer creates an answer the first time a trial number is visited and
 * stores it in PercentCompleteAnswers. Each answer is built from prompt choices that are fetched
 * once from the trial manager. The navigation and response commands change CurrentTrial and then
 * call LoadCurrentTrialAnswer, while the prompt commands change a prompt and then save through the
 * trial manager. Reading PercentCorrectCompleteValue also recomputes ProgressBarWidth, so its
 * change notification is raised after each load and whenever the maximum or the answer collection
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CyriLio.Helpers;
using CyriLio.Models.Trials;
using CyriLio.Resources;
using ElteFen.Core.Models.SessionDataSet;
using Xamarin.Forms;

namespace CyriLio.ViewModels.Items.Trials
{
    public class PercentCorrectTrialViewModel : BaseTrialViewModel
    {
        public PercentCorrectTrialViewModel(BundleItemModel bundle, ViewModelBase parentVm) : base(bundle, parentVm)
        {
            // bundle.Trials sets the upper bound: null hides the progress bar, and null or zero
            // leaves NextTrialCommand unbounded and labels the trial with Resource.NoMax.
            MaxTrialCount = bundle.Trials;
        }
        #region Defaulted from TrialPromptViewModel
        private bool _isExpandedView;
        public bool IsExpandedView
        {
            get => _isExpandedView;
            set
            {
                if (_isExpandedView == value) return;

                _isExpandedView = value;

                OnPropertyChanged(nameof(PercentCorrectEyeTappedCommand));
                OnPropertyChanged(nameof(IsExpandedView));
            }
        }

        private bool _promptsAreVisible;
        public bool PromptsAreVisible
        {
            get => _promptsAreVisible;
            set
            {
                if (_promptsAreVisible == value) return;

                _promptsAreVisible = value;
                OnPropertyChanged(nameof(ToggleViewPromptsCommand));
                OnPropertyChanged(nameof(PromptsAreVisible));
            }
        }

        /// <summary>
        /// Trials are numbered from 1, and PreviousTrialCommand never goes below this.
        /// </summary>
        private int _currentTrial = 1;
        private int? _maxTrialCount;
        public int? MaxTrialCount
        {
            get => _maxTrialCount;
            set
            {
                // Equals on two nullable ints compares their values, so setting the same count, or
                // null over null, raises nothing.
                if (Equals(MaxTrialCount, value)) return;

                _maxTrialCount = value;
                // Changing the maximum changes both whether the bar is shown and the bar width
                // that is computed inside PercentCorrectCompleteValue.
                OnPropertyChanged(nameof(ShowProgressBar));
                OnPropertyChanged(nameof(PercentCorrectCompleteValue));
                OnPropertyChanged(nameof(MaxTrialCount));
            }
        }

        /// <summary>
        /// Indicates the progress bar should be visible at the bottom of the trial
        /// It becomes visible if MaxTrialCount is NOT null 
        /// </summary>
        public bool ShowProgressBar => MaxTrialCount.HasValue;

        public int CurrentTrial
        {
            get => _currentTrial;
            set
            {
                if (_currentTrial == value) return;

                _currentTrial = value;
                OnPropertyChanged(nameof(CurrentTrial));
            }
        }

        private PercentCorrectTrialAnswer _currentTrialItem;
        public PercentCorrectTrialAnswer CurrentTrialItem
        {
            get => _currentTrialItem;
            set
            {
                if (Equals(_currentTrialItem, value)) return;

                _currentTrialItem = value;

                // CurrentTrialPrompts is derived from the item, so it is notified together with
                // it.
                OnPropertyChanged(nameof(CurrentTrialPrompts));
                OnPropertyChanged(nameof(CurrentTrialItem));
            }
        }

        private ObservableCollection<PercentCorrectTrialAnswer> _percentCompleteAnswers { get; set; } = new ObservableCollection<PercentCorrectTrialAnswer>();
        public ObservableCollection<PercentCorrectTrialAnswer> PercentCompleteAnswers 
        {
            get => _percentCompleteAnswers;
            set
            {
                if (Equals(PercentCompleteAnswers, value)) return;

                _percentCompleteAnswers = value;

                OnPropertyChanged(nameof(PercentCorrectCompleteValue));
                OnPropertyChanged(nameof(PercentCompleteAnswers));
            }
        }

        public ObservableCollection<PercentCorrectTrialPrompt> CurrentTrialPrompts => CurrentTrialItem?.PromptChoices;

        public decimal PercentCorrectCompleteValue
        {
            get
            {
                var percent = 0.0M;

                // The percent is correct over answered (IsCorrect not null), so 3 correct of 4
                // answered returns 75, whatever the maximum.
                var answeredCount = (decimal)(PercentCompleteAnswers?.Count(i => i.IsCorrect != null) ?? 0);
                var maxTrials = MaxTrialCount ?? 0;

                // This guard avoids dividing by zero when nothing has been answered, and the
                // result then stays 0.
                if(answeredCount > 0)
                    percent = PercentCompleteAnswers.Count(i => i.IsCorrect == true) / answeredCount;

                if (maxTrials > 0)
                {
                    // With 2 answered trials and a maximum of 5 the fraction is 0.4, so on a
                    // screen 400 units wide the bar is 160 wide; with a null or zero maximum the
                    // width keeps its last value.
                    var decCompletePercent = answeredCount / maxTrials;
                    // The bar width is set as a side effect of this getter and changes only when
                    // the getter runs.
                    ProgressBarWidth = Device.Info.ScaledScreenSize.Width * (double)decCompletePercent;
                }

                return percent * 100;
            }
        }

        private double _progressBarWidth;
        public double ProgressBarWidth
        {
            get => _progressBarWidth;
            set
            {
                if (_progressBarWidth == value) return;

                _progressBarWidth = value;
                OnPropertyChanged(nameof(ProgressBarWidth));
            }
        }

        private bool? _hasPrompts;
        public bool? HasPrompts
        {
            get => _hasPrompts;
            set
            {
                if (Equals(HasPrompts, value)) return;

                _hasPrompts = value;
                OnPropertyChanged(nameof(HasPrompts));
            }
        }

        public async Task LoadCurrentTrialAnswer()
        {
            // Only the first visit to a trial number creates its answer; going back to that trial
            // reuses the stored answer along with its marks.
            if (!_percentCompleteAnswers.Any(i => i.TrialNumber == CurrentTrial))
            {
                // The prompt choices are fetched once for this view model and reused for every new
                // trial.
                if (answers == null)
                    answers = (await _trialManager.GetTrialPromptChoices(SessionId, BundleItemId, false)).ToList();

                // CanBeModified is fixed at creation from the session timer state, and TrialMax
                // shows the count only when it is positive.
                var newAnswer = new PercentCorrectTrialAnswer
                {
                    CanBeModified = SessionTimerExists && SessionTimerIsActive,
                    PromptChoices = GetNewTrialAnswers(answers),
                    TrialMax = MaxTrialCount is { } max && max > 0 ? max.ToString() : Resource.NoMax,
                    TrialNumber = CurrentTrial
                };
                // Selecting an answer is routed into ResponseSelectedCommand, which saves the
                // response and moves on.
                newAnswer.AnswerSelected += sender => ResponseSelectedCommand.Execute(sender);

                PercentCompleteAnswers.Add(newAnswer);
            }

            if(PromptsAreVisible)
            {
                CurrentTrialItem = PercentCompleteAnswers?.FirstOrDefault(i => i.TrialNumber == CurrentTrial);
            }
            else
            {
                // When prompts are hidden, the flag is set to true around the item change and then
                // back to false, so PromptsAreVisible and ToggleViewPromptsCommand each notify
                // twice and the view ends in the same state.
                PromptsAreVisible = true;

                CurrentTrialItem = PercentCompleteAnswers?.FirstOrDefault(i => i.TrialNumber == CurrentTrial);

                PromptsAreVisible = false;
            }

            // HasPrompts is set once from the first loaded trial and never checked again; every
            // trial is built from the same cached choices.
            if(!HasPrompts.HasValue)
                HasPrompts = CurrentTrialPrompts.Any();

            // This is raised after every load so that the percentage and the bar width are
            // recomputed.
            OnPropertyChanged(nameof(PercentCorrectCompleteValue));
        }
        #endregion

        #region Commands

        /// <summary>
        /// Holds the cached prompt choices, which stay null until the first load.
        /// </summary>
        private List<TrialPrompt> answers;
        private ICommand _PercentCorrectEyeTappedCommand;
        private ICommand _PreviousTrialCommand;
        private ICommand _NextTrialCommand;
        private ICommand _PositiveSelectedForPromptCommand;
        private ICommand _NegativeSelectedForPromptCommand;
        private ICommand _ResponseSelectedCommand;
        private ICommand _toggleViewPromptsCommand;

        private ObservableCollection<PercentCorrectTrialPrompt> GetNewTrialAnswers(List<TrialPrompt> list)
        {
            // Each call creates new prompt objects, so marks made on one trial do not carry over
            // to another; the result is ordered by SortOrder.
            var listOfAnswers = new List<PercentCorrectTrialPrompt>();

            list.ForEach(i =>
            {
                listOfAnswers.Add(new PercentCorrectTrialPrompt
                {
                    Id = i.Id,
                    Title = i.UserTitle,
                    SortOrder = i.SortOrder
                });
            });

            return new ObservableCollection<PercentCorrectTrialPrompt>(listOfAnswers.OrderBy(i => i.SortOrder));
        }

        public ICommand PercentCorrectEyeTappedCommand =>
            _PercentCorrectEyeTappedCommand ?? (_PercentCorrectEyeTappedCommand = new CanExecuteCommand<TrialPrompt>(itemBeingSelected =>
            {
                // The command parameter is ignored; the command flips the expanded view and
                // reports the new state to TrackTrialEyeTappedCommand.
                IsExpandedView = !IsExpandedView;
                TrackTrialEyeTappedCommand(
                    "PercentCorrectTrialViewModel.PercentCorrectEyeTappedCommand",
                    IsExpandedView
                    );
            }));

        public ICommand PreviousTrialCommand =>
            _PreviousTrialCommand ?? (_PreviousTrialCommand = new CanExecuteCommand(async () =>
            {
                // Every navigation and response command first returns early when
                // UserDeclinedPromptForActiveTimer reports true, leaving all state unchanged.
                if (await UserDeclinedPromptForActiveTimer())
                    return;

                if (CurrentTrial == 1) return;

                --CurrentTrial;
                await LoadCurrentTrialAnswer();
            }));

        public ICommand NextTrialCommand =>
            _NextTrialCommand ?? (_NextTrialCommand = new CanExecuteCommand(async () =>
            {
                if (await UserDeclinedPromptForActiveTimer())
                    return;

                // This is a lifted comparison: with a null maximum, MaxTrialCount > 0 is false, so
                // Next has no upper bound; with a maximum of 3 it stops at trial 3.
                if (MaxTrialCount > 0 && CurrentTrial == MaxTrialCount) return;

                ++CurrentTrial;
                await LoadCurrentTrialAnswer();
            }));

        public ICommand PositiveSelectedForPromptCommand =>
            _PositiveSelectedForPromptCommand ?? (_PositiveSelectedForPromptCommand = new Command<PercentCorrectTrialPrompt>(async prompt =>
            {
                if (await UserDeclinedPromptForActiveTimer())
                    return;

                // The mark is tri-state: tapping positive on a prompt that is already positive
                // clears it to null, and a null or negative prompt becomes true; the whole view
                // model is then saved.
                if (prompt.IsPositive != null && prompt.IsPositive == true)
                    prompt.IsPositive = null;
                else
                    prompt.IsPositive = true;

                await _trialManager.SaveTrialResponse(this);
            }));

        public ICommand NegativeSelectedForPromptCommand =>
            _NegativeSelectedForPromptCommand ?? (_NegativeSelectedForPromptCommand = new Command<PercentCorrectTrialPrompt>(async prompt =>
            {
                if (await UserDeclinedPromptForActiveTimer())
                    return;

                // This mirrors the positive command: tapping negative on a negative prompt clears
                // it, and any other state becomes false.
                if (prompt.IsPositive != null && prompt.IsPositive == false)
                    prompt.IsPositive = null;
                else
                    prompt.IsPositive = false;

                await _trialManager.SaveTrialResponse(this);
            }));

        public ICommand ResponseSelectedCommand =>
            _ResponseSelectedCommand ?? (_ResponseSelectedCommand = new Command<PercentCorrectTrialAnswer>(async answer =>
            {
                if (await UserDeclinedPromptForActiveTimer())
                    return;

                // The answer that raised the event is looked up by trial number, so choosing a
                // stored trial makes it current; if nothing matches, the trial falls back to 1.
                CurrentTrialItem = _percentCompleteAnswers.FirstOrDefault(i => i.TrialNumber == answer.TrialNumber);
                CurrentTrial = CurrentTrialItem?.TrialNumber ?? 1;

                // A non-null IsCorrect marks the trial as answered.
                var completedAllQuestions = CurrentTrialItem?.IsCorrect != null;

                await _trialManager.SaveTrialResponse(this);

                // With a maximum of 3, answering trial 3 stays on that trial and only refreshes
                // the percentage, while answering trial 2 moves to trial 3 and loads it. An
                // unanswered trial, or any trial when there is no positive maximum, moves on to
                // the next trial.
                if (completedAllQuestions &&
                    MaxTrialCount > 0 &&
                    CurrentTrial == MaxTrialCount) OnPropertyChanged(nameof(PercentCorrectCompleteValue));
                else
                {
                    CurrentTrial = CurrentTrial + 1;
                    await LoadCurrentTrialAnswer();
                }
            }));

        public ICommand ToggleViewPromptsCommand =>
            _toggleViewPromptsCommand ??
            (_toggleViewPromptsCommand = new CanExecuteCommand(() => { PromptsAreVisible = !PromptsAreVisible; }));
        #endregion
    }
}
