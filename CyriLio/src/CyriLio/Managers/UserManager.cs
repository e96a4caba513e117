/*
 * Caches the backend's current user in CurrentUser. LoadCurrentUserAsync asks the backend on every
 * call and overwrites the cache.
 */
using Bramenex.Api.Client.Models;
using Bramenex.Api.Client.Proxies;
using CyriLio.Interfaces;
using ElteFen.Core.Models;

namespace CyriLio.Managers
{
    /// <summary>
    /// The signed-in user is the one the backend returns for the app's API key.
    /// </summary>
    public class UserManager : IUserManager
    {
        private readonly UserProxy _userProxy;

        public UserManager(UserProxy userProxy)
        {
            _userProxy = userProxy;
        }

        public UserInfo CurrentUser { get; private set; }

        public async Task<UserInfo> LoadCurrentUserAsync() => CurrentUser = await _userProxy.GetCurrentUserAsync();

        public async Task<ContactModel> GetCurrentUserContactModelAsync()
        {
            // Uses the cached user when there is one and loads it otherwise, so the contact model
            // can be built before any other load.
            var user = CurrentUser ?? await LoadCurrentUserAsync();
            // Only the id is filled in, and it is the user's ContactId, not the user id.
            return new ContactModel { Id = user.ContactId };
        }

        public Task<IEnumerable<ProviderInfo>> GetProvidersAsync() => _userProxy.GetProvidersAsync();
    }
}
