using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CyriLio.ViewModels;
using CyriLio.ViewModels.Items.Trials;
using FreshMvvm;
using Xunit;

namespace CyriLio.Tests;

[Collection("app")]
public class TrialResponseTests : IClassFixture<BackendFixture>
{
    private readonly BackendFixture _backend;

    public TrialResponseTests(BackendFixture backend)
    {
        _backend = backend;
    }

    // The trial list as the app opens it: its Init builds the cards and restores their answers.
    private static async Task<T> Card<T>(SessionTrialListViewModel list) where T : BaseTrialViewModel =>
        (T)list.TrialList.Single(t => t is T && !t.IsBehavior);

    private static async Task<SessionTrialListViewModel> OpenTrialList()
    {
        var list = FreshIOC.Container.Resolve<SessionTrialListViewModel>();
        list.Init(Tuple.Create(BackendFixture.SessionId, Guid.Empty));
        for (var i = 0; i < 100 && UserDialogs.Instance.IsLoading; i++) await Task.Delay(50);
        await Task.Delay(100);
        return list;
    }

    [Fact]
    public async Task AnAnswerOfEachKindIsSavedAndRestored()
    {
        var app = await AppServices.StartAsync(_backend);
        var list = await OpenTrialList();
        Assert.Equal(9, list.TrialList.Count(t => !t.IsBehavior));

        var score = await Card<ScoreTrialViewModel>(list);
        score.ScoreValue = "7";
        (await Card<RateTrialViewModel>(list)).RateValue = 3;
        (await Card<FrequencyTrialViewModel>(list)).FrequencyScore = 5;
        (await Card<RateScaleTrialViewModel>(list)).SelectedScaleValue = 4;
        var percentCorrect = await Card<PercentCorrectTrialViewModel>(list);
        percentCorrect.CurrentTrialItem.IsCorrect = true;
        percentCorrect.CurrentTrialPrompts.First().IsPositive = false;
        var independent = await Card<PercentIndependentTrialViewModel>(list);
        independent.CurrentTrialPrompts.Single(p => p.Id == -1).IsPositive = true;
        var sampling = await Card<TimeSamplingTrialViewModel>(list);
        sampling.CurrentIntervalItem.IsCorrect = false;
        var task = await Card<TaskAnalysisTrialViewModel>(list);
        var taskPrompt = task.CurrentTrialPrompts.First();
        taskPrompt.IsPositive = true;
        foreach (var card in list.TrialList.Where(t => !t.IsBehavior))
            await app.Trials.SaveTrialResponse(card);

        var reopened = await OpenTrialList();

        Assert.Equal("7", (await Card<ScoreTrialViewModel>(reopened)).ScoreValue);
        Assert.Equal(3, (await Card<RateTrialViewModel>(reopened)).RateValue);
        Assert.Equal(5, (await Card<FrequencyTrialViewModel>(reopened)).FrequencyScore);
        Assert.Equal(4, (await Card<RateScaleTrialViewModel>(reopened)).SelectedScaleValue);
        var answer = Assert.Single((await Card<PercentCorrectTrialViewModel>(reopened)).PercentCompleteAnswers, a => a.TrialNumber == 1);
        Assert.True(answer.IsCorrect);
        Assert.False(answer.PromptChoices.First().IsPositive);
        Assert.Equal(-1, (await Card<PercentIndependentTrialViewModel>(reopened)).PercentIndependentResponses.Single(r => r.TrialNumber == 1).SelectedPrompt.Id);
        Assert.False((await Card<TimeSamplingTrialViewModel>(reopened)).TimeSampleIntervalResponses.Single(r => r.TrialNumber == 1).IsCorrect);
        Assert.Equal(taskPrompt.Id, (await Card<TaskAnalysisTrialViewModel>(reopened)).TaskAnalysisResponses.Single(r => r.TrialNumber == 1).SelectedPrompt.Id);
        Assert.Single(await app.Database.WhereAsync<ElteFen.Core.Models.SessionTrialItems.DurationTrialModel>(d => d.BundleItemId == 106));
    }
}
