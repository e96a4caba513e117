using CyriLio.Interfaces;
using FreshMvvm;
using Xamarin.Essentials;

namespace CyriLio.Helpers;

public static class SessionTimerHelper
{
    /// <summary>
    /// Starts (isActive) or stops the session timer at the device's last known location, null when
    /// none can be had. Returns false, after showing the error, when the timer could not be changed.
    /// </summary>
    public static async Task<bool> ToggleTimer(IPageModelCoreMethods coreMethods, IDialogHelper dialogHelper, ISessionTimerManager sessionTimerManager,
        ITrialTimerManager trialTimerManager, ITrialManager trialManager, int sessionId, bool isActive)
    {
        dialogHelper.ShowDialog("Loading");
        try
        {
            var location = await GetLastKnownLocation();
            await sessionTimerManager.CreateOrToggleSessionTimer(sessionId, isActive, location, trialTimerManager);
            dialogHelper.HideDialog();
            return true;
        }
        catch (Exception ex)
        {
            dialogHelper.HideDialog();
            await coreMethods.DisplayAlert(Resource.Error, ex.Message, "OK");
            return false;
        }
    }

    /// <summary>The device's last known location; null when none can be had.</summary>
    public static async Task<Location> GetLastKnownLocation()
    {
        try
        {
            return await Geolocation.GetLastKnownLocationAsync();
        }
        catch (Exception)
        {
            // No permission, no location service, or a platform without one.
            return null;
        }
    }
}
