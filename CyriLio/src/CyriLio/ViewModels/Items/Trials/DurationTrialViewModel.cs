/*
 * Duration trial card: it inherits the second counter and, whenever the timer is toggled, saves
 * the timer first and then the trial response.
 */
using ElteFen.Core.Models.SessionDataSet;

namespace CyriLio.ViewModels.Items.Trials
{
    public class DurationTrialViewModel : BaseTimeTrialViewModel
    {
        public DurationTrialViewModel(BundleItemModel bundle, ViewModelBase parentVm) : base(bundle, parentVm)
        {
        }

        protected override async System.Threading.Tasks.Task SaveTimer()
        {
            await base.SaveTimer();
            
            // save duration trial data
            await _trialManager.SaveTrialResponse(this);
        }
    }
}
