/*
 * Declares reading, creating or toggling, and deleting a session's timer records. Toggling takes
 * the device location, which may be null, and the trial timer manager.
 */
using ElteFen.Core.Models;
using Xamarin.Essentials;

namespace CyriLio.Interfaces;

public interface ISessionTimerManager
{
    Task<List<SessionTimerModel>> GetSessionTimers(int sessionId);
    Task<SessionTimerModel> GetMostRecentSessionTimer(int sessionId);
    Task CreateOrToggleSessionTimer(int sessionId, bool isActive, Location location, ITrialTimerManager trialTimerManager);
    Task DeleteSessionTimers(int sessionId);
}
