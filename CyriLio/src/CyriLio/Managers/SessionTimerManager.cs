/*
 * Keeps per-user timing records for learning sessions in a local database and reports each start
 * or stop to the server. Every query is filtered by the current user's id, so one user never sees
 * another's timers. Starting or stopping reuses the session's open timer (one with no End) if
 * there is one, stamps it with the UTC time, moves the linked trial timers to match, saves it
 * locally, then sends the Start or Stop command.
 */
using Bramenex.Api.Client.Enums;
using Bramenex.Api.Client.Proxies;
using CyriLio.Interfaces;
using ElteFen.Core.Interfaces;
using ElteFen.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace CyriLio.Managers
{
    public class SessionTimerManager : ISessionTimerManager
    {
        private readonly IDatabaseProxy _databaseProxy;
        private readonly SessionProxy _sessionProxy;
        private readonly IUserManager _userManager;

        public SessionTimerManager(IDatabaseProxy databaseProxy, SessionProxy sessionProxy, IUserManager userManager)
        {
            _databaseProxy = databaseProxy;
            _sessionProxy = sessionProxy;
            _userManager = userManager;
        }

        /// <summary>
        /// Returns this user's timers for the session ordered by Start, oldest first, or an empty
        /// list when there are none.
        /// </summary>
        public async Task<List<SessionTimerModel>> GetSessionTimers(int sessionId)
        {
            var userId = _userManager.CurrentUser.Id;

            var sessionTimers = await _databaseProxy.WhereAsync<SessionTimerModel>(t => t.SessionId == sessionId && t.UserId == userId);

            return sessionTimers.OrderBy(t => t.Start).ToList();
        }

        /// <summary>
        /// Sorts by Start descending and takes the first, so the newest timer is returned, or null
        /// when none exist.
        /// </summary>
        public async Task<SessionTimerModel> GetMostRecentSessionTimer(int sessionId)
        {
            var userId = _userManager.CurrentUser.Id;

            var sessionTimers = await _databaseProxy.WhereAsync<SessionTimerModel>(t => t.SessionId == sessionId && t.UserId == userId);

            return sessionTimers.OrderByDescending(t => t.Start).FirstOrDefault();
        }

        public async Task CreateOrToggleSessionTimer(int sessionId, bool isActive, Location location, ITrialTimerManager trialTimerManager)
        {
            var userId = _userManager.CurrentUser.Id;
            var openSessionTimer = await _databaseProxy.FirstOrDefaultAsync<SessionTimerModel>(i => i.SessionId == sessionId && i.UserId == userId && i.End == null);

            // Reusing the open timer keeps a session from getting a second open record for the
            // same user.
            SessionTimerModel sessionTimer = openSessionTimer ?? new SessionTimerModel { SessionId = sessionId, UserId = userId };

            if (isActive)
            {
                // Starting while a timer is already open overwrites its Start instead of adding a
                // record.
                sessionTimer.Start = DateTime.UtcNow;

                await trialTimerManager.StartSyncedTrialTimers(sessionTimer.SessionId, sessionTimer.Start);
            }
            else
            {
                sessionTimer.End = DateTime.UtcNow;

                // End was assigned on the line above, so .Value always has a value here.
                await trialTimerManager.EndTrialTimers(sessionTimer.SessionId, sessionTimer.End.Value);
            }

            // The local save comes before the server call, so the record is stored even if the
            // call throws.
            await _databaseProxy.SaveAsync(sessionTimer);

            var timeCommand = isActive 
                ? LearnSessionTimeCommand.Start 
                : LearnSessionTimeCommand.Stop;

            // With a null location, latitude and longitude are sent as null.
            await _sessionProxy.SetSessionTimeAsync(sessionId, timeCommand, sessionTimer.Start,
                sessionTimer.End, location?.Latitude, location?.Longitude);
        }

        public async Task DeleteSessionTimers(int sessionId)
        {
            var userId = _userManager.CurrentUser.Id;

            // Removes every timer for this session and user, whether open or closed.
            await _databaseProxy.DeleteWhereAsync<SessionTimerModel>(i => i.SessionId == sessionId && i.UserId == userId);
        }
    }
}
