/*
 * Declares starting and ending the per-item trial timers of a session, and reading one item's
 * timers.
 */
using ElteFen.Core.Models.SessionTrialItems;

namespace CyriLio.Interfaces;

public interface ITrialTimerManager
{
    Task StartSyncedTrialTimers(int sessionId, DateTime start);
    Task EndTrialTimers(int sessionId, DateTime end, int? bundleItemId = null);
    Task<IEnumerable<TrialTimerModel>> GetTrialTimersForSession(int sessionId, int bundleItemId);
}
