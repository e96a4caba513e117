/*
 * End-to-end tests of the appointment jobs, driven through the running app's page models. They
 * cover searching and opening appointments, the map drawer, the session notes list, filling and
 * saving a note with signatures, the signer picker's questions, and confirming an appointment's
 * times. Each test starts a fresh app through AppStart against the class's BackendFixture and runs
 * commands with AppStart.Tap, so loading dialogs settle before anything is checked. Replies to
 * alerts are set with PhonePlatform.Answer before the tap that raises them, and AlertSince looks
 * only at alerts shown after a saved count. Results that leave the app are read back from the
 * backend through a separate AppointmentProxy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bramenex.Api.Client.Enums;
using Bramenex.Api.Client.Proxies;
using CyriLio.Resources;
using CyriLio.ViewModels;
using CyriLio.ViewModels.Items.SessionNotes;
using CyriLio.Views;
using ElteFen.Core.Models;
using Platform;
using SignaturePad.Forms;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xunit;

namespace CyriLio.Tests;

/// <summary>
/// Every test class here uses the "app" collection, and xUnit runs the classes of one collection
/// one at a time. That matters because the app lives in static state: FreshIOC, Application.Current
/// and PhonePlatform.
/// </summary>
[Collection("app")]
public class AppointmentJobTests : IClassFixture<BackendFixture>
{
    /// <summary>
    /// The two points drawn on a signature pad. The save test expects each stored signature to hold
    /// Stroke.Length points, so changing this array changes that expectation.
    /// </summary>
    private static readonly Point[] Stroke = { new Point(1, 2), new Point(30, 40) };
    private readonly BackendFixture _backend;

    public AppointmentJobTests(BackendFixture backend) => _backend = backend;

    /// <summary>
    /// A new proxy on each read, built from the fixture's address and key, reads what the backend
    /// stored rather than what the app holds.
    /// </summary>
    private AppointmentProxy Appointments => new AppointmentProxy(_backend.Address, BackendFixture.ApiKey);

    [Fact]
    public async Task SearchShowsMatchingAppointmentsByDayHidesPastOnesAndOpensTheSession()
    {
        await AppStart.StartAsync(_backend);
        var search = AppStart.Shown<AppointmentSearchViewModel>();
        // The local function reads SearchResults again at each call, so each assertion sees the
        // list as filtered at that moment.
        int[] Shown() => search.SearchResults.Select(a => a.EventId).ToArray();

        // Before any search, both sample appointments show: the past one (3000) and today's
        // (3001).
        Assert.Equal(new[] { 3000, 3001 }, Shown());
        var page = PhonePlatform.Describe();
        // GroupKey is each result's day heading. The first heading must appear in the described
        // page before the second one; equal keys would give equal indexes and fail.
        var (day1, day2) = (page.IndexOf(search.SearchResults[0].GroupKey), page.IndexOf(search.SearchResults[1].GroupKey));
        Assert.True(day1 >= 0 && day1 < day2, page);

        // The query goes in as the command parameter. Each search replaces the previous filter
        // rather than narrowing it, which is why the later query brings both results back.
        await AppStart.Tap(search.SearchCommand, "OAK avenue");
        Assert.Equal(new[] { 3000 }, Shown());
        await AppStart.Tap(search.SearchCommand, "milo");
        Assert.Equal(new[] { 3000, 3001 }, Shown());
        // Setting HidePastAppointments filters at once, without a search command. It is cleared
        // again before the empty search that restores both results.
        search.HidePastAppointments = true;
        Assert.Equal(new[] { 3001 }, Shown());
        search.HidePastAppointments = false;
        await AppStart.Tap(search.SearchCommand, "");
        Assert.Equal(new[] { 3000, 3001 }, Shown());

        // The past appointment has no session: nothing opens.
        await AppStart.Tap(search.SearchResults[0].AppointmentTappedCommand);
        // Assert.Same proves the same search page model is still shown, not a new page of the same
        // type.
        Assert.Same(search, AppStart.Shown<AppointmentSearchViewModel>());
        await AppStart.Tap(search.SearchResults[1].AppointmentTappedCommand);
        // Today's appointment has session 4001, so tapping it opens the session page, whose title
        // is the client's name.
        Assert.Equal("Milo Carter", AppStart.Shown<SessionDetailViewModel>().Title);
    }

    [Fact]
    public async Task MapPinOpensTheDrawerWithItsAppointmentAndViewDetailsOpensTheSession()
    {
        await AppStart.StartAsync(_backend);
        MainPage.Instance.SelectMenuItem(MenuItem.Map);
        await AppStart.Settle();
        var page = PhonePlatform.ShownPage;
        // The map and the drawer are found by their element names on the page, so renaming those
        // elements breaks this test.
        var map = (CrMap)page.FindByName("map");
        var drawer = (Frame)page.FindByName("AppointmentDrawer");
        var model = AppStart.Shown<MapViewModel>();

        // Only the appointment with coordinates has a pin; without a device location the map stays put.
        var pin = Assert.Single(map.Pins);
        Assert.Equal(3001, Assert.Single(model.MapPins).AppointmentId);
        Assert.Null(map.VisibleRegion);

        // The pin tap is simulated, and the drawer slides open by animation. The test therefore
        // polls until TranslationY reaches minus the drawer's height, its fully raised position.
        pin.SendMarkerClick();
        await AppStart.Until(() => drawer.TranslationY == -drawer.Height);
        Assert.Equal(3001, model.SelectedCrPin.AppointmentId);
        var shown = PhonePlatform.Describe();
        foreach (var text in new[] { "Milo Carter", "9:00 AM", "2 hr", "12 Elm Street, Springfield" })
            Assert.Contains(text, shown);

        // A tap on the map away from the pin slides the drawer down until TranslationY equals the
        // page height, and it clears the selected pin.
        map.SendMapClicked(new Xamarin.Forms.Maps.Position(0, 0));
        await AppStart.Until(() => drawer.TranslationY == page.Height);
        Assert.Null(model.SelectedCrPin);

        // The map tap cleared SelectedCrPin, so the pin is selected again before the details
        // command opens the session.
        pin.SendMarkerClick();
        await AppStart.Tap(model.OpenAppointmentDetailsCommand);
        Assert.Equal("Milo Carter", AppStart.Shown<SessionDetailViewModel>().Title);
    }

    [Fact]
    public async Task NotesListHasAGroupPerBillingLineAndAsksBeforeContinuingWithoutARequiredNote()
    {
        var list = await OpenTodaysSessionNotes();

        // The groups come in SegmentId order, each titled with its billing code and description.
        Assert.Equal(new[] { (1, "97153 Adaptive behavior treatment"), (2, "97155 Protocol modification") },
            list.SessionNoteGroupedItems.Select(g => (g.SegmentId, g.Title)));
        // The first group holds a required template and an optional one; the second group's only
        // template is optional.
        Assert.Equal(new[] { ("TPL-SUMMARY", true), ("TPL-CAREGIVER", false) },
            list.SessionNoteGroupedItems[0].Select(i => (i.TemplateId, i.IsRequired)));
        Assert.False(list.SessionNoteGroupedItems[1].Single().IsRequired);
        // The required note is not filled in yet, so the list shows the
        // complete-all-required-notes message.
        Assert.False(list.SessionNoteGroupedItems[0][0].RequiredInfoComplete);
        Assert.Contains(Resource.SessionNotesCompleteAllRequiredNotes, PhonePlatform.Describe());

        // Cancelling the question stays on the list; accepting it goes on.
        var alerts = PhonePlatform.Alerts.Count;
        await AppStart.Tap(list.ContinueToAppointmentCompleteCommand);
        // PhonePlatform records each alert as "title: body", which is why expected texts join the
        // two resource strings with ": ".
        Assert.Equal($"{Resource.SessionNotesContinuePromptTitle}: {Resource.SessionNotesContinuePromptBody}", AlertSince(alerts));
        Assert.Same(list, AppStart.Shown<SessionNotesListViewModel>());

        // The answer is set before the tap, so the prompt that tap raises is accepted and the app
        // goes on to the complete page.
        PhonePlatform.Answer(Resource.SessionNotesContinuePromptPositiveButton);
        await AppStart.Tap(list.ContinueToAppointmentCompleteCommand);
        var complete = AppStart.Shown<AppointmentCompleteViewModel>();

        // Closing the complete page pops back to the same list instance.
        await AppStart.Tap(complete.CloseCompletePageCommand);
        Assert.Same(list, AppStart.Shown<SessionNotesListViewModel>());
    }

    [Fact]
    public async Task ASessionNoteWithTimesNotesAndSignaturesIsSavedAndMarkedComplete()
    {
        var list = await OpenTodaysSessionNotes();
        // The second group's single item is the supervision template that is read back from
        // segment 2 below. It opens with the appointment's scheduled times.
        var item = list.SessionNoteGroupedItems[1].Single();
        await AppStart.Tap(item.SessionNoteListItemTappedCommand);
        var note = AppStart.Shown<SessionNoteViewModel>();
        var times = note.AppointmentTimeRange;
        // The appointment is scheduled from 9:00 to 11:00.
        Assert.Equal((new TimeSpan(9, 0, 0), new TimeSpan(11, 0, 0)), (times.StartTime, times.EndTime));

        // An end of 8:30, before the 9:00 start, shows the time-range error and disables Save. The
        // 10:30 set next makes the range valid again, and it is the end time the backend must
        // store.
        times.EndTime = new TimeSpan(8, 30, 0);
        Assert.Contains(Resource.SessionNoteAppointmentTimeRangeError, PhonePlatform.Describe());
        Assert.False(note.SaveSessionNoteCommand.CanExecute(null));
        times.EndTime = new TimeSpan(10, 30, 0);

        // Local helper: draws Stroke on the open signature page, then taps Done to return to the
        // note.
        async Task Sign()
        {
            SignaturePage().Pad.AddStroke(Stroke);
            await AppStart.Tap(AppStart.Shown<SessionNoteSignatureViewModel>().SignatureDoneCommand);
        }

        // The rows from all sections in order. The first opens the notes editor, the second is the
        // client's signature and the third the provider's.
        var rows = note.Sections.SelectMany(s => s.SignatureItems).ToList();
        await AppStart.Tap(rows[0].SectionTappedCommand);
        var notes = AppStart.Shown<NotesViewModel>();
        notes.Notes = "Prompt fading agreed.";
        await AppStart.Tap(notes.NotesDoneCommand);

        // The cast asserts that the second row is a signature item before it is tapped.
        var client = (SessionNoteSignatureItemViewModel)rows[1];
        await AppStart.Tap(client.SectionTappedCommand);
        // The name is typed with spaces around it; the backend record checked below must hold it
        // trimmed.
        AppStart.Shown<SessionNoteSignatureViewModel>().Name = " Ann Carter ";
        await Sign();

        // The provider's signature is required.
        Assert.False(note.SaveSessionNoteCommand.CanExecute(null));
        // Picking index 1 chooses the provider that the saved record must show with contact id
        // 1012.
        await AppStart.Tap(rows[2].SectionTappedCommand);
        SignaturePage().Picker.SelectedIndex = 1;
        await Sign();

        // Saving pops back to the same list and marks that item's required information complete.
        await AppStart.Tap(note.SaveSessionNoteCommand);
        Assert.Same(list, AppStart.Shown<SessionNotesListViewModel>());
        Assert.True(item.RequiredInfoComplete);

        // The saved response is read back by appointment, segment 2 and template id.
        var saved = await Appointments.GetSessionNoteResponseAsync(BackendFixture.AppointmentId, 2, "TPL-SUPERVISION");
        Assert.Equal("Prompt fading agreed.", saved.Notes);
        // 10.5 hours after today's midnight is 10:30 local time. Both sides are converted to UTC,
        // so the comparison does not depend on the DateTime kind the proxy returns.
        Assert.Equal(DateTime.Today.AddHours(10.5).ToUniversalTime(), saved.EndTime.Value.ToUniversalTime());
        // The signatures are ordered by signer type, so Client comes before Provider as the enum
        // orders them. The client has a name but no contact id.
        Assert.Equal(new[] { (ContactType.Client, (int?)null, "Ann Carter"), (ContactType.Provider, 1012, "Sam Ortiz") },
            saved.Signatures.Select(s => (s.SignerType, s.ContactId, s.Name)).OrderBy(s => s.SignerType));
        // Each stored signature keeps one point for each point drawn.
        Assert.All(saved.Signatures, s => Assert.Equal(Stroke.Length, s.Points.Count()));
    }

    [Fact]
    public async Task ChangingOrClearingTheSignerAsksBeforeTheSignatureIsLost()
    {
        var list = await OpenTodaysSessionNotes();
        // Opens the first group's required note and takes its last signature row, the provider's.
        await AppStart.Tap(list.SessionNoteGroupedItems[0][0].SessionNoteListItemTappedCommand);
        var provider = AppStart.Shown<SessionNoteViewModel>().Sections.SelectMany(s => s.SignatureItems).Last();
        await AppStart.Tap(provider.SectionTappedCommand);
        var sign = AppStart.Shown<SessionNoteSignatureViewModel>();
        // The picker, pad and clear button are the page's own controls, driven directly as a user
        // would drive them.
        var (picker, pad, clear) = SignaturePage();
        // A signature made before any signer is chosen stays when one is chosen.
        pad.AddStroke(Stroke);
        var alerts = PhonePlatform.Alerts.Count;
        picker.SelectedIndex = 1;
        await AppStart.Settle();
        // The tuple is (alerts raised since the count, pad still has points); it must be (0,
        // true).
        Assert.Equal((0, true), (PhonePlatform.Alerts.Count - alerts, pad.Points.Any()));
        pad.Clear();
        // Index 0 also picks a signer, so the strokes drawn next belong to a chosen signer.
        picker.SelectedIndex = 0;
        pad.AddStroke(Stroke);

        alerts = PhonePlatform.Alerts.Count;
        // No answer is set, so the question is declined: the picker goes back to index 0 and the
        // strokes stay.
        picker.SelectedIndex = 1;
        await AppStart.Settle();
        Assert.Equal($"{Resource.ClearSignature}: {Resource.ChangingTheParticipantNameWillClearTheirSignature}", AlertSince(alerts));
        Assert.Equal((0, true), (picker.SelectedIndex, pad.Points.Any()));

        // Accepting change-and-clear lets index 1 take effect, which empties the pad and turns
        // HasSignature off.
        PhonePlatform.Answer(Resource.ChangeAndClear);
        picker.SelectedIndex = 1;
        await AppStart.Settle();
        Assert.Equal(("Sam Ortiz", false, false), (sign.SelectedProvider.FullName, pad.Points.Any(), sign.HasSignature));

        pad.AddStroke(Stroke);
        PhonePlatform.Answer(Resource.ClearBoth);
        alerts = PhonePlatform.Alerts.Count;
        ((IButtonController)clear).SendPressed();
        await AppStart.Settle();
        Assert.Equal($"{Resource.ClearNameAndSignature}: {Resource.ClearingTheParticipantNameWillAlsoClearTheirSignature}", AlertSince(alerts));
        Assert.Equal((null, false), (sign.SelectedProvider, pad.Points.Any()));

        // So does one made after the signer was cleared.
        pad.AddStroke(Stroke);
        alerts = PhonePlatform.Alerts.Count;
        picker.SelectedIndex = 0;
        await AppStart.Settle();
        Assert.Equal((0, true), (PhonePlatform.Alerts.Count - alerts, pad.Points.Any()));
    }

    [Fact]
    public async Task ConfirmingAnAppointmentSendsItsTimesAndRefusesAnEndBeforeTheStart()
    {
        // The past appointment has no session to end, so its notes list is pushed as End session pushes it.
        await AppStart.StartAsync(_backend);
        await AppStart.Shown<AppointmentSearchViewModel>().CoreMethods.PushPageModel<SessionNotesListViewModel>(new EventModel { Id = 3000 });
        var list = AppStart.Shown<SessionNotesListViewModel>();
        // The list loads after it is shown, so the test polls for the past appointment's single
        // group.
        await AppStart.Until(() => list.SessionNoteGroupedItems.Count == 1);

        // Its required note is saved, so Continue asks nothing.
        Assert.True(list.SessionNoteGroupedItems[0][0].RequiredInfoComplete);
        var alerts = PhonePlatform.Alerts.Count;
        await AppStart.Tap(list.ContinueToAppointmentCompleteCommand);
        // No alert appears after the saved count.
        Assert.Empty(PhonePlatform.Alerts.Skip(alerts));

        var complete = AppStart.Shown<AppointmentCompleteViewModel>();
        // The past appointment started at 14:00 and lasted one hour, and only the provider signed
        // it.
        Assert.Equal(("Milo Carter", new TimeSpan(14, 0, 0), TimeSpan.FromHours(1)), (complete.ClientName, complete.StartTime, complete.TotalTimeWorked));
        Assert.Equal((false, true), (complete.HasClientSignature, complete.HasProviderSignature));
        // The summary group's title is the template's name followed by its billing line in
        // parentheses.
        Assert.Equal("Session summary (97153 Adaptive behavior treatment)", complete.SessionNoteSummaryGroups.Single().Title);
        Assert.Contains("Manding at 80% independent.", PhonePlatform.Describe());

        // The times change only in edit mode.
        var times = AppStart.Descendants(PhonePlatform.ShownPage).OfType<SfTextInputLayout>().Where(t => t.BindingContext == complete).ToList();
        Assert.Equal(2, times.Count);
        Assert.All(times, t => Assert.True(t.InputTransparent));
        await AppStart.Tap(complete.EditButtonTappedCommand);
        Assert.All(times, t => Assert.False(t.InputTransparent));
        ((TimePicker)times[1].InputView).Time = new TimeSpan(13, 0, 0);
        alerts = PhonePlatform.Alerts.Count;
        await AppStart.Tap(complete.ConfirmCommand);
        Assert.StartsWith($"{Resource.Error}: ", AlertSince(alerts));
        Assert.Same(complete, AppStart.Shown<AppointmentCompleteViewModel>());

        ((TimePicker)times[0].InputView).Time = new TimeSpan(14, 15, 0);
        ((TimePicker)times[1].InputView).Time = new TimeSpan(15, 30, 0);
        await AppStart.Tap(complete.ConfirmCommand);
        // Shown throws unless the appointment list is what the user sees, so this line asserts
        // that confirming returned there.
        AppStart.Shown<AppointmentSearchViewModel>();
        var confirmed = (await Appointments.GetAppointmentsAsync()).Single(a => a.EventId == 3000);
        // The day comes from the appointment's local start, so the expected times fall on the same
        // calendar day: 14.25 hours is 14:15 and 15.5 hours is 15:30.
        var day = confirmed.StartUtc.ToLocalTime().Date;
        Assert.True(confirmed.IsFinal);
        Assert.Equal(day.AddHours(14.25).ToUniversalTime(), confirmed.ConfirmedStart.Value.ToUniversalTime());
        Assert.Equal(day.AddHours(15.5).ToUniversalTime(), confirmed.ConfirmedEnd.Value.ToUniversalTime());
    }

    /// <summary>The one alert shown after the first <paramref name="count"/>.</summary>
    private static string AlertSince(int count) => Assert.Single(PhonePlatform.Alerts.Skip(count));

    /// <summary>From the start: today's appointment, its session, End session.</summary>
    private async Task<SessionNotesListViewModel> OpenTodaysSessionNotes()
    {
        await AppStart.StartAsync(_backend);
        var search = AppStart.Shown<AppointmentSearchViewModel>();
        // Today's appointment is found by event id rather than by its position in the list.
        await AppStart.Tap(search.SearchResults.Single(a => a.EventId == BackendFixture.AppointmentId).AppointmentTappedCommand);
        await AppStart.Tap(AppStart.Shown<SessionDetailViewModel>().EndSessionCommand);
        var list = AppStart.Shown<SessionNotesListViewModel>();
        // The list fills after it is shown; two groups means both billing lines of today's
        // appointment have loaded.
        await AppStart.Until(() => list.SessionNoteGroupedItems.Count == 2);
        return list;
    }

    /// <summary>
    /// The picker and the pad are found by name. The clear button is taken as the only Button in
    /// the picker's parent StackLayout, so a second button there would make Single throw.
    /// </summary>
    private static (Picker Picker, SignaturePadView Pad, Button Clear) SignaturePage()
    {
        var page = PhonePlatform.ShownPage;
        var picker = (Picker)page.FindByName("ProviderPicker");
        return (picker, (SignaturePadView)page.FindByName("SignaturePad"), ((StackLayout)picker.Parent).Children.OfType<Button>().Single());
    }
}
