/*
 * Drives the whole app against a backend fixture: it starts or launches the app, reads the screen
 * through text descriptions of the shown page, and taps commands the way the UI would. All three
 * tests use the one `_backend` instance for this class and the `MainPage.Instance` singleton.
 * After each navigation they wait on `Settle` or `Until` before asserting which view model is
 * shown. The last test pushes every page of the session route through FreshMvvm in order, each
 * push starting from whatever page model is currently shown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CyriLio.Interfaces;
using CyriLio.Pages;
using CyriLio.ViewModels;
using ElteFen.Core.Models.SessionNote;
using ElteFen.Core.Models.SessionDataSet;
using ElteFen.Core.Models;
using FreshMvvm;
using Platform;
using Xamarin.Forms;
using Xunit;

namespace CyriLio.Tests;

/// <summary>
/// xUnit runs classes of one collection one after another, so tests in the "app" collection never
/// share `MainPage.Instance` or the IOC container at the same time.
/// </summary>
[Collection("app")]
public class StartTests : IClassFixture<BackendFixture>
{
    /// <summary>
    /// Every test of this class gets the same fixture, so a test that stops it has to start it
    /// again for the tests that follow.
    /// </summary>
    private readonly BackendFixture _backend;

    public StartTests(BackendFixture backend) => _backend = backend;

    [Fact]
    public async Task TheAppStartsOnTheAppointmentListAndItsMenuShowsTheMap()
    {
        // `StartAsync` is awaited to the end of startup, unlike `Launch` in the offline test,
        // which is followed by polling.
        await AppStart.StartAsync(_backend);

        // The menu is checked through the text description of the master page, and the brackets
        // are part of the expected text.
        var menu = PhonePlatform.Describe(MainPage.Instance.Master);
        Assert.Contains("[Appointments]", menu);
        Assert.Contains("[Map]", menu);
        AppStart.Shown<AppointmentSearchViewModel>();
        Assert.Contains("Milo Carter", PhonePlatform.Describe());

        MainPage.Instance.SelectMenuItem(MenuItem.Map);
        // Selecting a menu item navigates asynchronously, so `Settle` has to finish before the
        // shown view model is checked.
        await AppStart.Settle();
        AppStart.Shown<MapViewModel>();
    }

    /// <summary>
    /// Started while the backend cannot be reached, the list says offline; once the backend is back, the
    /// menu's Appointments shows the list and an appointment opens its session.
    /// </summary>
    [Fact]
    public async Task StartedWithoutTheBackendTheAppSaysOfflineAndOpensASessionOnceItIsBack()
    {
        // The backend is stopped before `Launch`, so the first load fails; `Until` then polls
        // until the list raises its offline flag.
        _backend.Stop();
        AppStart.Launch(_backend);
        await AppStart.Until(() => AppStart.Shown<AppointmentSearchViewModel>().ShowOfflineBanner);
        Assert.Contains(Resources.Resource.Offline, PhonePlatform.Describe());

        _backend.Start();
        // The casts expect the master to be a `ContentPage` laid out as a `StackLayout` of
        // buttons; `Single` throws if there are no "Appointments" buttons or more than one.
        var menu = (StackLayout)((ContentPage)MainPage.Instance.Master).Content;
        await AppStart.Tap(menu.Children.OfType<Button>().Single(b => b.Text == "Appointments").Command);
        var list = AppStart.Shown<AppointmentSearchViewModel>();
        Assert.False(list.ShowOfflineBanner);
        // Of the search results, only the one for the fixture's session is tapped.
        await AppStart.Tap(list.SearchResults.Single(a => a.SessionId == BackendFixture.SessionId).AppointmentTappedCommand);
        Assert.Equal("Milo Carter", AppStart.Shown<SessionDetailViewModel>().Title);
    }

    /// <summary>Each page of the route, pushed through FreshMvvm with its view model, loads: no missing resource, type or binding.</summary>
    [Fact]
    public async Task EveryPageOfTheRouteOpensWithItsViewModel()
    {
        await AppStart.StartAsync(_backend);
        var sessionId = BackendFixture.SessionId;
        var appointment = new EventModel { Id = BackendFixture.AppointmentId };
        var template = new SessionNoteTemplate { TemplateId = "TPL-SUMMARY", Name = "Session summary" };

        // Each push starts from the page model shown now, waits for navigation, then checks the
        // page type by name and checks that the view model is its binding context.
        async Task Push<TViewModel>(object data, string page) where TViewModel : FreshBasePageModel
        {
            await AppStart.Shown<FreshBasePageModel>().CoreMethods.PushPageModel<TViewModel>(data);
            await AppStart.Settle();
            Assert.Equal(page, PhonePlatform.ShownPage.GetType().Name);
            Assert.IsType<TViewModel>(PhonePlatform.ShownPage.BindingContext);
        }

        await Push<SessionDetailViewModel>(sessionId, nameof(SessionDetailPage));
        // The ABC maps are read after the session page has opened, then handed on with the session
        // id as a value tuple at the ABC selection push.
        var abcMaps = (await FreshIOC.Container.Resolve<ISessionManager>().GetAbcDataTemplateMapsForSession(sessionId)).ToList();
        // The shape of each push's data (plain id, `Tuple`, value tuple or model) has to match
        // what that view model receives, since the data is passed as an untyped object.
        await Push<SessionTrialListViewModel>(Tuple.Create(sessionId, Guid.Empty), "SessionTrialListPage");
        await Push<SessionTrialPinnedListViewModel>(Tuple.Create(sessionId, Guid.Empty), "SessionTrialPinnedListPage");
        await Push<TrialCommentsViewModel>(Tuple.Create(sessionId, 101), "TrialCommentsPage");
        await Push<TrialDetailViewModel>(Tuple.Create(sessionId, 101), "TrialDetailPage");
        await Push<TrialInstructionsViewModel>(Tuple.Create(sessionId, 101), "TrialInstructionsPage");
        await Push<GraphAllViewModel>(sessionId, "GraphAllPage");
        await Push<AbcDataBehaviorSelectionViewModel>((sessionId, abcMaps), "AbcDataBehaviorSelectionPage");
        await Push<SessionNotesListViewModel>(appointment, "SessionNotesListPage");
        await Push<SessionNoteViewModel>(Tuple.Create(template, appointment, 1), "SessionNotePage");

        var note = AppStart.Shown<SessionNoteViewModel>();
        // Only the first signature item of each concrete type is tapped, so each kind of item is
        // opened once.
        foreach (var item in note.Sections.SelectMany(s => s.SignatureItems).GroupBy(i => i.GetType()).Select(g => g.First()))
        {
            await AppStart.Tap(item.SectionTappedCommand);
            Assert.Contains(PhonePlatform.ShownPage.GetType().Name, new[] { "NotesPage", "SessionNoteSignaturePage" });
            // Popping and settling returns to the note page before the next item is tapped.
            await AppStart.Shown<FreshBasePageModel>().CoreMethods.PopPageModel();
            await AppStart.Settle();
        }

        await Push<AppointmentCompleteViewModel>(appointment, "AppointmentCompletePage");
    }
}
