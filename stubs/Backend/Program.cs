// Stands in for the Bramenex backend server: serves the endpoints the Bramenex.Api.Client proxies call, from data in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using Backend;
using Bramenex.Api.Client.Models;
using Bramenex.Api.Client.Proxies;
using Bramenex.Api.Client.Requests;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

// Usage: Backend DATA.json [--urls http://127.0.0.1:PORT]. The one argument that is not an option
// (nor an option's value) is the data file.
var dataPath = args.Where((a, i) => !a.StartsWith("-") && (i == 0 || !args[i - 1].StartsWith("--") || args[i - 1].Contains('=')))
    .FirstOrDefault();
if (dataPath == null || !File.Exists(dataPath))
{
    Console.Error.WriteLine("usage: Backend DATA.json [--urls http://127.0.0.1:PORT]  (data file not given or not found)");
    return 2;
}

var fileOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web) { ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
var state = new BackendState(JsonSerializer.Deserialize<DataFile>(File.ReadAllText(dataPath), fileOptions));

var builder = WebApplication.CreateBuilder(args.Where(a => a != dataPath).ToArray());
var urls = (builder.Configuration["urls"] ?? "http://127.0.0.1:5080").Split(';', StringSplitOptions.RemoveEmptyEntries);
foreach (var url in urls)
{
    var host = new Uri(url.Replace("*", "wildcard").Replace("+", "wildcard")).Host.Trim('[', ']');
    if (!(host == "localhost" || (IPAddress.TryParse(host, out var ip) && IPAddress.IsLoopback(ip))))
    {
        Console.Error.WriteLine($"refusing to listen on {url}: loopback addresses only");
        return 2;
    }
}
builder.WebHost.UseUrls(urls);
builder.Services.AddSingleton(state);
var app = builder.Build();

// Every request needs a known API key; the user it belongs to goes with the request.
app.Use(async (context, next) =>
{
    var user = state.UserForKey(context.Request.Headers[ProxyBase.ApiKeyHeader].ToString());
    if (user == null)
    {
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        return;
    }
    context.Items["user"] = user;
    await next();
});

static UserInfo User(HttpContext context) => (UserInfo)context.Items["user"];
static List<int> Ids(string list) => (list ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();

// ---- users ----
app.MapGet("/users/me", (HttpContext c) => User(c));
app.MapGet("/providers", () => state.Providers);

// ---- appointments and session notes ----
app.MapGet("/appointments", (HttpContext c) => state.Appointments(User(c)));
app.MapGet("/appointments/{eventId:int}/billing", (HttpContext c, int eventId) =>
    state.Appointment(User(c), eventId) is { } a ? Results.Ok(a.Billing) : Results.NotFound());
app.MapGet("/service-codes/{billingCodeId:int}/note-templates", (int billingCodeId) => state.NoteTemplates(billingCodeId));
app.MapGet("/appointments/{eventId:int}/notes/{segment:int}/{templateId}", (HttpContext c, int eventId, int segment, string templateId) =>
    state.Appointment(User(c), eventId) == null ? Results.NotFound()
    : state.NoteResponse(eventId, segment, templateId) is { } r ? Results.Ok(r) : Results.NoContent());
app.MapPut("/appointments/{eventId:int}/notes/{segment:int}/{templateId}", (HttpContext c, int eventId, int segment, string templateId, NoteResponse body) =>
    state.Appointment(User(c), eventId) == null ? Results.NotFound()
    : Results.Ok(state.SaveNoteResponse(User(c), eventId, segment, templateId, body)));
app.MapPost("/appointments/{eventId:int}/complete", (HttpContext c, int eventId, AppointmentCompletePostRequest body) =>
    state.Appointment(User(c), eventId) is not { } a ? Results.NotFound()
    : body.End < body.Start ? Results.BadRequest("end before start")
    : Results.Ok(state.Complete(a, body.Start, body.End)));

// ---- sessions ----
app.MapGet("/sessions/{sessionId:int}", (int sessionId) =>
    state.Session(sessionId) is { } s ? Results.Ok(s.Info) : Results.NotFound());
app.MapGet("/sessions/{sessionId:int}/load-items", (int sessionId) =>
    state.Session(sessionId) is { } s ? Results.Ok(s.LoadItems) : Results.NotFound());
app.MapGet("/sessions/{sessionId:int}/item-details", (int sessionId) =>
    state.Session(sessionId) is { } s ? Results.Ok(s.ItemDetails) : Results.NotFound());
app.MapGet("/sessions/{sessionId:int}/items/{itemId:int}/file", (int sessionId, int itemId) =>
    state.Session(sessionId) is not { } s || !BackendState.HasItem(s, itemId) ? Results.NotFound()
    : Results.Ok(new Bramenex.Api.Client.Responses.SessionLoadItemFileResponse { Version = s.Files.FirstOrDefault(f => f.ItemId == itemId)?.Version }));
app.MapGet("/sessions/{sessionId:int}/combined-graphs", (int sessionId, string itemIds) =>
    state.Session(sessionId) is { } s ? Results.Ok(state.CombinedGraphs(s, Ids(itemIds))) : Results.NotFound());
app.MapGet("/sessions/{sessionId:int}/abc-data", (int sessionId, string itemIds) =>
    state.Session(sessionId) is { } s ? Results.Ok(state.AbcData(s, Ids(itemIds))) : Results.NotFound());
app.MapPut("/sessions/{sessionId:int}/data", (HttpContext c, int sessionId, SessionDataPutRequest body) =>
{
    if (state.Session(sessionId) is not { } s) return Results.NotFound();
    var unknown = (body.Values ?? new List<SessionItemSetValuePutRequest>()).FirstOrDefault(v => !BackendState.HasItem(s, v.ItemId));
    if (unknown != null) return Results.BadRequest($"item {unknown.ItemId} is not in session {sessionId}");
    state.SetData(s, User(c), body);
    return Results.NoContent();
});
app.MapPost("/sessions/{sessionId:int}/times", (HttpContext c, int sessionId, SessionAddTimePostRequest body) =>
{
    if (state.Session(sessionId) is not { } s) return Results.NotFound();
    state.AddTime(s, User(c), body);
    return Results.NoContent();
});
app.MapPost("/sessions/{sessionId:int}/items/{itemId:int}/comments", (HttpContext c, int sessionId, int itemId, SessionItemCommentPostRequest body) =>
    state.Session(sessionId) is not { } s || !BackendState.HasItem(s, itemId) ? Results.NotFound()
    : string.IsNullOrWhiteSpace(body?.Comment) ? Results.BadRequest("empty comment")
    : Results.Ok(state.AddComment(s, User(c), itemId, body.Comment)));

app.Run();
return 0;
