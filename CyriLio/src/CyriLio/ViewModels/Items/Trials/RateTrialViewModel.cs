/*
 * Counts a rate trial with a counter that the decrease command keeps from going below zero. The
 * increase and decrease commands each change RateValue by one and save the response through the
 * trial manager, building on the timed-trial base class.
 */
namespace CyriLio.ViewModels.Items.Trials;
using CanExecuteCommand = Helpers.CanExecuteCommand;
using ICommand = System.Windows.Input.ICommand;

public class RateTrialViewModel : BaseTimeTrialViewModel
{
    private int rateValue;
    private ICommand increaseRateValueCommand;
    private ICommand decreaseRateValueCommand;

    public RateTrialViewModel(BundleItemModel bundle, ViewModelBase parentVm)
        : base(bundle, parentVm)
    {
    }

    public int RateValue
    {
        get => rateValue;
        set
        {
            if (rateValue == value)
                return;

            rateValue = value;
            OnPropertyChanged();
        }
    }

    public ICommand IncreaseRateValueCommand
    {
        get
        {
            return increaseRateValueCommand ??= new CanExecuteCommand(async () =>
            {
                // Declining the active-timer prompt leaves the count unchanged and saves nothing.
                if (await UserDeclinedPromptForActiveTimer())
                    return;

                RateValue++;
                await _trialManager.SaveTrialResponse(this);
            });
        }
    }

    public ICommand DecreaseRateValueCommand
    {
        get
        {
            return decreaseRateValueCommand ??= new CanExecuteCommand(async () =>
            {
                if (await UserDeclinedPromptForActiveTimer())
                    return;

                // Decrease stops at 0 and skips the save, so this command never takes the count
                // negative; increase has no limit here.
                if (RateValue <= 0)
                    return;

                RateValue--;
                await _trialManager.SaveTrialResponse(this);
            });
        }
    }
}
