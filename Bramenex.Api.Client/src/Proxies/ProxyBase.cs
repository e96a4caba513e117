using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;

namespace Bramenex.Api.Client.Proxies;

/// <summary>
/// An HttpClient bound to the backend's base address that sends the API key as X-Api-Key on
/// every request. Bodies are JSON (camelCase, enums as numbers). A non-2xx answer throws
/// HttpRequestException; a 204 answer reads as null.
/// </summary>
public abstract class ProxyBase
{
    public const string ApiKeyHeader = "X-Api-Key";

    protected static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    protected HttpClient Http { get; }

    /// <param name="handler">Optional message handler (tests); null uses the default one.</param>
    protected ProxyBase(string baseAddress, string apiKey, HttpMessageHandler handler = null)
    {
        if (string.IsNullOrWhiteSpace(baseAddress))
            throw new ArgumentException("The backend's base address is required.", nameof(baseAddress));

        Http = handler == null ? new HttpClient() : new HttpClient(handler);
        // A trailing slash keeps any path of the base address when relative paths are added.
        Http.BaseAddress = new Uri(baseAddress.EndsWith("/") ? baseAddress : baseAddress + "/");
        Http.DefaultRequestHeaders.Add(ApiKeyHeader, apiKey ?? string.Empty);
    }

    protected async Task<T> GetAsync<T>(string path)
    {
        using var response = await Http.GetAsync(path);
        return await ReadAsync<T>(response);
    }

    protected async Task<T> SendAsync<T>(HttpMethod method, string path, object body)
    {
        using var request = new HttpRequestMessage(method, path)
        {
            Content = JsonContent.Create(body, body?.GetType() ?? typeof(object), options: JsonOptions)
        };
        using var response = await Http.SendAsync(request);
        return await ReadAsync<T>(response);
    }

    protected Task SendAsync(HttpMethod method, string path, object body) => SendAsync<object>(method, path, body);

    private static async Task<T> ReadAsync<T>(HttpResponseMessage response)
    {
        response.EnsureSuccessStatusCode();
        if (response.StatusCode == HttpStatusCode.NoContent || typeof(T) == typeof(object))
            return default;
        return await response.Content.ReadFromJsonAsync<T>(JsonOptions);
    }

    protected static string Escape(string value) => Uri.EscapeDataString(value ?? string.Empty);
}
