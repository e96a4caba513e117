using System;
using System.IO;
using System.Threading.Tasks;
using Bramenex.Api.Client.Proxies;
using CyriLio.Interfaces;
using CyriLio.Managers;
using ElteFen.Core.Database;
using FreshMvvm;

namespace CyriLio.Tests;

/// <summary>
/// The app's managers joined as the app joins them, over a database file of the test's own and the
/// backend stand-in, and registered in FreshIOC for the view models that resolve them.
/// </summary>
public sealed class AppServices
{
    private AppServices(BackendFixture backend, string apiKey)
    {
        Database = new DatabaseProxy(Path.Combine(Path.GetTempPath(), $"cyrilio-{Guid.NewGuid():N}.db"));
        SessionProxy = backend.SessionProxy(apiKey);
        Users = new UserManager(new UserProxy(backend.Address, BackendFixture.ApiKey));
        Sessions = new SessionManager(Database, SessionProxy, Users);
        TrialTimers = new TrialTimerManager(Database, Users);
        SessionTimers = new SessionTimerManager(Database, SessionProxy, Users);
        Trials = new TrialManager(Database, Users);
        Graphing = new GraphingManager(Database, SessionProxy, Users, Trials);

        FreshIOC.Container.Register<IUserManager>(Users);
        FreshIOC.Container.Register<ISessionManager>(Sessions);
        FreshIOC.Container.Register<ITrialTimerManager>(TrialTimers);
        FreshIOC.Container.Register<ISessionTimerManager>(SessionTimers);
        FreshIOC.Container.Register<ITrialManager>(Trials);
        FreshIOC.Container.Register<IGraphingManager>(Graphing);
        FreshIOC.Container.Register<IDialogHelper>(new DialogHelper());
    }

    public DatabaseProxy Database { get; }
    public SessionProxy SessionProxy { get; }
    public UserManager Users { get; }
    public SessionManager Sessions { get; }
    public TrialTimerManager TrialTimers { get; }
    public SessionTimerManager SessionTimers { get; }
    public TrialManager Trials { get; }
    public GraphingManager Graphing { get; }

    /// <summary>Signs in and loads the sample session; apiKey is the one the session's data calls use.</summary>
    public static async Task<AppServices> StartAsync(BackendFixture backend, string apiKey = BackendFixture.ApiKey)
    {
        var services = new AppServices(backend, apiKey);
        await services.Users.LoadCurrentUserAsync();
        await services.Sessions.LoadSessionAsync(BackendFixture.SessionId);
        return services;
    }
}
