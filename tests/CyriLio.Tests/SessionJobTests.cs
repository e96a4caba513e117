/*
 * End-to-end tests of the session page and the pages it opens. Each test starts a fresh app
 * against the class's BackendFixture and reaches session 4001 from the appointment list. Helpers
 * open the session or its trial list through AppStart, open a trial's bottom drawer and pick an
 * option by title, and read the backend's latest session time or a target's details through a new
 * SessionProxy. Toasts are read from UserDialogs.Instance and alerts from PhonePlatform, whose
 * Answer sets the reply before the tap that raises a question. Graph and comment checks compare
 * with counts read before the action.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Bramenex.Api.Client.Enums;
using Bramenex.Api.Client.Models;
using Bramenex.Api.Client.Responses;
using CyriLio.Enums;
using CyriLio.Interfaces;
using CyriLio.Resources;
using CyriLio.ViewModels;
using CyriLio.ViewModels.Items.Trials;
using ElteFen.Core.Interfaces;
using ElteFen.Core.Models.AbcData;
using FreshMvvm;
using Platform;
using Xunit;

namespace CyriLio.Tests;

/// <summary>
/// The session page and what it opens, each job from the appointment list: the targets as index and
/// tree, the session timer, the trial list, a trial's drawer, graph all and ABC data.
/// </summary>
[Collection("app")]
public class SessionJobTests : IClassFixture<BackendFixture>
{
    /// <summary>
    /// The two glyphs PausePlayImage switches between: PauseGlyph is expected while the session
    /// timer runs, PlayGlyph once it stops.
    /// </summary>
    private const string PauseGlyph = "\uF04C";
    private const string PlayGlyph = "\uF04B";

    private readonly BackendFixture _backend;

    public SessionJobTests(BackendFixture backend) => _backend = backend;

    private Task<SessionDetailViewModel> OpenSession() => AppStart.OpenSession(_backend);

    private async Task<SessionTrialListViewModel> OpenTrialList() => await AppStart.OpenTrialList(await OpenSession());

    /// <summary>Opens a trial's drawer and taps one of its options.</summary>
    private static async Task Drawer(SessionTrialListViewModelBase list, BaseTrialViewModel trial, string option)
    {
        // The drawer must be open after the details-menu tap. The option is passed as the command
        // parameter, and Single fails unless exactly one option has that title.
        await AppStart.Tap(trial.OpenTrialDetailsMenuCommand);
        Assert.True(list.BottomDrawerIsOpen);
        await AppStart.Tap(list.BottomDrawerOptionTappedCommand, list.BottomDrawerOptions.Single(o => o.Title == option));
    }

    /// <summary>
    /// The backend's most recent session time entry, so it needs at least one entry.
    /// </summary>
    private async Task<SessionTime> LastSessionTime() =>
        (await _backend.SessionProxy().GetSessionInfoAsync(BackendFixture.SessionId)).Session.Times.Last();

    private async Task<SessionBundleLoadItemDetailsGetResponse> BackendDetails(int itemId) =>
        (await _backend.SessionProxy().GetSessionBundleLoadItemDetailsAsync(BackendFixture.SessionId)).Single(d => d.ItemId == itemId);

    /// <summary>
    /// Null when no toast has been shown.
    /// </summary>
    private static string LastToast => UserDialogs.Instance.Toasts.LastOrDefault();

    [Fact]
    public async Task TheSessionPageShowsTheTargetsAsIndexAndTreeAndTheUnresolvedComments()
    {
        var session = await OpenSession();

        Assert.Equal("Milo Carter", session.Title);
        // The index tab lists every target flat, in this order.
        Assert.Equal(new[] { "Receptive labeling", "Manding", "On-task behaviour", "Hand washing", "Tacting", "Sitting at table",
                "Brushing teeth", "Matching colours", "Transition tolerance", "Elopement", "Greeting peers" },
            session.ExpandedGroupedIndexTreeViewItems.Select(r => r.Name));

        await AppStart.Tap(session.TabTappedCommand, IndexTreeTabType.Tree);
        // The tree tab shows only the goal areas, folded.
        Assert.Equal(new[] { "Communication", "Daily living", "Elopement" }, session.ExpandedGroupedIndexTreeViewItems.Select(r => r.Name));
        var dailyLiving = session.ExpandedGroupedIndexTreeViewItems[1];
        // Expanding the second area puts its targets right after its row.
        await AppStart.Tap(session.ExpandCollapseGroupCommand, dailyLiving);
        Assert.Equal(new[] { "Communication", "Daily living", "On-task behaviour", "Hand washing", "Sitting at table", "Brushing teeth",
                "Transition tolerance", "Elopement" },
            session.ExpandedGroupedIndexTreeViewItems.Select(r => r.Name));
        // Tapping the goal area's row (the list's selection) folds it again.
        session.SelectedSessionItem = dailyLiving;
        await AppStart.Settle();
        // Three rows again: the three areas, all folded.
        Assert.Equal(3, session.ExpandedGroupedIndexTreeViewItems.Count);

        // A comment added elsewhere shows after a refresh, on the badge and under its target.
        var unresolved = session.UnresolvedMessageCount;
        // The comment is added at the backend for item 105, so the app shows it only after the
        // refresh.
        await _backend.SessionProxy().AddSessionItemCommentAsync(BackendFixture.SessionId, 105, "Model the tact first.");
        await AppStart.Tap(session.RefreshSessionDetailCommand);
        Assert.Equal(unresolved + 1, session.UnresolvedMessageCount);
        // The badge shows the new count as a line of its own in the described page.
        Assert.Contains(PhonePlatform.Describe().Split('\n'), line => line.Trim() == $"{unresolved + 1}");

        // The comments command asks which target to open. The reply is that target's choice,
        // titled with its name and comment count.
        PhonePlatform.Answer("Tacting (1)");
        await AppStart.Tap(session.OpenSessionCommentsCommand);
        Assert.Equal("Model the tact first.", Assert.Single(AppStart.Shown<TrialCommentsViewModel>().Comments).Comment);
    }

    [Fact]
    public async Task PlayStartsAndPausesTheSessionTimerAndEndSessionOpensTheNotes()
    {
        var session = await OpenSession();
        // Resolved from the app's container, so the test sees the trial timers the page created.
        var trialTimers = FreshIOC.Container.Resolve<ITrialTimerManager>();

        await AppStart.Tap(session.SessionPlayButtonCommand);
        Assert.Equal(PauseGlyph, session.PausePlayImage);
        // The end-session button shows while the session runs.
        Assert.Contains("END SESSION", PhonePlatform.Describe());
        var started = await LastSessionTime();
        Assert.Equal(LearnSessionTimeCommand.Start, started.Command);
        Assert.Null(started.End);
        // The start entry is stored without a latitude.
        Assert.Null(started.Latitude);
        // The target timed with the session starts with it.
        var synced = Assert.Single(await trialTimers.GetTrialTimersForSession(BackendFixture.SessionId, 106));
        Assert.True(synced.IsActive);
        Assert.Equal(started.Start, synced.Start);

        // Waits one second so the stopped duration is at least a second long.
        await Task.Delay(1000);
        await AppStart.Tap(session.SessionPlayButtonCommand);
        Assert.Equal(PlayGlyph, session.PausePlayImage);
        var stopped = await LastSessionTime();
        Assert.Equal(LearnSessionTimeCommand.Stop, stopped.Command);
        Assert.NotNull(stopped.End);
        Assert.False(Assert.Single(await trialTimers.GetTrialTimersForSession(BackendFixture.SessionId, 106)).IsActive);
        Assert.True(session.SessionDuration >= TimeSpan.FromSeconds(1));
        // The page shows the duration formatted as hh:mm:ss.
        Assert.Contains(session.SessionDuration.ToString(@"hh\:mm\:ss"), PhonePlatform.Describe());

        // The timer is started once more, so End session stops a running timer and the last
        // backend entry becomes Stop.
        await AppStart.Tap(session.SessionPlayButtonCommand);
        await AppStart.Tap(session.EndSessionCommand);
        Assert.Equal(LearnSessionTimeCommand.Stop, (await LastSessionTime()).Command);
        Assert.NotNull(AppStart.Shown<SessionNotesListViewModel>());
    }

    [Fact]
    public async Task ATargetOpensItsTrialListWhereATapAsksForTheSessionTimerAndResumeReadsTheAnswersAgain()
    {
        var session = await OpenSession();
        // Selecting a target row opens that target's trial list.
        session.SelectedSessionItem = session.ExpandedGroupedIndexTreeViewItems.Single(r => r.Name == "Manding");
        await AppStart.Settle();
        var list = AppStart.Shown<SessionTrialListViewModel>();
        var frequency = list.TrialList.OfType<FrequencyTrialViewModel>().Single(t => !t.IsBehavior);

        // Before the session timer runs a tap asks to start it; declined, nothing is counted.
        await AppStart.Tap(frequency.IncreaseFrequencyValueCommand);
        Assert.Equal($"{Resource.SessionTimerNotStartedTitle}: {Resource.SessionTimerNotStartedBody}", PhonePlatform.Alerts.Last());
        Assert.Equal(0, frequency.FrequencyScore);
        // With Yes answered, the next tap starts the session timer and counts the tap, and every
        // trial then marks the timer as active.
        PhonePlatform.Answer(Resource.Yes);
        await AppStart.Tap(frequency.IncreaseFrequencyValueCommand);
        Assert.Equal(1, frequency.FrequencyScore);
        Assert.Equal(LearnSessionTimeCommand.Start, (await LastSessionTime()).Command);
        Assert.All(list.TrialList, t => Assert.True(t.SessionTimerIsActive));

        // Back in the foreground the list reads its answers again.
        frequency.FrequencyScore = 9;
        // The resume reads the stored score again, so the in-memory 9 goes back to 1.
        PhonePlatform.Resume();
        await AppStart.Settle();
        Assert.Equal(1, frequency.FrequencyScore);

        // The pinned targets open over the list and close back to it.
        await AppStart.Tap(list.OpenPinnedTrialCommand);
        var pinned = AppStart.Shown<SessionTrialPinnedListViewModel>();
        // Exactly one target is pinned.
        Assert.Equal("Greeting peers", Assert.Single(pinned.TrialList).Title);
        await AppStart.Tap(pinned.ClosePinnedTrialPageCommand);
        Assert.Same(list, AppStart.Shown<SessionTrialListViewModel>());
    }

    [Fact]
    public async Task GraphTargetGraphsOnlyARunningSessionsTargetWithEnoughData()
    {
        var list = await OpenTrialList();
        var frequency = list.TrialList.OfType<FrequencyTrialViewModel>().Single(t => !t.IsBehavior);

        // With the session timer stopped, Graph target only closes the drawer and toasts a request
        // to start the timer.
        await Drawer(list, frequency, Resource.GraphTarget);
        Assert.False(list.BottomDrawerIsOpen);
        Assert.Equal(Resource.TrialGraphingDataStartTimer, LastToast);

        PhonePlatform.Answer(Resource.Yes);
        await AppStart.Tap(frequency.IncreaseFrequencyValueCommand);
        // Counted after the tap that starts the timer and scores 1, so graphing must add exactly
        // one point and record 1 as the last graphed data.
        var graphed = (await BackendDetails(102)).GraphValues?.Count() ?? 0;
        await Drawer(list, frequency, Resource.GraphTarget);
        Assert.Equal(Resource.GraphingSuccess, LastToast);
        var details = await BackendDetails(102);
        Assert.Equal(graphed + 1, details.GraphValues.Count());
        Assert.Equal(1, details.LastGraphedData);

        // Hand washing needs three trials first; task analysis has nothing to graph without data.
        await Drawer(list, list.TrialList.OfType<PercentIndependentTrialViewModel>().Single(), Resource.GraphTarget);
        // The percent-independent target needs at least three trials; the toast fills
        // MinimumTrialRequirement with that minimum.
        Assert.Equal(string.Format(Resource.MinimumTrialRequirement, 3), LastToast);
        await Drawer(list, list.TrialList.OfType<TaskAnalysisTrialViewModel>().Single(), Resource.GraphTarget);
        Assert.Equal(Resource.GraphingFailureZero, LastToast);
    }

    [Fact]
    public async Task TheDrawerShowsATargetsCommentsDetailsAndInstructions()
    {
        var list = await OpenTrialList();
        var score = list.TrialList.OfType<ScoreTrialViewModel>().Single();
        Assert.Equal("Receptive labeling", score.Title);

        await Drawer(list, score, Resource.Comment);
        var comments = AppStart.Shown<TrialCommentsViewModel>();
        Assert.Contains(comments.Comments, c => c.Comment == "Use three-picture arrays.");
        comments.NewComment = "Prefers blue cards.";
        await AppStart.Tap(comments.AddCommentCommand);
        Assert.Equal("Prefers blue cards.", comments.Comments.First().Comment);
        // The new comment is first in the page's list and is stored at the backend under the
        // current user's name.
        Assert.Contains((await BackendDetails(101)).Comments, c => c.Comment == "Prefers blue cards." && c.CommentBy == "Dana Reyes");
        // Back returns to the trial list, so the drawer can be opened again for the next option.
        await AppStart.Back();

        await Drawer(list, score, Resource.Details);
        var details = AppStart.Shown<TrialDetailViewModel>();
        Assert.Equal("Receptive labeling", details.Target.Name);
        Assert.Equal("Point to the named picture", details.GraphInfo.Description);
        await AppStart.Back();

        await Drawer(list, score, Resource.Instructions);
        var instruction = Assert.Single(AppStart.Shown<TrialInstructionsViewModel>().Instructions);
        Assert.Equal("Picture cards", instruction.Answer);
        Assert.Contains("Picture cards", PhonePlatform.Describe());
    }

    [Fact]
    public async Task GraphAllSortsTheTargetsAndSendsTheCheckedOnes()
    {
        var session = await OpenSession();
        // Starts the timer and scores one frequency tap, so exactly one target has data.
        await AppStart.Tap(session.SessionPlayButtonCommand);
        await AppStart.Tap((await AppStart.OpenTrialList(session)).TrialList.OfType<FrequencyTrialViewModel>().Single(t => !t.IsBehavior).IncreaseFrequencyValueCommand);
        await AppStart.Back();

        await AppStart.Tap(session.OpenGraphAllPageCommand);
        var graphAll = AppStart.Shown<GraphAllViewModel>();
        Assert.Equal(new[] { "Manding" }, graphAll.TargetItemsWithData.Select(t => t.TargetTitle));
        Assert.True(graphAll.TargetItemsWithData.Single().TargetIsChecked);
        // Without data a target starts checked only when it graphs a zero by itself.
        Assert.True(graphAll.TargetItemsWithoutData.Single(t => t.TargetTitle == "Receptive labeling").TargetIsChecked);
        Assert.False(graphAll.TargetItemsWithoutData.Single(t => t.TargetTitle == "Transition tolerance").TargetIsChecked);
        // Both of these are listed apart as targets that cannot be graphed.
        Assert.Contains(graphAll.TargetItemsCannotBeGraphed, t => t.TargetTitle == "Hand washing");
        Assert.Contains(graphAll.TargetItemsCannotBeGraphed, t => t.TargetTitle == "Brushing teeth");

        // Point counts per item before graphing; a null GraphValues counts as zero.
        var before = (await _backend.SessionProxy().GetSessionBundleLoadItemDetailsAsync(BackendFixture.SessionId))
            .ToDictionary(d => d.ItemId, d => d.GraphValues?.Count() ?? 0);
        await AppStart.Tap(graphAll.GraphAllCommand);
        Assert.Same(session, AppStart.Shown<SessionDetailViewModel>());
        var after = (await _backend.SessionProxy().GetSessionBundleLoadItemDetailsAsync(BackendFixture.SessionId))
            .ToDictionary(d => d.ItemId, d => d.GraphValues?.Count() ?? 0);
        // Only checked targets gain a point: 102, which has data, and 101, checked without data.
        // 109 and 104 stay unchanged.
        Assert.Equal(before[102] + 1, after[102]);
        Assert.Equal(before[101] + 1, after[101]);
        Assert.Equal(before[109], after[109]);
        Assert.Equal(before[104], after[104]);
    }

    [Fact]
    public async Task AbcDataOpensTheSessionsBehavioursOrSaysItIsNotSetUp()
    {
        var list = await OpenTrialList();

        // The session timer must run first: declined, nothing opens.
        await AppStart.Tap(list.AbcToolbarTappedCommand);
        Assert.Equal($"{Resource.SessionTimerNotStartedTitle}: {Resource.SessionTimerNotStartedBody}", PhonePlatform.Alerts.Last());
        Assert.Same(list, AppStart.Shown<SessionTrialListViewModel>());
        PhonePlatform.Answer(Resource.Yes);
        await AppStart.Tap(list.AbcToolbarTappedCommand);
        // The sample session has one ABC behaviour.
        Assert.Equal("Elopement", Assert.Single(AppStart.Shown<AbcDataBehaviorSelectionViewModel>().Behaviors).Name);
        await AppStart.Back();

        // The sample data has no session without ABC templates, so 4001's are taken out of the app's database.
        await FreshIOC.Container.Resolve<IDatabaseProxy>().DeleteWhereAsync<SessionItemAbcTemplateModel>(m => m.SessionId == BackendFixture.SessionId);
        // With its templates gone from the local database, the toolbar toasts that ABC data is not
        // set up and stays on the list. The timer was already started by the earlier Yes.
        await AppStart.Tap(list.AbcToolbarTappedCommand);
        Assert.Equal(Resource.AbcDataCollectionNotSetup, LastToast);
        Assert.Same(list, AppStart.Shown<SessionTrialListViewModel>());
    }
}
