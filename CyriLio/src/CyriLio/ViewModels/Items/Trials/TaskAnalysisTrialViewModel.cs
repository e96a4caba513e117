/*
 * Drives a task analysis trial, stepping through numbered steps one at a time. CurrentTrial is a
 * 1-based position: it indexes TrialTasks for the step title and picks from TaskAnalysisResponses
 * the answer shown. LoadCurrentTrialAnswer must follow each change of CurrentTrial so that
 * CurrentTrialAnswer and its prompts match. Picking a prompt makes it the single positive choice
 * for that answer, saves through _trialManager, and moves on unless the last step is reached or
 * the pick was cleared. TaskAnalysisValue turns the answers into a percentage and, as a side
 * effect, sizes the progress bar.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using CyriLio.Controls;
using CyriLio.Helpers;
using CyriLio.Models.Trials;
using CyriLio.Resources;
using ElteFen.Core.Models.SessionDataSet;
using Xamarin.Forms;

namespace CyriLio.ViewModels.Items.Trials
{
    public class TaskAnalysisTrialViewModel : BaseTrialViewModel
    {
        /// <summary>
        /// Starts at 1 because CurrentTrial is used 1-based: step n reads TrialTasks[n - 1].
        /// </summary>
        private int _currentTrial = 1;
        private ObservableCollection<TaskAnalysisAnswer> _taskAnalysisResponses = new ObservableCollection<TaskAnalysisAnswer>();
        private TaskAnalysisAnswer _currentTrialAnswer;
        private bool _isExpandedView;
        private double _progressBarWidth;
        private List<TaskAnalysisTask> _trialTasks;
        private int _maxTrialCount;
        private int _focusItemCount;
        private bool _countPromptsAsNegative;
        private ICommand _previousTrialCommand;
        private ICommand _nextTrialCommand;
        private ICommand _responseSelectedCommand;
        private ICommand _taskAnalysisEyeTappedCommand;

        public TaskAnalysisTrialViewModel(BundleItemModel bundle, ViewModelBase parentVm) : base(bundle, parentVm)
        {
        }

        public int CurrentTrial
        {
            get => _currentTrial;
            set
            {
                if (_currentTrial == value)
                    return;
                _currentTrial = value;
                OnPropertyChanged("CurrentTrialText");
                OnPropertyChanged("TrialIsCurrentFocus");
                // The step commands are re-announced so that bindings re-read them whenever the
                // position moves.
                OnPropertyChanged("PreviousTrialCommand");
                OnPropertyChanged("NextTrialCommand");
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A null TrialTasks makes the lifted comparison false, so the text falls back to
        /// Resource.Error. With 3 tasks, CurrentTrial 3 reads index 2, while CurrentTrial 4 also
        /// gives Error.
        /// </summary>
        public string CurrentTrialText => TrialTasks?.Count >= CurrentTrial ? TrialTasks[CurrentTrial - 1].Title : Resource.Error;
        /// <summary>
        /// Same bounds rule: null tasks or an out-of-range position give false, and IsCurrentFocus
        /// must be exactly true.
        /// </summary>
        public bool TrialIsCurrentFocus => TrialTasks?.Count >= CurrentTrial && TrialTasks[CurrentTrial - 1].IsCurrentFocus == true;

        public ObservableCollection<TaskAnalysisAnswer> TaskAnalysisResponses
        {
            get => _taskAnalysisResponses;
            set
            {
                if (Equals(TaskAnalysisResponses, value))
                    return;
                _taskAnalysisResponses = value;
                OnPropertyChanged("TaskAnalysisValue");
                OnPropertyChanged("PreviousTrialCommand");
                OnPropertyChanged("NextTrialCommand");
                OnPropertyChanged();
            }
        }
        
        public TaskAnalysisAnswer CurrentTrialAnswer
        {
            get => _currentTrialAnswer;
            set
            {
                if (Equals(_currentTrialAnswer, value))
                    return;
                _currentTrialAnswer = value;
                OnPropertyChanged("CurrentTrialPrompts"); // bind the normal prompts with the Current answers prompts
                OnPropertyChanged();
            }
        }

        public void LoadCurrentTrialAnswer()
        {
            // Matches by TrialNumber, not by position, and yields null when no answer has that
            // number, which also leaves CurrentTrialPrompts null.
            CurrentTrialAnswer = TaskAnalysisResponses.FirstOrDefault(i => i.TrialNumber == CurrentTrial);
            // Announcing this makes bindings re-read the getter, which also recomputes
            // ProgressBarWidth.
            OnPropertyChanged("TaskAnalysisValue");
        }

        public ObservableCollection<TrialPrompt> CurrentTrialPrompts => CurrentTrialAnswer?.PromptChoices;

        public bool IsExpandedView
        {
            get => _isExpandedView;
            set
            {
                if (_isExpandedView == value)
                    return;

                _isExpandedView = value;

                // The eye command is re-announced along with the flag, so bindings on it are
                // re-read when the view expands or collapses.
                OnPropertyChanged("TaskAnalysisEyeTappedCommand");
                OnPropertyChanged();
            }
        }

        public decimal TaskAnalysisValue
        {
            get
            {
                decimal value = 0;
                // Only responses with a selected prompt count as answered. A null collection gives
                // 0, so the counts below run only when the collection exists.
                decimal answeredSteps = TaskAnalysisResponses?.Count(i => i.SelectedPrompt != null) ?? 0;
                decimal maxTrialCount = MaxTrialCount;

                if (answeredSteps > 0)
                {
                    // With CountPromptsAsNegative set, the numerator counts focus answers whose
                    // choice is the Ind prompting item; otherwise it counts focus answers whose
                    // choice is anything but the Err or Nr items. For example, four focus answers
                    // chosen as Ind, Ind, Err and some other prompt give 2 in the first mode and 3
                    // in the second.
                    int focusIndCues = CountPromptsAsNegative
                        ? TaskAnalysisResponses.Count(i => i.SelectedPrompt?.IsCurrentFocus == true && i.SelectedPrompt?.Id == TrialPrompt.IndPromptingItem.Id)
                        : TaskAnalysisResponses.Count(i => i.SelectedPrompt?.IsCurrentFocus == true && i.SelectedPrompt?.Id != TrialPrompt.ErrPromptingItem.Id && i.SelectedPrompt.Id != TrialPrompt.NrPromptingItem.Id);
                    // The denominator is recomputed here from the responses, and the
                    // FocusItemCount property is not read. With no focus answers the value stays
                    // 0, so there is no division by zero.
                    int focusItemCount = TaskAnalysisResponses.Count(i => i.SelectedPrompt?.IsCurrentFocus == true);
                    if (focusItemCount > 0)
                        value = (decimal)focusIndCues / focusItemCount;
                }

                if (maxTrialCount > 0)
                {
                    // The width is the screen width scaled by answered steps over MaxTrialCount,
                    // e.g. 3 of 12 on a screen 400 wide gives 100. The getter therefore writes
                    // ProgressBarWidth each time it is read, and a MaxTrialCount of 0 leaves the
                    // old width in place.
                    decimal currentPercent = answeredSteps / maxTrialCount;
                    ProgressBarWidth = (Device.Info.ScaledScreenSize.Width * (double)currentPercent);
                }

                // Returned as a percentage, e.g. 3 of 4 gives 75.
                return value * 100;
            }
        }

        public double ProgressBarWidth
        {
            get => _progressBarWidth;
            set
            {
                if (_progressBarWidth == value)
                    return;

                _progressBarWidth = value;
                OnPropertyChanged();
            }
        }

        public List<TaskAnalysisTask> TrialTasks
        {
            get => _trialTasks;
            set
            {
                if (Equals(TrialTasks, value))
                    return;

                _trialTasks = value;
                OnPropertyChanged("CurrentTrialText");
                OnPropertyChanged("TrialIsCurrentFocus");
                OnPropertyChanged();
            }
        }

        public int MaxTrialCount
        {
            get => _maxTrialCount;
            set
            {
                if (_maxTrialCount == value)
                    return;

                _maxTrialCount = value;
                // Announcing TaskAnalysisValue also re-runs the progress bar width, because that
                // width is set from its getter.
                OnPropertyChanged("TaskAnalysisValue");
                OnPropertyChanged("NextTrialCommand");
                OnPropertyChanged();
            }
        }

        public int FocusItemCount
        {
            get => _focusItemCount;
            set
            {
                if (_focusItemCount == value)
                    return;

                _focusItemCount = value;
                OnPropertyChanged();
            }
        }

        public bool CountPromptsAsNegative
        {
            get => _countPromptsAsNegative;
            set
            {
                if (_countPromptsAsNegative == value)
                    return;

                _countPromptsAsNegative = value;
                OnPropertyChanged("TaskAnalysisValue");
                OnPropertyChanged();
            }
        }

        public ICommand PreviousTrialCommand
        {
            get
            {
                return _previousTrialCommand ?? (_previousTrialCommand = new CanExecuteCommand(() =>
                {
                    // Stops at the first step, so CurrentTrial never drops below 1.
                    if (CurrentTrial == 1)
                        return;

                    CurrentTrial--;
                    LoadCurrentTrialAnswer();
                }));
            }
        }

        public ICommand NextTrialCommand
        {
            get
            {
                return _nextTrialCommand ?? (_nextTrialCommand = new CanExecuteCommand(() =>
                {
                    // Stops at MaxTrialCount, so the position never moves past the last step.
                    if (CurrentTrial >= MaxTrialCount)
                        return;

                    CurrentTrial++;
                    LoadCurrentTrialAnswer();
                }));
            }
        }

        public ICommand ResponseSelectedCommand
        {
            get
            {
                return _responseSelectedCommand ?? (_responseSelectedCommand = new Command<TrialPrompt>(async itemBeingSelected =>
                {
                    if (await UserDeclinedPromptForActiveTimer())
                        return;

                    // Decided before anything changes: the command advances only when the position
                    // is before the last step, e.g. CurrentTrial 5 of 5 stays put.
                    bool gotoNextTrial = CurrentTrial < MaxTrialCount;

                    // A prompt may belong to a step other than the one shown. Its answer then
                    // becomes current for this tap while CurrentTrial is left unchanged, so any
                    // advance still counts from CurrentTrial. CurrentTrialAnswer must be non-null
                    // on entry, because it is read here before being reassigned.
                    if (CurrentTrialAnswer.TrialNumber != itemBeingSelected.TrialNumber)
                    {
                        CurrentTrialAnswer = TaskAnalysisResponses.FirstOrDefault(i => i.TrialNumber == itemBeingSelected.TrialNumber);
                    }


                    if (CurrentTrialAnswer.SelectedPrompt?.Id == itemBeingSelected?.Id)
                    {
                        // Clicked the already selected item, toggle it from selected to unselected
                        gotoNextTrial = false;
                        itemBeingSelected.IsPositive = null;
                    }
                    else
                    {
                        // Clears whichever prompt was positive, so that at most one prompt per
                        // answer is true after the tap.
                        var previouslySelected =
                            CurrentTrialAnswer.PromptChoices.FirstOrDefault(i => i.IsPositive.HasValue && i.IsPositive.Value);
                        if (previouslySelected != null)
                            previouslySelected.IsPositive = null; // remove the positive reponse

                        itemBeingSelected.IsPositive = true;
                    }

                    // Runs once the flags are final, so the picker reflects either the new choice
                    // or the cleared one before the save.
                    CurrentTrialAnswer.UpdatePickerUI();

                    // save it
                    await _trialManager.SaveTrialResponse(this);

                    // goto next if we need to
                    if (gotoNextTrial)
                    {
                        // LoadCurrentTrialAnswer already announces TaskAnalysisValue, so the
                        // return avoids a second notification.
                        CurrentTrial++;
                        LoadCurrentTrialAnswer();
                        return;
                    }

                    // to get score % changes without going next
                    OnPropertyChanged("TaskAnalysisValue");
                }));
            }
        }

        public ICommand TaskAnalysisEyeTappedCommand
        {
            get
            {
                // The prompt parameter is ignored; a tap only flips the expanded view and passes
                // the command name and the new state to TrackTrialEyeTappedCommand.
                return _taskAnalysisEyeTappedCommand ?? (_taskAnalysisEyeTappedCommand = new CanExecuteCommand<TrialPrompt>(itemBeingSelected =>
                {
                    IsExpandedView = !IsExpandedView;
                    TrackTrialEyeTappedCommand("TaskAnalysisTrialViewModel.TaskAnalysisEyeTappedCommand",
                        IsExpandedView);
                }));
            }
        }
    }
}
