using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CyriLio.Interfaces;
using CyriLio.ViewModels;
using FreshMvvm;
using Platform;
using Xamarin.Forms;

namespace CyriLio.Tests;

/// <summary>
/// The app started as example/ starts it: on the platform stand-in, against the backend stand-in, with a
/// database file of the test's own.
/// </summary>
public static class AppStart
{
    public static async Task<App> StartAsync(BackendFixture backend)
    {
        var app = Launch(backend);
        await Until(() => FreshIOC.Container.Resolve<IUserManager>().CurrentUser != null);
        await Settle();
        return app;
    }

    /// <summary>Points the settings at the backend and starts a new app, whether the backend is up or not.</summary>
    public static App Launch(BackendFixture backend)
    {
        Config.BackendServiceEndpoint = backend.Address;
        Config.ApiKey = BackendFixture.ApiKey;
        Config.DatabasePath = Path.Combine(Path.GetTempPath(), $"cyrilio-{Guid.NewGuid():N}.db");

        PhonePlatform.Init();
        // The app of the test before goes as a closed app goes: its shown page disappears, so its page
        // model drops its message subscriptions.
        if (Application.Current?.MainPage != null)
            ((IPageController)PhonePlatform.ShownPage).SendDisappearing();
        var app = new App();
        PhonePlatform.Start(app);
        return app;
    }

    /// <summary>Starts the app and taps today's appointment on the appointment list.</summary>
    public static async Task<SessionDetailViewModel> OpenSession(BackendFixture backend)
    {
        await StartAsync(backend);
        var today = Shown<AppointmentSearchViewModel>().SearchResults.Single(a => a.SessionId == BackendFixture.SessionId);
        await Tap(today.AppointmentTappedCommand);
        return Shown<SessionDetailViewModel>();
    }

    /// <summary>The session page's trials button; the list has loaded once its ABC toolbar is enabled.</summary>
    public static async Task<SessionTrialListViewModel> OpenTrialList(SessionDetailViewModel session)
    {
        await Tap(session.GotoTrialsPageCommand);
        var list = Shown<SessionTrialListViewModel>();
        await Until(() => !list.AbcToolbarDisabled);
        return list;
    }

    /// <summary>The back button.</summary>
    public static async Task Back()
    {
        await PhonePlatform.ShownPage.Navigation.PopAsync();
        await Settle();
    }

    /// <summary>Every element below the given one, as the page holds them.</summary>
    public static IEnumerable<Element> Descendants(Element element) =>
        ((IElementController)element).LogicalChildren.SelectMany(child => Descendants(child).Prepend(child));

    /// <summary>The page model of the page the user sees.</summary>
    public static T Shown<T>() where T : class =>
        PhonePlatform.ShownPage.BindingContext as T
        ?? throw new InvalidOperationException($"{PhonePlatform.ShownPage.GetType().Name} is shown, not a page of {typeof(T).Name}.");

    /// <summary>Runs a command as a tap does, then lets the work it started finish.</summary>
    public static async Task Tap(System.Windows.Input.ICommand command, object parameter = null)
    {
        command.Execute(parameter);
        await Settle();
    }

    /// <summary>Waits up to ten seconds for the condition.</summary>
    public static async Task Until(Func<bool> condition)
    {
        for (var i = 0; i < 200 && !condition(); i++)
            await Task.Delay(50);
        if (!condition())
            throw new TimeoutException("The app did not get there in ten seconds.");
    }

    /// <summary>Waits for a loading dialog to close, then a moment for what follows it.</summary>
    public static async Task Settle()
    {
        await Task.Delay(100);
        await Until(() => !UserDialogs.Instance.IsLoading);
        await Task.Delay(100);
    }
}
