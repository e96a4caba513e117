using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Bramenex.Api.Client.Models;

namespace Bramenex.Api.Client.Proxies;

/// <summary>
/// The user the API key belongs to, and the providers who can sign session notes.
/// </summary>
public class UserProxy : ProxyBase
{
    public UserProxy(string baseAddress, string apiKey, HttpMessageHandler handler = null)
        : base(baseAddress, apiKey, handler)
    {
    }

    public virtual Task<UserInfo> GetCurrentUserAsync() => GetAsync<UserInfo>("users/me");

    public virtual Task<IEnumerable<ProviderInfo>> GetProvidersAsync() => GetAsync<IEnumerable<ProviderInfo>>("providers");
}
