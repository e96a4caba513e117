/*
 * Tests the app's managers directly, below the pages: storing a session's data set, the session
 * timer, and graphing trial responses. Each test starts the app through AppServices, which also
 * loads session 4001. It then compares the local database with what the backend reports through
 * the SessionProxy.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Bramenex.Api.Client.Enums;
using ElteFen.Core.Models;
using ElteFen.Core.Models.SessionDataSet;
using ElteFen.Core.Models.SessionTrialItems;
using Xunit;

namespace CyriLio.Tests;

/// <summary>
/// The same "app" collection as the page tests, so this class never runs alongside another class
/// that uses the app's static state.
/// </summary>
[Collection("app")]
public class DataTests : IClassFixture<BackendFixture>
{
    private const int Session = BackendFixture.SessionId;
    private readonly BackendFixture _backend;

    public DataTests(BackendFixture backend) => _backend = backend;

    [Fact]
    public async Task LoadingASessionStoresItsDataSetAndASecondLoadReplacesIt()
    {
        var app = await AppServices.StartAsync(_backend);
        // Counts each table's rows for the session (the additional-criteria table by item 107), so
        // a reload can be compared table by table.
        async Task<int[]> Counts() => new[]
        {
            (await app.Database.WhereAsync<BundleItemModel>(i => i.SessionId == Session)).Count(),
            (await app.Database.WhereAsync<SessionBundleLoadItems_CriterionModel>(i => i.SessionId == Session)).Count(),
            (await app.Database.WhereAsync<SessionBundleLoadItems_CriteriaAdditionalModel>(i => i.ItemId == 107)).Count(),
            (await app.Database.WhereAsync<SessionBundleLoadItems_TaskModel>(i => i.SessionId == Session)).Count(),
            (await app.Database.WhereAsync<SessionBundleLoadItemDetailsGetResponseModel>(i => i.SessionId == Session)).Count(),
        };

        var first = await Counts();
        Assert.All(first, n => Assert.True(n > 0));
        // The session's bundle holds 13 items.
        Assert.Equal(13, first[0]);

        // Loading the same session again must replace its stored rows, leaving every count
        // unchanged rather than doubled.
        await app.Sessions.LoadSessionAsync(Session);
        Assert.Equal(first, await Counts());
        Assert.Single(await app.Sessions.GetAbcDataTemplateMapsForSession(Session));

        // A session whose info holds no targets loads with none.
        await app.Sessions.LoadSessionAsync(4002);
        Assert.Empty(await app.Sessions.GetTrialBundleItems(4002));
    }

    [Fact]
    public async Task SessionTimerStartThenStopIsStoredLocallyAndAtTheBackend()
    {
        var app = await AppServices.StartAsync(_backend);
        // A null Times counts as none. Only the entries added after this count are compared below.
        var before = (await app.SessionProxy.GetSessionInfoAsync(Session)).Session.Times?.Count() ?? 0;

        // The first call, with true, starts a timer and the second, with false, stops it, so
        // exactly one stopped timer remains locally.
        await app.SessionTimers.CreateOrToggleSessionTimer(Session, true, null, app.TrialTimers);
        Assert.True((await app.SessionTimers.GetMostRecentSessionTimer(Session)).IsActive);
        await app.SessionTimers.CreateOrToggleSessionTimer(Session, false, null, app.TrialTimers);

        var timer = Assert.Single(await app.SessionTimers.GetSessionTimers(Session));
        Assert.False(timer.IsActive);
        var times = (await app.SessionProxy.GetSessionInfoAsync(Session)).Session.Times.Skip(before).ToList();
        Assert.Equal(new[] { LearnSessionTimeCommand.Start, LearnSessionTimeCommand.Stop }, times.Select(t => t.Command));
        // The local timer's start and end match the backend's Stop entry within one second, once
        // both are in UTC.
        Assert.Equal(timer.Start, times[1].Start.Value.ToUniversalTime(), TimeSpan.FromSeconds(1));
        Assert.Equal(timer.End.Value, times[1].End.Value.ToUniversalTime(), TimeSpan.FromSeconds(1));
    }

    [Fact]
    public async Task GraphingSendsTheValuesClearsTheResponsesAndKeepsALocalPoint()
    {
        var app = await AppServices.StartAsync(_backend);
        var userId = app.Users.CurrentUser.Id;
        // A frequency response with score 4 for item 102, stored locally for the current user;
        // graphing must send this value.
        await app.Database.SaveAsync(new FrequencyTrialModel { SessionId = Session, BundleItemId = 102, UserId = userId, Score = 4 });
        var pointsBefore = (await app.SessionProxy.GetSessionBundleLoadItemDetailsAsync(Session)).Single(d => d.ItemId == 102).GraphValues?.Count() ?? 0;

        await app.Graphing.GraphSpecificTrialType(LearnItemType.Frequency, Session, 102);

        var details = (await app.SessionProxy.GetSessionBundleLoadItemDetailsAsync(Session)).Single(d => d.ItemId == 102);
        // Graphing adds exactly one backend point holding that value.
        Assert.Equal(pointsBefore + 1, details.GraphValues.Count());
        Assert.Equal(4m, details.GraphValues.Last().Value);
        // The local responses are deleted once sent, but a local graph point flagged DoNotDelete
        // keeps the value.
        Assert.Empty(await app.Database.WhereAsync<FrequencyTrialModel>(t => t.SessionId == Session && t.BundleItemId == 102));
        Assert.Contains(await app.Graphing.GetTrialGraph(Session, 102), p => p.DoNotDelete && p.Value == 4m);
    }

    [Fact]
    public async Task AGraphingFailureAtTheBackendKeepsTheLocalResponses()
    {
        var app = await AppServices.StartAsync(_backend);
        // A GraphingManager built by hand whose proxy uses a key the backend refuses, so graphing
        // through it throws HttpRequestException.
        var failing = new CyriLio.Managers.GraphingManager(app.Database, _backend.SessionProxy("not-a-key"), app.Users, app.Trials);
        await app.Database.SaveAsync(new RateTrialModel { SessionId = Session, BundleItemId = 105, UserId = app.Users.CurrentUser.Id, Score = 9 });

        await Assert.ThrowsAsync<HttpRequestException>(() => failing.GraphSpecificTrialType(LearnItemType.Rate, Session, 105));

        // The rate response is still stored locally after the failed call.
        Assert.Single(await app.Database.WhereAsync<RateTrialModel>(t => t.SessionId == Session && t.BundleItemId == 105));
    }
}
