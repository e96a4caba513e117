/*
 * Restores and saves the current user's trial responses for a session. RestoreTrialResponses
 * gathers the session's bundle items, session data, latest session timer and trial timers, then
 * passes the pieces that match each view model to a per-item overload. SaveTrialResponse branches
 * on the trial type. It loads the stored record keyed by session, bundle item and user, and for
 * per-trial types also by trial index or number. If no record exists it builds a new one, then
 * copies the view model's answer onto it and saves it. For several types an empty answer deletes
 * the record instead. Every save and timer lookup reads _userManager.CurrentUser.Id, so a current
 * user must exist before these methods run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using CyriLio.Interfaces;
using CyriLio.ViewModels.Items.Trials;
using ElteFen.Core.Interfaces;
using ElteFen.Core.Models.SessionDataSet;
using ElteFen.Core.Models.SessionTrialItems;
using Bramenex.Api.Client.Enums;
using CyriLio.Models.Trials;
using ElteFen.Core.Database;
using ElteFen.Core.Models;

namespace CyriLio.Managers
{
    public partial class TrialManager : ITrialManager
    {
        /// <summary>
        /// The session-wide lookups run once and are then matched to each view model by
        /// BundleItemId. bundleItem and datum are null when nothing is stored for an item.
        /// </summary>
        public async Task RestoreTrialResponses(IEnumerable<BaseTrialViewModel> vms, int sessionId)
        {
            var bundleItems = await GetTrialsBySessionId(sessionId);
            var data = await GetSessionDataBySessionId(sessionId);
            // One timer object, the latest for the whole session, is handed to every view model
            // alike rather than being matched per item.
            var mostRecentTimer = await GetMostRecentSessionTimer(sessionId);
            var trialTimers = await GetTrialTimers(sessionId);

            foreach (var vm in vms)
            {
                // Bundle items are matched on Id but session data on ItemId; FirstOrDefault keeps
                // only the first match, so if several rows share a BundleItemId the later ones are
                // ignored.
                var bundleItem = bundleItems.FirstOrDefault(b => b.Id == vm.BundleItemId);
                var datum = data.FirstOrDefault(d => d.ItemId == vm.BundleItemId);
                // Where is deferred, so itemTimers is only filtered when the overload enumerates
                // it; an item with no timers gets an empty sequence, not null.
                var itemTimers = trialTimers.Where(t => t.BundleItemId == vm.BundleItemId);

                await RestoreTrialResponses(vm, bundleItem, datum, mostRecentTimer, itemTimers);
            }
        }

        public async Task SaveTrialResponse(BaseTrialViewModel vm)
        {
            // The id is read once, so every record written by this call carries the same UserId.
            var userId = _userManager.CurrentUser.Id;

            // Each case casts vm to its concrete view model, so a TrialType that disagrees with
            // the object's real type throws InvalidCastException; a type with no case falls
            // through and nothing is written.
            switch (vm.TrialType)
            {
                case LearnItemType.Score:
                    var scoreVm = (ScoreTrialViewModel) vm;
                    // Existing record for this session, item and user, or a new unsaved one with
                    // those key fields. The other cases reach the same result through WhereAsync,
                    // where the ?. also treats a null result as "not found".
                    var score = await _databaseProxy.FirstOrDefaultAsync<ScoreTrialModel>(i =>
                        i.SessionId == vm.SessionId && i.BundleItemId == vm.BundleItemId && i.UserId == userId) ?? new ScoreTrialModel
                    {
                        BundleItemId = vm.BundleItemId,
                        SessionId = vm.SessionId,
                        UserId = userId
                    };

                    // Text that does not parse in the current culture leaves ScoreValue as it was:
                    // "7.5" stores 7.5, while "" or "abc" keeps the earlier stored value, or the
                    // default on a new record.
                    if (decimal.TryParse(scoreVm.ScoreValue, out var trialScore))
                    {
                        score.ScoreValue = trialScore;
                    }

                    // Prompts with IsPositive null fall into neither list. Both lists are rebuilt
                    // whole on each save, so the record always mirrors the prompts' current marks.
                    score.PositivePromptIds = scoreVm.ScoreTrialPrompts.Where(i => i.IsPositive.HasValue && i.IsPositive.Value)
                        .Select(i => i.Id).ToList();
                    score.NegativePromptIds = scoreVm.ScoreTrialPrompts.Where(i => i.IsPositive.HasValue && !i.IsPositive.Value)
                        .Select(i => i.Id).ToList();
                    await _databaseProxy.SaveAsync(score);
                    break;

                case LearnItemType.Rate:
                    var rateVm = (RateTrialViewModel) vm;
                    var rate = (await _databaseProxy.WhereAsync<RateTrialModel>(i => i.SessionId == vm.SessionId &&
                        i.BundleItemId == vm.BundleItemId && i.UserId == userId))?.FirstOrDefault() ?? new RateTrialModel
                    {
                        BundleItemId = vm.BundleItemId,
                        SessionId = vm.SessionId,
                        UserId = userId
                    };
                    // Unlike RatingScale, Rate has no delete path: the record is saved whatever
                    // RateValue holds.
                    rate.Score = rateVm.RateValue;
                    await _databaseProxy.SaveAsync(rate);
                    break;

                case LearnItemType.Frequency:
                    var freqVm = (FrequencyTrialViewModel) vm;
                    var frequency = (await _databaseProxy.WhereAsync<FrequencyTrialModel>(i => i.SessionId == vm.SessionId &&
                        i.BundleItemId == vm.BundleItemId && i.UserId == userId))?.FirstOrDefault() ?? new FrequencyTrialModel
                    {
                        BundleItemId = vm.BundleItemId,
                        SessionId = vm.SessionId,
                        UserId = userId
                    };
                    frequency.Score = freqVm.FrequencyScore;
                    await _databaseProxy.SaveAsync(frequency);
                    break;
                
                case LearnItemType.RatingScale:
                    var ratingVm = (RateScaleTrialViewModel) vm;
                    var rating = (await _databaseProxy.WhereAsync<RatingScaleTrialModel>(i => i.SessionId == vm.SessionId &&
                        i.BundleItemId == vm.BundleItemId && i.UserId == userId))?.FirstOrDefault() ?? new RatingScaleTrialModel
                    {
                        BundleItemId = vm.BundleItemId,
                        SessionId = vm.SessionId,
                        UserId = userId
                    };
                    // Clearing the selection removes the stored rating instead of saving a null
                    // value.
                    if (ratingVm.SelectedScaleValue != null)
                    {
                        rating.Rating = ratingVm.SelectedScaleValue;
                        await _databaseProxy.SaveAsync(rating);
                    }
                    else
                    {
                        await _databaseProxy.DeleteAsync(rating);
                    }

                    break;
                
                case LearnItemType.Duration:
                    // The discard cast only checks the view model's type. No field is copied, so a
                    // new record holds just its key fields and an existing one is saved unchanged.
                    _ = (DurationTrialViewModel) vm;
                    var duration = (await _databaseProxy.WhereAsync<DurationTrialModel>(i => i.SessionId == vm.SessionId &&
                        i.BundleItemId == vm.BundleItemId && i.UserId == userId))?.FirstOrDefault() ?? new DurationTrialModel
                    {
                        BundleItemId = vm.BundleItemId,
                        SessionId = vm.SessionId,
                        UserId = userId
                    };

                    await _databaseProxy.SaveAsync(duration);
                    break;

                case LearnItemType.PercentCorrect:
                    var percentVm = (PercentCorrectTrialViewModel) vm;
                    // Percent-correct responses are stored one row per trial: TrialIndex comes
                    // from CurrentTrialItem.TrialNumber, so trial 3 of an item has its own record
                    // apart from trial 2.
                    var percent = (await _databaseProxy.WhereAsync<PercentCorrectTrialModel>(i => i.SessionId == vm.SessionId &&
                            i.BundleItemId == vm.BundleItemId && i.UserId == userId &&
                            i.TrialIndex == percentVm.CurrentTrialItem.TrialNumber))?.FirstOrDefault() ?? new PercentCorrectTrialModel
                        {
                            BundleItemId = vm.BundleItemId,
                            SessionId = vm.SessionId,
                            TrialIndex = percentVm.CurrentTrialItem.TrialNumber,
                            UserId = userId
                        };

                    percent.PositivePromptIds = percentVm.CurrentTrialPrompts.Where(i => i.IsPositive.HasValue && i.IsPositive.Value)
                        .Select(i => i.Id).ToList();
                    percent.NegativePromptIds = percentVm.CurrentTrialPrompts.Where(i => i.IsPositive.HasValue && !i.IsPositive.Value)
                        .Select(i => i.Id).ToList();
                    percent.IsPositive = percentVm.CurrentTrialItem.IsCorrect;
                    // A trial with no marked prompts and IsCorrect null counts as unanswered and
                    // is deleted; any one prompt or a correct/incorrect mark is enough to keep it.
                    if (percent.PositivePromptIds.Any() || percent.NegativePromptIds.Any() || percent.IsPositive != null)
                    {
                        await _databaseProxy.SaveAsync(percent);
                    }
                    else
                    {
                        await _databaseProxy.DeleteAsync(percent);
                    }

                    break;
                
                case LearnItemType.TaskAnalysis:
                    var taskAnalysisVm = (TaskAnalysisTrialViewModel) vm;
                    // CurrentTrial is treated as 1-based: TrialTasks is indexed at CurrentTrial -
                    // 1, so trial 1 reads TrialTasks[0]. Title is only set when a new record is
                    // built.
                    var taskAnalysis = (await _databaseProxy.WhereAsync<TaskAnalysisTrialModel>(i => i.SessionId == vm.SessionId &&
                            i.BundleItemId == vm.BundleItemId && i.UserId == userId &&
                            i.TrialIndex == taskAnalysisVm.CurrentTrial))?.FirstOrDefault() ?? new TaskAnalysisTrialModel
                        {
                            BundleItemId = vm.BundleItemId,
                            SessionId = vm.SessionId,
                            Title = taskAnalysisVm.TrialTasks[taskAnalysisVm.CurrentTrial - 1].Title,
                            TrialIndex = taskAnalysisVm.CurrentTrial,
                            UserId = userId
                        };

                    // A missing response for the current trial and a response with no selected
                    // prompt both give null here, and both lead to deletion.
                    var selectedPrompt = taskAnalysisVm.TaskAnalysisResponses
                        .FirstOrDefault(i => i.TrialNumber == taskAnalysisVm.CurrentTrial)?
                        .SelectedPrompt;

                    if (selectedPrompt != null)
                    {
                        // Before saving, Id is set to the current task's TaskId, so the saved
                        // record's Id follows the task rather than keeping the loaded row's value.
                        taskAnalysis.Id = taskAnalysisVm.TrialTasks[taskAnalysisVm.CurrentTrial - 1].TaskId;
                        taskAnalysis.SelectedPromptId = selectedPrompt.Id;
                        // Only the prompt's id and IsCurrentFocus flag are copied from the
                        // selected prompt, not the prompt itself.
                        taskAnalysis.IsCurrentFocus = selectedPrompt.IsCurrentFocus;
                        await _databaseProxy.SaveAsync(taskAnalysis);
                    }
                    else
                    {
                        await _databaseProxy.DeleteAsync(taskAnalysis);
                    }

                    break;
                
                case LearnItemType.PercentIndependent:
                    var percentIndVm = (PercentIndependentTrialViewModel) vm;
                    var percentInd = (await _databaseProxy.WhereAsync<PercentIndependentTrialModel>(i => i.SessionId == vm.SessionId &&
                        i.BundleItemId == vm.BundleItemId && i.UserId == userId && i.TrialIndex == percentIndVm.CurrentTrial))?.FirstOrDefault() ?? new PercentIndependentTrialModel
                    {
                        BundleItemId = vm.BundleItemId,
                        SessionId = vm.SessionId,
                        TrialIndex = percentIndVm.CurrentTrial,
                        UserId = userId
                    };

                    // The current trial's response is found by TrialNumber, in the same way as the
                    // task-analysis case.
                    var selectedIndPrompt = percentIndVm.PercentIndependentResponses
                        .FirstOrDefault(i => i.TrialNumber == percentIndVm.CurrentTrial)?
                        .SelectedPrompt;

                    if (selectedIndPrompt != null)
                    {
                        percentInd.SelectedPromptId = selectedIndPrompt.Id;
                        await _databaseProxy.SaveAsync(percentInd);
                    }
                    else
                    {
                        await _databaseProxy.DeleteAsync(percentInd);
                    }

                    break;
                
                case LearnItemType.TimeSampling:
                    var timeSamplingVm = (TimeSamplingTrialViewModel) vm;
                    // Time-sampling rows are keyed by TrialNumber, taken from CurrentTrialNumber,
                    // not by a TrialIndex field.
                    var timeSampling = await _databaseProxy.FirstOrDefaultAsync<TimeSamplingTrialModel>(i => i.SessionId == vm.SessionId &&
                            i.BundleItemId == vm.BundleItemId && i.UserId == userId && i.TrialNumber == timeSamplingVm.CurrentTrialNumber) ?? new TimeSamplingTrialModel
                        {
                            BundleItemId = vm.BundleItemId,
                            SessionId = vm.SessionId,
                            TrialNumber = timeSamplingVm.CurrentTrialNumber,
                            UserId = userId
                        };

                    // An interval left unmarked (IsCorrect null) deletes the row; true or false is
                    // saved.
                    if (timeSamplingVm.CurrentIntervalItem.IsCorrect != null)
                    {
                        timeSampling.IsCorrect = timeSamplingVm.CurrentIntervalItem.IsCorrect;
                        await _databaseProxy.SaveAsync(timeSampling);
                    }
                    else
                    {
                        await _databaseProxy.DeleteAsync(timeSampling);
                    }

                    break;
            }
        }

        private async Task<SessionTimerModel> GetMostRecentSessionTimer(int sessionId)
        {
            var userId = _userManager.CurrentUser.Id;
            // Timers are sorted by Start, newest first, so FirstOrDefault returns the latest one,
            // or null when the user has none for this session.
            var timers = (await _databaseProxy.WhereAsync<SessionTimerModel>(i =>
                i.SessionId == sessionId && i.UserId == userId)).OrderByDescending(i => i.Start);
            return timers?.FirstOrDefault();
        }

        private async Task<IEnumerable<TrialTimerModel>> GetTrialTimers(int sessionId)
        {
            var userId = _userManager.CurrentUser.Id;
            // Returns every trial timer for the session and user across all items;
            // RestoreTrialResponses then splits them by BundleItemId.
            return await _databaseProxy.WhereAsync<TrialTimerModel>(i =>
                i.SessionId == sessionId && i.UserId == userId);
        }
    }
}
