/*
 * Restores a trial view model's saved state when a session item is reopened. It first fills the
 * shared header and session-timer fields and folds the trial timers into a total duration and a
 * latest entry. It then branches on the learn type, loads this user's saved records for the
 * session and bundle item, and maps them onto the concrete view model. Repeated-trial types
 * rebuild their per-trial answer lists, hook each answer's change event back to this manager's
 * update methods, and choose the trial to resume on. Any exception is reported with context and
 * not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

using Bramenex.Api.Client;
using Bramenex.Api.Client.Enums;

using ElteFen.Core.Interfaces;
using ElteFen.Core.Models;
using ElteFen.Core.Models.SessionDataSet;
using ElteFen.Core.Models.SessionTrialItems;
using CyriLio.Interfaces;
using CyriLio.Models.Trials;
using CyriLio.Resources;
using CyriLio.Services;
using CyriLio.ViewModels.Items.Trials;

namespace CyriLio.Managers
{
    public partial class TrialManager : ITrialManager
    {
        /// <summary>
        /// The caller must pass a view model whose concrete type matches its LearnType, because
        /// each case casts it. A mismatch throws InvalidCastException, which the catch below
        /// reports, leaving vm with only the fields set before the throw.
        /// </summary>
        public async Task RestoreTrialResponses(
            BaseTrialViewModel vm,
            BundleItemModel bundleItem,
            SessionBundleLoadItems_DatumModel datum,
            SessionTimerModel timer,
            IEnumerable<TrialTimerModel> trialTimers)
        {
            try
            {
                // Every query below filters on this id together with the session and bundle item,
                // so only the current user's saved records are restored.
                var userId = _userManager.CurrentUser.Id;
                vm.Title = bundleItem?.Name;
                // A null datum leaves Description null rather than failing.
                vm.Description = datum?.ValueType.ToString();
                vm.SessionTimerIsActive = timer?.IsActive ?? false;
                // These two flags are read again further down to decide whether restored
                // percent-correct and time-sampling answers may still be edited.
                vm.SessionTimerExists = timer != null;

                // The newest timer entry by TimeStamp decides whether the item's own timer shows
                // as running. It is null when trialTimers is null or empty, which reads as not
                // running.
                var latestTimerStart = trialTimers?.OrderByDescending(t => t.TimeStamp).FirstOrDefault();

                TimeSpan totalDuration = TimeSpan.Zero;

                if (trialTimers?.Any() == true)
                {
                    // Elapsed time is the sum over all timer entries, so entries of 30 s and 45 s
                    // give a DurationSpan of 75 s.
                    totalDuration = TimeSpan.FromSeconds(trialTimers.Sum(t => t.Duration.TotalSeconds));
                }

                // Learn types with no case here get only the common fields set above.
                switch (vm.LearnType)
                {
                    case LearnItemType.Score:
                        var existingScoreTrial = await _databaseProxy.FirstOrDefaultAsync<ScoreTrialModel>(
                            i => i.SessionId == vm.SessionId
                            && i.BundleItemId == vm.BundleItemId
                            && i.UserId == userId);

                        var scoreVm = (ScoreTrialViewModel)vm;

                        // The prompts are read before the saved trial is applied so the choices
                        // can be marked in place.
                        var promptsList = (await GetTrialPromptChoices(vm.SessionId, vm.BundleItemId)).ToList();

                        // A missing saved trial shows as the text "0".
                        scoreVm.ScoreValue = existingScoreTrial?.ScoreValue.ToString() ?? "0";

                        if (existingScoreTrial != null)
                        {
                            foreach (var prompt in promptsList)
                            {
                                // A prompt id found in both lists ends up positive because that
                                // check comes first. A prompt in neither list keeps the IsPositive
                                // value it had when loaded.
                                var wasPositive = existingScoreTrial.PositivePromptIds.Contains(prompt.Id);
                                var wasNegative = existingScoreTrial.NegativePromptIds.Contains(prompt.Id);

                                if (wasPositive)
                                {
                                    prompt.IsPositive = true;
                                }
                                else if (wasNegative)
                                {
                                    prompt.IsPositive = false;
                                }
                            }
                        }

                        // The marked list is wrapped in a new collection, replacing any earlier
                        // prompt collection on the view model.
                        scoreVm.ScoreTrialPrompts = new ObservableCollection<TrialPrompt>(promptsList);
                        break;

                    case LearnItemType.Rate:
                        var rateTrial = await _databaseProxy.FirstOrDefaultAsync<RateTrialModel>(
                            i => i.SessionId == vm.SessionId
                            && i.BundleItemId == vm.BundleItemId
                            && i.UserId == userId);

                        var rateVm = (RateTrialViewModel)vm;
                        rateVm.DurationSpan = totalDuration;
                        rateVm.RateValue = rateTrial?.Score ?? 0;
                        rateVm.TimerIsActive = latestTimerStart?.IsActive ?? false;
                        // RefreshTimer runs only after the duration and running flag are set, so
                        // the displayed timer uses the restored values.
                        rateVm.RefreshTimer();
                        break;

                    case LearnItemType.Frequency:
                        // Only the first matching record is used. A null result or an empty query
                        // leaves the score at 0.
                        var freqTrial = (await _databaseProxy.WhereAsync<FrequencyTrialModel>(
                            i => i.SessionId == vm.SessionId
                            && i.BundleItemId == vm.BundleItemId
                            && i.UserId == userId))?.FirstOrDefault();

                        ((FrequencyTrialViewModel)vm).FrequencyScore = freqTrial?.Score ?? 0;
                        break;

                    case LearnItemType.RatingScale:
                        var ratingTrial = (await _databaseProxy.WhereAsync<RatingScaleTrialModel>(
                            i => i.SessionId == vm.SessionId
                            && i.BundleItemId == vm.BundleItemId
                            && i.UserId == userId))?.FirstOrDefault();

                        var rateScaleVm = (RateScaleTrialViewModel)vm;
                        // Rating is assigned as is, so no saved record leaves no scale value
                        // selected.
                        rateScaleVm.SelectedScaleValue = ratingTrial?.Rating;
                        break;

                    case LearnItemType.Duration:
                        var durationTrial = (await _databaseProxy.WhereAsync<DurationTrialModel>(
                            i => i.SessionId == vm.SessionId
                            && i.BundleItemId == vm.BundleItemId
                            && i.UserId == userId))?.FirstOrDefault();

                        var durationVm = (DurationTrialViewModel)vm;
                        // Only the aggregated timer data is pushed to this view model.
                        durationVm.DurationSpan = totalDuration;
                        durationVm.TimerIsActive = latestTimerStart?.IsActive ?? false;
                        durationVm.RefreshTimer();
                        break;

                    case LearnItemType.PercentCorrect:
                        var percentTrialsList = (await _databaseProxy.WhereAsync<PercentCorrectTrialModel>(
                            i => i.SessionId == vm.SessionId
                            && i.BundleItemId == vm.BundleItemId
                            && i.UserId == userId))?.ToList();

                        var percentVm = (PercentCorrectTrialViewModel)vm;
                        // The reset and the clear run even when nothing was saved. Restoring twice
                        // therefore does not duplicate answers, and a fresh item starts at trial
                        // 1.
                        percentVm.CurrentTrial = 1;
                        percentVm.PercentCompleteAnswers.Clear();

                        if (percentTrialsList != null && percentTrialsList.Any())
                        {
                            // Prompt choices are loaded once. Each saved trial then gets its own
                            // PercentCorrectTrialPrompt copies, so marking one trial does not
                            // change another.
                            var percentPromptsList = (await GetTrialPromptChoices(vm.SessionId, vm.BundleItemId)).ToList();

                            foreach (var trial in percentTrialsList.OrderBy(t => t.TrialIndex))
                            {
                                var answerPrompts = new List<PercentCorrectTrialPrompt>();

                                foreach (var prompt in percentPromptsList)
                                {
                                    var answerPrompt = new PercentCorrectTrialPrompt
                                    {
                                        Id = prompt.Id,
                                        Title = prompt.UserTitle,
                                        SortOrder = prompt.SortOrder,
                                    };

                                    var wasPositive = trial.PositivePromptIds.Contains(prompt.Id);

                                    var wasNegative = trial.NegativePromptIds.Contains(prompt.Id);

                                    if (wasPositive)
                                    {
                                        answerPrompt.IsPositive = true;
                                    }
                                    else if (wasNegative)
                                    {
                                        answerPrompt.IsPositive = false;
                                    }

                                    answerPrompts.Add(answerPrompt);
                                }

                                // The max label is the bundle item's trial count when it is
                                // positive, otherwise the NoMax resource text.
                                var maxTrials = bundleItem?.Trials > 0 ? $"{bundleItem.Trials}" : Resource.NoMax;

                                // Restored answers can only be changed while a session timer
                                // exists and is active.
                                var newAnswer = new PercentCorrectTrialAnswer
                                {
                                        TrialNumber = trial.TrialIndex,
                                        TrialMax = maxTrials,
                                        IsCorrect = trial.IsPositive,
                                        PromptChoices = new ObservableCollection<PercentCorrectTrialPrompt>(
                                        answerPrompts.OrderBy(ap => ap.SortOrder)),
                                        CanBeModified = vm.SessionTimerExists && vm.SessionTimerIsActive,
                                };

                                // Each restored answer reports later selections back through
                                // UpdateTrialResult with this view model.
                                newAnswer.AnswerSelected += answer => UpdateTrialResult(vm, answer);

                                percentVm.PercentCompleteAnswers.Add(newAnswer);
                            }

                            var lastTrial = percentTrialsList.Max(t => t.TrialIndex);
                            // The view resumes on the trial after the highest saved index unless
                            // that index already reaches MaxTrialCount. For example, saved trials
                            // 1–3 with a max of 10 resume at 4, and 10 saved of 10 stay at 10.
                            percentVm.CurrentTrial = (lastTrial >= percentVm.MaxTrialCount) ? lastTrial : lastTrial + 1;
                        }

                        // Called after CurrentTrial is settled so it loads the answer for the
                        // resume trial.
                        await percentVm.LoadCurrentTrialAnswer();
                        break;

                    case LearnItemType.TaskAnalysis:
                        // Saved records are sorted by TrialIndex. Here each record stands for one
                        // selected prompt within a trial, not one trial.
                        var allTasks = (await _databaseProxy.WhereAsync<TaskAnalysisTrialModel>(
                            i => i.SessionId == vm.SessionId
                            && i.BundleItemId == vm.BundleItemId
                            && i.UserId == userId))?.OrderBy(t => t.TrialIndex).ToList();

                        var taskVm = (TaskAnalysisTrialViewModel)vm;

                        // Tasks are fetched only when the view model has none yet. An existing
                        // list is reused, and its length sets the trial count.
                        taskVm.TrialTasks ??= (await GetTaskAnalysisTrialTasks(vm.SessionId, vm.BundleItemId)).ToList();

                        taskVm.MaxTrialCount = taskVm.TrialTasks.Count;

                        taskVm.TaskAnalysisResponses.Clear();

                        // The counter is reset before the loop because it is recounted from the
                        // tasks' IsCurrentFocus flags.
                        taskVm.FocusItemCount = 0;

                        // One answer row is built per task, numbered from 1. The title is taken by
                        // list position (i-1), while the prompts come from the task whose
                        // TrialIndex equals i.
                        for (int i = 1; i <= taskVm.MaxTrialCount; i++)
                        {
                            var newAnswer = new TaskAnalysisAnswer
                            {
                                PromptChoices = new ObservableCollection<TrialPrompt>(),
                                TrialNumber = i,
                                TrialTitle = taskVm.TrialTasks[i-1].Title,
                            };

                            newAnswer.PromptSelectionChanged += prompt => UpdateTrialPromptSelections(vm, prompt);

                            var task = taskVm.TrialTasks?.FirstOrDefault(t => t.TrialIndex == i);

                            if (task?.IsCurrentFocus is true)
                            {
                                taskVm.FocusItemCount++;
                            }

                            // ForTrial produces the prompt entry for trial i, passing the task's
                            // focus flag along. A task with no prompts yields an answer with an
                            // empty choice list.
                            task?.Prompts?.ForEach(p => newAnswer.PromptChoices.Add(p.ForTrial(i, task.IsCurrentFocus)));

                            taskVm.TaskAnalysisResponses.Add(newAnswer);
                        }

                        // With no saved records the view opens on trial 1.
                        int? lastTrialCount = 1;

                        if (allTasks != null && allTasks.Any())
                        {
                            foreach (var entity in allTasks)
                            {
                                // A saved record marks the prompt positive only if an answer with
                                // its TrialIndex and a choice with its PromptId both exist;
                                // otherwise the record is skipped.
                                var savedPrompt = taskVm.TaskAnalysisResponses?.FirstOrDefault(t => t.TrialNumber == entity.TrialIndex)?.PromptChoices?.FirstOrDefault(p => p.Id == entity.PromptId);

                                if (savedPrompt != null)
                                {
                                    savedPrompt.IsPositive = true;
                                }
                            }

                            // Unlike percent correct and percent independent, this resumes on the
                            // highest saved trial itself, not the next one.
                            lastTrialCount = allTasks.Max(t => t.TrialIndex);

                            // Each answer's choices are replaced by a new collection sorted by
                            // SortOrder. This happens only when saved records exist.
                            taskVm.TaskAnalysisResponses.ForEach(ta => ta.PromptChoices = new ObservableCollection<TrialPrompt>(ta.PromptChoices.OrderBy(p => p.SortOrder)));
                        }

                        taskVm.CountPromptsAsNegative = await GetPromptsAsNegative(vm.SessionId, vm.BundleItemId);

                        // CurrentTrial is set before LoadCurrentTrialAnswer so the matching answer
                        // row is the one loaded.
                        taskVm.CurrentTrial = lastTrialCount.Value;

                        taskVm.LoadCurrentTrialAnswer();
                        break;

                    case LearnItemType.PercentIndependent:
                        var percentIndTrials = (await _databaseProxy.WhereAsync<PercentIndependentTrialModel>(
                            i => i.SessionId == vm.SessionId
                            && i.BundleItemId == vm.BundleItemId
                            && i.UserId == userId))?.OrderBy(t => t.TrialIndex).ToList();

                        var percentIndVm = (PercentIndependentTrialViewModel)vm;
                        // Responses are cleared first so a repeat restore rebuilds the list
                        // instead of appending to it.
                        percentIndVm.PercentIndependentResponses.Clear();

                        int nextTrial = 1;
                        if (percentIndTrials != null && percentIndTrials.Any())
                        {
                            // The prompt choices are fetched once; every trial's answer gets copies
                            // of its own.
                            var percentIndPrompts = (await GetTrialPromptChoices(vm.SessionId, vm.BundleItemId, true)).ToList();

                            string maxTrials = bundleItem.Trials > 0 ? $"{bundleItem.Trials}" : Resource.NoMax;

                            // Each saved record becomes its own answer row, numbered by its
                            // TrialIndex, with its saved prompt marked positive.
                            foreach (var indEntity in percentIndTrials)
                            {
                                var newAnswer = new PercentIndependentTrialAnswer
                                {
                                    PromptChoices = new ObservableCollection<TrialPrompt>(),
                                    TrialNumber = indEntity.TrialIndex,
                                    MaxText = maxTrials,
                                };

                                newAnswer.PromptSelectionChanged += prompt => UpdateIndependentTrialResult(vm, prompt);

                                percentIndPrompts.ForEach(p => newAnswer.PromptChoices.Add(p.ForTrial(indEntity.TrialIndex)));

                                var savedPrompt = newAnswer.PromptChoices?.FirstOrDefault(p => p.Id == indEntity.PromptId);

                                if (savedPrompt != null)
                                {
                                    savedPrompt.IsPositive = true;
                                }

                                percentIndVm.PercentIndependentResponses.Add(newAnswer);
                            }

                            // Resume on the trial after the highest saved index. Saved indexes 1,
                            // 2 and 5 give trial 6.
                            nextTrial = percentIndTrials.Max(t => t.TrialIndex) + 1;

                            // Choices are re-sorted by SortOrder into new collections after all
                            // rows are built.
                            percentIndVm.PercentIndependentResponses.ForEach(tvm => tvm.PromptChoices = new ObservableCollection<TrialPrompt>(tvm.PromptChoices.OrderBy(p => p.SortOrder)));
                        }

                        percentIndVm.CurrentTrial = nextTrial;

                        // Awaited after CurrentTrial is set so the answer for the resume trial is
                        // loaded.
                        await percentIndVm.LoadCurrentIndTrialAnswer();
                        break;

                    case LearnItemType.TimeSampling:
                        var allTrials = (await _databaseProxy.WhereAsync<TimeSamplingTrialModel>(
                            i => i.SessionId == vm.SessionId
                            && i.BundleItemId == vm.BundleItemId
                            && i.UserId == userId))?.OrderBy(t => t.TrialIndex).ToList();

                        var sampleVm = (TimeSamplingTrialViewModel)vm;
                        // The helper returns both the interval rows to show and the length of a
                        // single interval.
                        var (timeSampleTrials, sampleDuration) = await GetTimeSamplingTrialIntervalData(vm.BundleItemId, vm.SessionId);

                        int maxCount = 1;

                        // Each interval gets the edit permission, the change handler and, where a
                        // saved record shares its TrialNumber, the saved IsCorrect value.
                        foreach (var trial in timeSampleTrials)
                        {
                            trial.CanBeModified = vm.SessionTimerExists && vm.SessionTimerIsActive;
                            var existingData = allTrials?.FirstOrDefault(t => t.TrialNumber == trial.TrialNumber);

                            trial.AnswerSelected += answer => UpdateTrialResult(vm, answer);

                            if (existingData != null)
                            {
                                // maxCount tracks the highest saved interval number and never
                                // drops below 1.
                                maxCount = Math.Max(maxCount, existingData.TrialNumber);
                                trial.IsCorrect = existingData.IsCorrect;
                            }
                        }

                        sampleVm.DurationSpan = totalDuration;
                        sampleVm.TimerIsActive = latestTimerStart?.IsActive ?? false;
                        sampleVm.RefreshTimer();
                        sampleVm.SingleIntervalDuration = sampleDuration;
                        // A null interval list gives a count of 0 and a null response list.
                        sampleVm.MaxIntervalCount = timeSampleTrials?.Count() ?? 0;
                        sampleVm.TimeSampleIntervalResponses = timeSampleTrials?.ToList();
                        // Resumes on the highest saved interval itself, or interval 1 when nothing
                        // was saved.
                        sampleVm.CurrentTrialNumber = maxCount;
                        break;
                }
            }
            catch (Exception ex)
            {
                // The context records which item and learn type failed and the timer state at the
                // time. The exception is then only tracked, so the caller sees the call complete
                // normally.
                var errorDictionary = new Dictionary<string, string>
                {
                    { "SessionId", $"{vm.SessionId}" },
                    { "BundleItemId", $"{vm.BundleItemId}" },
                    { "LearnType", $"{vm.LearnType}" },
                    { "Timer Exists", $"{vm.SessionTimerExists}" },
                    { "Timer Active", $"{vm.SessionTimerIsActive}" },
                };

                AppCenterService.TrackException(
                    $"{nameof(TrialManager)}.{nameof(RestoreTrialResponses)}",
                    _userManager.CurrentUser,
                    ex,
                    errorDictionary);
            }
        }
    }
}
