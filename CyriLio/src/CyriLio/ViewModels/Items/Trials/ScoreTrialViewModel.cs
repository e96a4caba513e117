/*
 * Holds the state behind a score trial: a typed score, edited in a mode that is switched on and
 * off, plus a list of prompts that are each marked positive, negative or unset. Each command on
 * the prompts or the score first awaits UserDeclinedPromptForActiveTimer and stops if it returns
 * true. Changes that count as an answer then pass the whole view model to
 * _trialManager.SaveTrialResponse. Setters notify only on a real change, and they also announce
 * the computed properties that read them, so bindings on ModifyScoreImage, HasPrompts and the
 * visibility command stay in step.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using CyriLio.Controls;
using CyriLio.Helpers;
using CyriLio.Models.Trials;
using ElteFen.Core.Models.SessionDataSet;
using Xamarin.Forms;

namespace CyriLio.ViewModels.Items.Trials
{
    public class ScoreTrialViewModel : BaseTrialViewModel
    {
        private string _scoreValue;
        private bool _canEditScoreValue;
        private ObservableCollection<TrialPrompt> _scoreTrialPrompts = new ObservableCollection<TrialPrompt>();
        private ICommand _modifyScoreTrialCommand;
        private ICommand _positiveSelectedForPromptCommand;
        private ICommand _negativeSelectedForPromptCommand;
        private ICommand _toggleScorePromptsVisibilityCommand;
        private bool _scorePromptsAreVisible;

        public ScoreTrialViewModel(BundleItemModel bundle, ViewModelBase parentVm) : base(bundle, parentVm)
        {
        }

        public string ScoreValue
        {
            get { return _scoreValue; }
            set
            {
                // Ordinal comparison treats only an exact character match as unchanged, so "5" to
                // "5 " still raises a notification.
                if (string.Equals(_scoreValue, value, StringComparison.Ordinal))
                    return;

                _scoreValue = value;
                OnPropertyChanged();
            }
        }

        public bool CanEditScoreValue
        {
            get { return _canEditScoreValue; }
            set
            {
                if (_canEditScoreValue == value)
                    return;

                _canEditScoreValue = value;
                // ModifyScoreImage is computed from this flag and has no setter, so it must be
                // announced here for its binding to refresh.
                OnPropertyChanged("ModifyScoreImage");
                OnPropertyChanged();
            }
        }

        public string ModifyScoreImage
        {
            get
            {
                // Read-only mode yields the first character code and edit mode the second; the
                // value is shown by the bound view rather than read as text.
                if (!CanEditScoreValue)
                    return "\uF303";

                return "\uF00C";
            }
        }

        public ObservableCollection<TrialPrompt> ScoreTrialPrompts
        {
            get => _scoreTrialPrompts;
            set
            {
                if (Equals(ScoreTrialPrompts, value))
                    return;
                _scoreTrialPrompts = value;
                // HasPrompts is re-announced only when the collection is replaced; items added to
                // the same collection do not raise it. The collection must stay non-null because
                // HasPrompts calls Any on it.
                OnPropertyChanged("HasPrompts");
                OnPropertyChanged();
            }
        }

        public bool HasPrompts => ScoreTrialPrompts.Any();

        public bool ScorePromptsAreVisible
        {
            get => _scorePromptsAreVisible;
            set
            {
                if (_scorePromptsAreVisible == value)
                    return;
                
                _scorePromptsAreVisible = value;
                OnPropertyChanged("ToggleScorePromptsVisibilityCommand");
                OnPropertyChanged();
            }
        }

        public ICommand ModifyScoreTrialCommand
        {
            get
            {
                return _modifyScoreTrialCommand ?? (_modifyScoreTrialCommand = new CanExecuteCommand(async view =>
                {
                    if (await UserDeclinedPromptForActiveTimer())
                        return;

                    // The flag is flipped before saving, so the save on leaving edit mode sees
                    // CanEditScoreValue already false; entering edit mode saves nothing.
                    CanEditScoreValue = !CanEditScoreValue;

                    if (!CanEditScoreValue)
                        await _trialManager.SaveTrialResponse(this);

                    // The parameter is the tapped view; for any other type or null the focus
                    // handling is skipped, while the toggle and save still happen.
                    var entry = view as Entry;
                    if (entry != null)
                    {
                        if (CanEditScoreValue && !entry.IsFocused) // Don't want to pull focus away from an already focused element
                        {
                            entry.Focus();
                            // Places the cursor after the last character, e.g. text "42" gives
                            // position 2 and null text gives 0.
                            entry.CursorPosition = entry.Text?.Length ?? 0;
                        }
                        else if (!CanEditScoreValue && entry.IsFocused)
                        {
                            entry.Unfocus();
                        }
                    }
                }));
            }
        }

        public ICommand PositiveSelectedForPromptCommand
        {
            get
            {
                return _positiveSelectedForPromptCommand ?? (_positiveSelectedForPromptCommand = new Command<TrialPrompt>(async prompt =>
                {
                    if (await UserDeclinedPromptForActiveTimer())
                        return;

                    // Three-state toggle: true becomes null, while null or false becomes true, so
                    // tapping positive twice clears the mark.
                    if (prompt.IsPositive != null && prompt.IsPositive == true)
                        prompt.IsPositive = null;
                    else
                        prompt.IsPositive = true;

                    // Saved after every tap, including one that clears the mark back to null.
                    await _trialManager.SaveTrialResponse(this);
                }));
            }
        }

        public ICommand NegativeSelectedForPromptCommand
        {
            get
            {
                return _negativeSelectedForPromptCommand ?? (_negativeSelectedForPromptCommand = new Command<TrialPrompt>(async prompt =>
                 {
                     if (await UserDeclinedPromptForActiveTimer())
                         return;

                     // Mirror of the positive case: false becomes null, and null or true becomes
                     // false.
                     if (prompt.IsPositive != null && prompt.IsPositive == false)
                         prompt.IsPositive = null;
                     else
                         prompt.IsPositive = false;

                     await _trialManager.SaveTrialResponse(this);
                 }));
            }
        }

        /// <summary>
        /// Only flips the visibility flag; it neither awaits the timer prompt nor saves.
        /// </summary>
        public ICommand ToggleScorePromptsVisibilityCommand => _toggleScorePromptsVisibilityCommand ?? (_toggleScorePromptsVisibilityCommand = new CanExecuteCommand(() =>
        {
            ScorePromptsAreVisible = !ScorePromptsAreVisible;
        }));
    }
}
