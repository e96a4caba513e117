using Bramenex.Api.Client.Proxies;
using CyriLio.Interfaces;
using ElteFen.Core.Interfaces;
using ElteFen.Core.Models.AbcData;

namespace CyriLio.Managers
{
    /// <summary>
    /// Loads a session's data set from the backend into the local database, and answers the
    /// session's targets and ABC templates from there.
    /// </summary>
    public class SessionManager : ISessionManager
    {
        private readonly IDatabaseProxy _databaseProxy;
        private readonly SessionProxy _sessionProxy;
        private readonly IUserManager _userManager;

        public SessionManager(IDatabaseProxy databaseProxy, SessionProxy sessionProxy, IUserManager userManager)
        {
            _databaseProxy = databaseProxy;
            _sessionProxy = sessionProxy;
            _userManager = userManager;
        }

        public async Task LoadSessionAsync(int sessionId)
        {
            var dataSet = new SessionDataset
            {
                SessionId = sessionId,
                Info = await _sessionProxy.GetSessionInfoAsync(sessionId),
                Data = await _sessionProxy.GetSessionBundleLoadItemsAsync(sessionId),
                ItemDetails = await _sessionProxy.GetSessionBundleLoadItemDetailsAsync(sessionId)
            };

            await new SessionDataSetMapper().MapDataSet(dataSet, _userManager.CurrentUser.Id, _databaseProxy, _sessionProxy);
        }

        /// <summary>The session's targets that are taken as trials (inline or pinned), in session order.</summary>
        public async Task<IEnumerable<BundleItemModel>> GetTrialBundleItems(int sessionId) =>
            (await _databaseProxy.WhereAsync<BundleItemModel>(i => i.SessionId == sessionId
                && (i.SessionType == SessionTrialType.Inline || i.SessionType == SessionTrialType.Pinned)))
            .OrderBy(i => i.SortOrder).ToList();

        public Task<IEnumerable<SessionItemAbcTemplateModel>> GetAbcDataTemplateMapsForSession(int sessionId) =>
            _databaseProxy.WhereAsync<SessionItemAbcTemplateModel>(i => i.SessionId == sessionId);
    }
}
