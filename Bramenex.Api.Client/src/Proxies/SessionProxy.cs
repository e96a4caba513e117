/*
 * Gives the app typed calls to the backend's session endpoints. The read methods fetch a session's
 * info, data settings, item details, an item's file, combined graphs and ABC templates; the write
 * methods store graphed values, report timer starts and stops, and add item comments. Each method
 * builds a path from the session id (and the item id where needed) and goes through the base
 * class's GetAsync or SendAsync, so every call carries the API key and throws HttpRequestException
 * on a non-2xx answer. Query lists of ids are built by IdList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Bramenex.Api.Client.Enums;
using Bramenex.Api.Client.Models;
using Bramenex.Api.Client.Requests;
using Bramenex.Api.Client.Responses;
using Bramenex.Api.Client.Responses.Abc;
using Bramenex.Api.Client.Responses.Sessions;

namespace Bramenex.Api.Client.Proxies;

/// <summary>
/// Reads a session's data set and sends back what is recorded in it.
/// </summary>
public class SessionProxy : ProxyBase
{
    /// <summary>
    /// The base constructor throws ArgumentException when baseAddress is null or blank.
    /// </summary>
    public SessionProxy(string baseAddress, string apiKey, HttpMessageHandler handler = null)
        : base(baseAddress, apiKey, handler)
    {
    }

    public virtual Task<SessionInfoGetResponse> GetSessionInfoAsync(int sessionId) =>
        GetAsync<SessionInfoGetResponse>($"sessions/{sessionId}");

    public virtual Task<SessionBundleLoadItemsGetResponse> GetSessionBundleLoadItemsAsync(int sessionId) =>
        GetAsync<SessionBundleLoadItemsGetResponse>($"sessions/{sessionId}/load-items");

    /// <summary>One entry per item of the session.</summary>
    public virtual Task<IEnumerable<SessionBundleLoadItemDetailsGetResponse>> GetSessionBundleLoadItemDetailsAsync(int sessionId) =>
        GetAsync<IEnumerable<SessionBundleLoadItemDetailsGetResponse>>($"sessions/{sessionId}/item-details");

    public virtual Task<SessionLoadItemFileResponse> GetSessionItemFileAsync(int sessionId, int itemId) =>
        GetAsync<SessionLoadItemFileResponse>($"sessions/{sessionId}/items/{itemId}/file");

    /// <summary>
    /// Only the items' ids go into the query, so items with ids 4 and 9 give
    /// combined-graphs?itemIds=4,9. items must not be null, because Select runs before IdList's
    /// null check.
    /// </summary>
    public virtual Task<SessionDataCombinedResponse> GetSessionCombinedGraphsAsync(int sessionId, IEnumerable<BundleItem> items) =>
        GetAsync<SessionDataCombinedResponse>($"sessions/{sessionId}/combined-graphs?itemIds={IdList(items.Select(i => i.Id))}");

    /// <summary>
    /// A null or empty itemIds sends abc-data?itemIds= with nothing after the '='.
    /// </summary>
    public virtual Task<SessionAbcDataResponse> GetAbcDataAsync(int sessionId, IEnumerable<int> itemIds) =>
        GetAsync<SessionAbcDataResponse>($"sessions/{sessionId}/abc-data?itemIds={IdList(itemIds)}");

    /// <summary>Stores graphed values; they come back as the items' GraphValues.</summary>
    public virtual Task SetSessionDataAsync(int sessionId, SessionDataPutRequest request) =>
        SendAsync(HttpMethod.Put, $"sessions/{sessionId}/data", request);

    /// <summary>Reports a session timer start or stop; it comes back in the session's Times.</summary>
    public virtual Task SetSessionTimeAsync(int sessionId, LearnSessionTimeCommand command, DateTime? start, DateTime? end,
        double? latitude, double? longitude) =>
        SendAsync(HttpMethod.Post, $"sessions/{sessionId}/times", new SessionAddTimePostRequest
        {
            Command = command,
            Start = start,
            End = end,
            Latitude = latitude,
            Longitude = longitude
        });

    /// <summary>Adds a comment to a session item and returns it as stored.</summary>
    public virtual Task<SessionBundleLoadItemDetails_Comments> AddSessionItemCommentAsync(int sessionId, int itemId, string comment) =>
        SendAsync<SessionBundleLoadItemDetails_Comments>(HttpMethod.Post, $"sessions/{sessionId}/items/{itemId}/comments",
            new SessionItemCommentPostRequest { Comment = comment });

    /// <summary>
    /// Joins the ids with bare commas, so [3, 17, 5] gives "3,17,5". Digits and '-' need no URL
    /// escaping, and a null list gives "".
    /// </summary>
    private static string IdList(IEnumerable<int> ids) => string.Join(",", ids ?? Enumerable.Empty<int>());
}
