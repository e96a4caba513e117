/*
 * Gives tests direct access to the app's managers and proxies. StartAsync first starts the app
 * against the given backend, then constructs an instance, then loads the fixture's sample session
 * through the session manager. The property initializers resolve each service from FreshIOC at
 * construction, so the instance is built only after AppStart has finished and the app has
 * registered its services.
 */
using System.Threading.Tasks;
using Bramenex.Api.Client.Proxies;
using CyriLio.Interfaces;
using ElteFen.Core.Interfaces;
using FreshMvvm;

namespace CyriLio.Tests;

/// <summary>
/// The managers of the app started by AppStart, as App registers them in FreshIOC, with the sample
/// session loaded.
/// </summary>
public sealed class AppServices
{
    public IDatabaseProxy Database { get; } = FreshIOC.Container.Resolve<IDatabaseProxy>();
    public SessionProxy SessionProxy { get; } = FreshIOC.Container.Resolve<SessionProxy>();
    public IUserManager Users { get; } = FreshIOC.Container.Resolve<IUserManager>();
    public ISessionManager Sessions { get; } = FreshIOC.Container.Resolve<ISessionManager>();
    public ITrialTimerManager TrialTimers { get; } = FreshIOC.Container.Resolve<ITrialTimerManager>();
    public ISessionTimerManager SessionTimers { get; } = FreshIOC.Container.Resolve<ISessionTimerManager>();
    public ITrialManager Trials { get; } = FreshIOC.Container.Resolve<ITrialManager>();
    public IGraphingManager Graphing { get; } = FreshIOC.Container.Resolve<IGraphingManager>();

    public static async Task<AppServices> StartAsync(BackendFixture backend)
    {
        await AppStart.StartAsync(backend);
        var services = new AppServices();
        // Loading session 4001 here lets the data tests query that session's stored data set as
        // soon as StartAsync returns.
        await services.Sessions.LoadSessionAsync(BackendFixture.SessionId);
        return services;
    }
}
