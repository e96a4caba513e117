using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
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
using Xunit;

namespace CyriLio.Tests;

[Collection("app")]
public class StartTests : IClassFixture<BackendFixture>
{
    private readonly BackendFixture _backend;

    public StartTests(BackendFixture backend) => _backend = backend;

    [Fact]
    public async Task TheAppStartsOnTheAppointmentListAndItsMenuShowsTheMap()
    {
        await AppStart.StartAsync(_backend);

        var menu = PhonePlatform.Describe(MainPage.Instance.Master);
        Assert.Contains("[Appointments]", menu);
        Assert.Contains("[Map]", menu);
        AppStart.Shown<AppointmentSearchViewModel>();
        Assert.Contains("Milo Carter", PhonePlatform.Describe());

        MainPage.Instance.SelectMenuItem(MenuItem.Map);
        await AppStart.Settle();
        AppStart.Shown<MapViewModel>();
    }

    /// <summary>A backend that cannot be reached at the start shows the offline banner; the app stays up.</summary>
    [Fact]
    public async Task WithoutTheBackendTheShownPageSaysOffline()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Config.BackendServiceEndpoint = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();
        Config.DatabasePath = Path.Combine(Path.GetTempPath(), $"cyrilio-{Guid.NewGuid():N}.db");

        PhonePlatform.Init();
        PhonePlatform.Start(new App());

        await AppStart.Until(() => AppStart.Shown<AppointmentSearchViewModel>().ShowOfflineBanner);
        Assert.Contains(Resources.Resource.Offline, PhonePlatform.Describe());
    }

    /// <summary>Each page of the route, pushed through FreshMvvm with its view model, loads: no missing resource, type or binding.</summary>
    [Fact]
    public async Task EveryPageOfTheRouteOpensWithItsViewModel()
    {
        await AppStart.StartAsync(_backend);
        var sessionId = BackendFixture.SessionId;
        var appointment = new EventModel { Id = BackendFixture.AppointmentId };
        var template = new SessionNoteTemplate { TemplateId = "TPL-SUMMARY", Name = "Session summary" };

        async Task Push<TViewModel>(object data, string page) where TViewModel : FreshBasePageModel
        {
            await AppStart.Shown<FreshBasePageModel>().CoreMethods.PushPageModel<TViewModel>(data);
            await AppStart.Settle();
            Assert.Equal(page, PhonePlatform.ShownPage.GetType().Name);
            Assert.IsType<TViewModel>(PhonePlatform.ShownPage.BindingContext);
        }

        await Push<SessionDetailViewModel>(sessionId, nameof(SessionDetailPage));
        var abcMaps = (await FreshIOC.Container.Resolve<ISessionManager>().GetAbcDataTemplateMapsForSession(sessionId)).ToList();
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
        foreach (var item in note.Sections.SelectMany(s => s.SignatureItems).GroupBy(i => i.GetType()).Select(g => g.First()))
        {
            await AppStart.Tap(item.SectionTappedCommand);
            Assert.Contains(PhonePlatform.ShownPage.GetType().Name, new[] { "NotesPage", "SessionNoteSignaturePage" });
            await AppStart.Shown<FreshBasePageModel>().CoreMethods.PopPageModel();
            await AppStart.Settle();
        }

        await Push<AppointmentCompleteViewModel>(appointment, "AppointmentCompletePage");
    }
}
