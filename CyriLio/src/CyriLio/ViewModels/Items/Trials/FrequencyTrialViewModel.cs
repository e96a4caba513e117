/*
 * Frequency trial card that counts occurrences. Its two commands raise or lower FrequencyScore by
 * one and save the response through the trial manager after each change. Both first pass the
 * session-timer prompt, so a tap that declines it changes nothing.
 */
using System.Windows.Input;
using CyriLio.Helpers;
using ElteFen.Core.Models.SessionDataSet;

namespace CyriLio.ViewModels.Items.Trials
{
    public class FrequencyTrialViewModel : BaseTrialViewModel
    {
        private int _frequencyScore;
        public int FrequencyScore
        {
            get => _frequencyScore;
            set
            {
                if (_frequencyScore == value)
                {
                    return;
                }

                _frequencyScore = value;
                OnPropertyChanged(nameof(FrequencyScore));
            }
        }

        public FrequencyTrialViewModel(BundleItemModel bundle, ViewModelBase parentVm) : base(bundle, parentVm)
        {
        }

        private ICommand increaseFrequencyValueCommand;
        public ICommand IncreaseFrequencyValueCommand => increaseFrequencyValueCommand ??= new CanExecuteCommand(async () =>
        {
            if (await UserDeclinedPromptForActiveTimer())
            {
                return;
            }
            
            // increment raw Score value
            FrequencyScore++;
            
            // save trial data
            await _trialManager.SaveTrialResponse(this);
        });

        private ICommand decreaseFrequencyValueCommand;
        public ICommand DecreaseFrequencyValueCommand => decreaseFrequencyValueCommand ??= new CanExecuteCommand(async () =>
        {
            if (await UserDeclinedPromptForActiveTimer())
            {
                return;
            }
            
            // The score never goes below zero: at 1 a tap saves 0, at 0 it returns without saving.
            // The prompt runs before this check, so it can still appear at zero.
            if (FrequencyScore <= 0)
            {
                return;
            }
            
            // decrement raw Score value
            FrequencyScore--;
            
            // save trial data
            await _trialManager.SaveTrialResponse(this);
        });
    }
}
