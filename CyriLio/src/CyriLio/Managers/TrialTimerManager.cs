/*
 * Stores per-item TrialTimerModel records in the local database. Each method reads CurrentUser.Id,
 * so the user must be loaded before any call. Starting creates a timer only for synced items that
 * have no active timer; ending stamps End and TimeStamp on the active timers and saves them back.
 */
using CyriLio.Interfaces;
using ElteFen.Core.Interfaces;
using ElteFen.Core.Models.SessionTrialItems;

namespace CyriLio.Managers
{
    /// <summary>
    /// Keeps the cards' own timers in step with the session timer: items synced with the main
    /// timer start with it, and every running card timer stops with it.
    /// </summary>
    public class TrialTimerManager : ITrialTimerManager
    {
        private readonly IDatabaseProxy _databaseProxy;
        private readonly IUserManager _userManager;

        public TrialTimerManager(IDatabaseProxy databaseProxy, IUserManager userManager)
        {
            _databaseProxy = databaseProxy;
            _userManager = userManager;
        }

        public async Task StartSyncedTrialTimers(int sessionId, DateTime start)
        {
            var userId = _userManager.CurrentUser.Id;
            var syncedItems = await _databaseProxy.WhereAsync<BundleItemModel>(i => i.SessionId == sessionId && i.SyncWithMainTimer);
            // Collects the item ids that already have an active timer, so starting twice does not
            // open a second record for an item. For example, with items 5 and 7 synced and 5
            // already running, only 7 gets a new timer.
            var running = (await GetTimers(sessionId, userId)).Where(t => t.IsActive).Select(t => t.BundleItemId).ToList();

            foreach (var item in syncedItems.Where(i => !running.Contains(i.Id)))
            {
                // Start and TimeStamp both take the session start, so synced card timers begin
                // exactly with the main timer.
                await _databaseProxy.SaveAsync(new TrialTimerModel { SessionId = sessionId, BundleItemId = item.Id, UserId = userId, Start = start, TimeStamp = start });
            }
        }

        /// <summary>Ends the running timers of the session, or of its one item.</summary>
        public async Task EndTrialTimers(int sessionId, DateTime end, int? bundleItemId = null)
        {
            var userId = _userManager.CurrentUser.Id;

            // A null bundleItemId ends every active timer this user has in the session; a value
            // ends only that item's timers.
            foreach (var timer in (await GetTimers(sessionId, userId)).Where(t => t.IsActive && (bundleItemId == null || t.BundleItemId == bundleItemId)))
            {
                timer.End = end;
                timer.TimeStamp = end;
                await _databaseProxy.SaveAsync(timer);
            }
        }

        public async Task<IEnumerable<TrialTimerModel>> GetTrialTimersForSession(int sessionId, int bundleItemId)
        {
            var userId = _userManager.CurrentUser.Id;
            return await _databaseProxy.WhereAsync<TrialTimerModel>(t => t.SessionId == sessionId && t.BundleItemId == bundleItemId && t.UserId == userId);
        }

        private Task<IEnumerable<TrialTimerModel>> GetTimers(int sessionId, int userId) =>
            _databaseProxy.WhereAsync<TrialTimerModel>(t => t.SessionId == sessionId && t.UserId == userId);
    }
}
