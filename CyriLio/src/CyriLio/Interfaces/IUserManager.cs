using Bramenex.Api.Client.Models;
using ElteFen.Core.Models;

namespace CyriLio.Interfaces;

public interface IUserManager
{
    /// <summary>The user the backend returns for the API key; null until LoadCurrentUserAsync ran.</summary>
    UserInfo CurrentUser { get; }
    Task<UserInfo> LoadCurrentUserAsync();
    Task<ContactModel> GetCurrentUserContactModelAsync();
    /// <summary>The providers who can sign session notes.</summary>
    Task<IEnumerable<ProviderInfo>> GetProvidersAsync();
}
