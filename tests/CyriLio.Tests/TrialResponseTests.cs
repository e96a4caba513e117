/*
 * Runs a session, answers one trial card of each kind through the commands their templates bind,
 * then leaves the trial list and opens it again. It asserts that each answer comes back in a fresh
 * view model, so the values must come from stored data. `Card` picks the single non-behavior card
 * of a given type. `Marked` turns prompt answers into one string of positive prompt titles per
 * trial, which makes them easy to compare.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyriLio.Models.Trials;
using CyriLio.ViewModels;
using CyriLio.ViewModels.Items.Trials;
using ElteFen.Core.Interfaces;
using ElteFen.Core.Models.SessionTrialItems;
using FreshMvvm;
using Platform;
using Xamarin.Forms;
using Xunit;

namespace CyriLio.Tests;

[Collection("app")]
public class TrialResponseTests : IClassFixture<BackendFixture>
{
    private readonly BackendFixture _backend;

    public TrialResponseTests(BackendFixture backend) => _backend = backend;

    /// <summary>
    /// `Single` throws unless exactly one non-behavior card of type T is in the list.
    /// </summary>
    private static T Card<T>(SessionTrialListViewModel list) where T : BaseTrialViewModel =>
        list.TrialList.OfType<T>().Single(t => !t.IsBehavior);

    // The titles of the prompts marked in each answer, by trial.
    private static string[] Marked(IEnumerable<PromptChoiceAnswer> answers) =>
        answers.OrderBy(a => a.TrialNumber).Select(a => string.Join(",", a.PromptChoices.Where(p => p.IsPositive == true).Select(p => p.Title))).ToArray();

    /// <summary>
    /// Every card answered through the commands its template binds while the session runs, then the
    /// trial list opened again from the session page.
    /// </summary>
    [Fact]
    public async Task AnAnswerOfEachKindIsSavedAndRestored()
    {
        var session = await AppStart.OpenSession(_backend);
        // Play is tapped before the list opens, so the cards are answered while the session runs.
        await AppStart.Tap(session.SessionPlayButtonCommand);
        var list = await AppStart.OpenTrialList(session);
        // The nine cards are one each of Score, Rate, Frequency, RateScale, TimeSampling,
        // Duration, PercentCorrect, PercentIndependent and TaskAnalysis, which are answered below.
        Assert.Equal(9, list.TrialList.Count(t => !t.IsBehavior));

        // A score is kept when its entry is closed again.
        var score = Card<ScoreTrialViewModel>(list);
        var scoreEntry = AppStart.Descendants(PhonePlatform.ShownPage).OfType<Entry>().Single(e => e.BindingContext == score);
        // The entry goes with the command as its parameter, and the text is set between the two
        // taps, so the second tap sees "7".
        await AppStart.Tap(score.ModifyScoreTrialCommand, scoreEntry);
        scoreEntry.Text = "7";
        await AppStart.Tap(score.ModifyScoreTrialCommand, scoreEntry);
        await AppStart.Tap(Card<RateTrialViewModel>(list).IncreaseRateValueCommand);
        await AppStart.Tap(Card<FrequencyTrialViewModel>(list).IncreaseFrequencyValueCommand);
        // Commands take string parameters, while the stored values are typed, so "4" is read back
        // at the end as `SelectedScaleValue` 4.
        await AppStart.Tap(Card<RateScaleTrialViewModel>(list).RatingScaleSelectionChangedCommand, "4");
        await AppStart.Tap(Card<TimeSamplingTrialViewModel>(list).CurrentIntervalItem.ResponseFromTimeSamplingAnswerCommand, "False");
        // Timed with the session, the duration stops at its own button.
        await AppStart.Tap(Card<DurationTrialViewModel>(list).ToggleTrialTimerCommand);

        var percentCorrect = Card<PercentCorrectTrialViewModel>(list);
        // The first prompt is marked negative before the trial is answered "True". After
        // reopening, trial 1 is correct with that prompt not positive, and `CurrentTrial` has
        // moved from 1 to 2.
        await AppStart.Tap(percentCorrect.NegativeSelectedForPromptCommand, percentCorrect.CurrentTrialPrompts.First());
        await AppStart.Tap(percentCorrect.CurrentTrialItem.ResponseSelectedFromTrialAnswerCommand, "True");
        Assert.Equal(2, percentCorrect.CurrentTrial);

        // Two percent independent trials, each with a prompt of its own.
        var independent = Card<PercentIndependentTrialViewModel>(list);
        // A third trial is left unanswered, so `Marked` yields "" for it after reopening.
        await AppStart.Tap(independent.ResponseSelectedCommand, independent.CurrentTrialPrompts.Single(p => p.Title == "Full physical"));
        await AppStart.Tap(independent.ResponseSelectedCommand, independent.CurrentTrialPrompts.Single(p => p.Title == "Verbal"));

        // The chain's first step, then its current step, which offers the item's prompts with IND, NR and ERR.
        var task = Card<TaskAnalysisTrialViewModel>(list);
        // "Verbal" then "IND" move `CurrentTrial` 1→2→3. After reopening, the IND answer's title
        // reads "Independent", and the two unanswered steps give "".
        await AppStart.Tap(task.ResponseSelectedCommand, task.CurrentTrialPrompts.Single(p => p.Title == "Verbal"));
        Assert.Equal(2, task.CurrentTrial);
        await AppStart.Tap(task.ResponseSelectedCommand, task.CurrentTrialPrompts.Single(p => p.UserTitle == "IND"));
        Assert.Equal(3, task.CurrentTrial);

        // `NotSame` confirms that reopening built a new view model rather than reusing the one
        // that was answered.
        await AppStart.Back();
        var reopened = await AppStart.OpenTrialList(session);
        Assert.NotSame(list, reopened);

        Assert.Equal("7", Card<ScoreTrialViewModel>(reopened).ScoreValue);
        // A single tap on each increase command shows up as 1 after reopening.
        Assert.Equal(1, Card<RateTrialViewModel>(reopened).RateValue);
        Assert.Equal(1, Card<FrequencyTrialViewModel>(reopened).FrequencyScore);
        Assert.Equal(4, Card<RateScaleTrialViewModel>(reopened).SelectedScaleValue);
        Assert.False(Card<TimeSamplingTrialViewModel>(reopened).TimeSampleIntervalResponses.Single(r => r.TrialNumber == 1).IsCorrect);
        // The duration is checked as one stored `DurationTrialModel` row for bundle item 106
        // rather than through its card.
        Assert.Single(await FreshIOC.Container.Resolve<IDatabaseProxy>().WhereAsync<DurationTrialModel>(d => d.BundleItemId == 106));
        // The `Assert.Single` predicate overload returns the one answer whose trial number is 1.
        var answer = Assert.Single(Card<PercentCorrectTrialViewModel>(reopened).PercentCompleteAnswers, a => a.TrialNumber == 1);
        Assert.True(answer.IsCorrect);
        Assert.False(answer.PromptChoices.First().IsPositive);
        Assert.Equal(new[] { "Full physical", "Verbal", "" }, Marked(Card<PercentIndependentTrialViewModel>(reopened).PercentIndependentResponses));
        Assert.Equal(new[] { "Verbal", "Independent", "", "" }, Marked(Card<TaskAnalysisTrialViewModel>(reopened).TaskAnalysisResponses));
    }
}
