/*
 * Holds a rating-scale trial's chosen value. The selection command parses the incoming string to
 * an int, stores it in SelectedScaleValue and saves the response through the trial manager, unless
 * the user declines the active-timer prompt.
 */
namespace CyriLio.ViewModels.Items.Trials;
using Command = Xamarin.Forms.Command;
using ICommand = System.Windows.Input.ICommand;

public class RateScaleTrialViewModel : BaseTrialViewModel
{
    private int? scaleValue;

    public RateScaleTrialViewModel(BundleItemModel bundle, ViewModelBase parentVm)
        : base(bundle, parentVm)
    {
    }

    public int? SelectedScaleValue
    {
        get => scaleValue;
        set
        {
            if (Equals(SelectedScaleValue, value))
                return;

            scaleValue = value;
            OnPropertyChanged();
        }
    }

    private ICommand ratingScaleSelectionChangedCommand;

    public ICommand RatingScaleSelectionChangedCommand
    {
        get
        {
            return ratingScaleSelectionChangedCommand ??= new Xamarin.Forms.Command<string>(async val =>
            {
                //ScaleValue comes in like this "#[whitespace]".  We need it as an int, so parse the whitespace out.
                if (await UserDeclinedPromptForActiveTimer())
                    return;

                var ratedValue = 0;
                // int.TryParse accepts surrounding whitespace; when parsing fails it leaves 0, so
                // an unreadable value is saved as 0.
                int.TryParse(val, out ratedValue);

                SelectedScaleValue = ratedValue;

                await _trialManager.SaveTrialResponse(this);
            });
        }
    }
}
