/*
 * Builds the answer choices that trial cards show, and keeps the timers and stored summaries
 * behind them. For a task-analysis item it lists every step in sort order and gives each step a
 * prompt list. Which list a step gets depends on the item's current criterion, its chaining method
 * and its untrained-steps flag. For time sampling it splits the item's timer into equal intervals.
 * Timer rows are written per current user, and restoring responses gathers stored rows before
 * handing them to the overload that applies them. Restored answers are sent back through each
 * card's own command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyriLio.Interfaces;
using CyriLio.Models.Trials;
using CyriLio.Services;
using CyriLio.ViewModels.Items.Trials;
using ElteFen.Core.Interfaces;
using ElteFen.Core.Models.SessionDataSet;
using ElteFen.Core.Models.SessionTrialItems;

namespace CyriLio.Managers
{
    public partial class TrialManager : ITrialManager
    {
        /// <summary>
        /// Source of every query, save and delete in this part of the class.
        /// </summary>
        private readonly IDatabaseProxy _databaseProxy;
        private readonly IUserManager _userManager;
        private readonly ITrialTimerManager _trialTimerManager;

        public TrialManager(IDatabaseProxy databaseProxy, IUserManager userManager, ITrialTimerManager trialTimerManager)
        {
            _databaseProxy = databaseProxy;
            _userManager = userManager;
            _trialTimerManager = trialTimerManager;
        }

        #region Methods
        
        /// <summary>
        /// Steps are numbered 1, 2, 3… in SortOrder, and that number is also stamped on the prompts
        /// built from additional criteria. Step prompts come either from the shared default list or
        /// from the additional criteria of the step's own criteria.
        /// </summary>
        public async Task<IEnumerable<TaskAnalysisTask>> GetTaskAnalysisTrialTasks(int sessionId, int itemId)
        {
            var tasks = await _databaseProxy.WhereAsync<SessionBundleLoadItems_TaskModel>(i => i.SessionId == sessionId && i.ItemId == itemId);
            var criteria = await _databaseProxy.WhereAsync<SessionBundleLoadItems_CriterionModel>(i => i.SessionId == sessionId && i.ItemId == itemId);
            // A null or false IsCurrent does not count, and if several rows are current the first
            // one read wins.
            var currentCriteria = criteria.FirstOrDefault(i => i.IsCurrent.HasValue && i.IsCurrent.Value);
            // The default prompt list has duplicates removed by TrialPromptEqualityComparer. This
            // same list instance is shared by every step that gets it; a restored answer copies it.
            var dataAdditionalPrompts = (await GetTrialPromptChoices(sessionId, itemId, true)).Distinct(new TrialPromptEqualityComparer()).ToList();

            var trialNumber = 0;
            var taskTrials = new List<TaskAnalysisTask>();

            // With no current criterion every step is current and every step gets the default
            // list.
            if (currentCriteria == null)
            {
                foreach (var task in tasks.OrderBy(i => i.SortOrder))
                {
                    taskTrials.Add(new TaskAnalysisTask(task.Id, ++trialNumber, task.Name, true)
                    {
                        Prompts = dataAdditionalPrompts
                    });
                }
            }
            else
            {
                // Additional criteria are linked to criteria by DbId here, but are matched to a
                // step further down by CriteriaId against the criterion's Id.
                var criteriaDbIds = criteria.Select(i => i.DbId).ToList();
                var additionalCriteria = await _databaseProxy.WhereAsync<SessionBundleLoadItems_CriteriaAdditionalModel>(i => i.ItemId == itemId && criteriaDbIds.Contains(i.BundleSessionLoadItems_CriterionEntityId));
                var additionalCriteriaList = additionalCriteria.ToList();
                var sessionDatum = await GetSessionDatum(sessionId, itemId);
                var chainingMethod = sessionDatum.ChainingMethod;
                var untrainedSteps = sessionDatum.UntrainedSteps;

                // A criterion Task of 0 makes every step current. In this branch a step with any
                // additional criteria gets all of them in stored order, and any other step gets
                // the default list.
                if (chainingMethod == 0 || currentCriteria.Task == 0)
                {
                    foreach (var task in tasks.OrderBy(i => i.SortOrder))
                    {
                        var isCurrentTask = currentCriteria.Task == 0 || task.Id == currentCriteria.Task;
                        var taskCriteriaIds = GetTaskCriteriaIds(criteria, task);
                        var taskTrial = new TaskAnalysisTask(task.Id, ++trialNumber, task.Name, isCurrentTask);
                        var taskAdditionalCriteria = additionalCriteriaList?.Where(i => taskCriteriaIds.Contains(i.CriteriaId)).ToList();
                        if (taskAdditionalCriteria.Any())
                        {
                            taskTrial.Prompts = GetAllPromptsFromCriteriaAdditional(taskAdditionalCriteria, taskTrial.TrialNumber);
                        }
                        else
                        {
                            taskTrial.Prompts = dataAdditionalPrompts;
                        }
                        
                        taskTrials.Add(taskTrial);
                    }
                }
                else if (chainingMethod == 1)
                {
                    // Forward-style layout. With untrained steps, the current step gets the
                    // defaults and each other step gets all its additional prompts, ordered by
                    // AdditionalId. Otherwise, for steps A, B, C with B current: A gets all its
                    // prompts, B gets the defaults and C gets only its lowest-AdditionalId prompt.
                    // If no step matches the criterion's Task, the flag never flips and every step
                    // gets all its prompts.
                    var currentTaskFound = false;
                    
                    foreach (var task in tasks.OrderBy(i => i.SortOrder))
                    {
                        var isCurrentTask = task.Id == currentCriteria.Task;
                        var taskCriteriaIds = GetTaskCriteriaIds(criteria, task);
                        var taskTrial = new TaskAnalysisTask(task.Id, ++trialNumber, task.Name, isCurrentTask);
                        
                        if (untrainedSteps)
                        {
                            if (isCurrentTask)
                            {
                                taskTrial.Prompts = dataAdditionalPrompts;
                            }
                            else
                            {
                                var taskAdditionalCriteria = additionalCriteriaList?
                                    .Where(i => taskCriteriaIds.Contains(i.CriteriaId))
                                    .OrderBy(i => i.AdditionalId)
                                    .ToList();

                                taskTrial.Prompts = GetAllPromptsFromCriteriaAdditional(taskAdditionalCriteria, taskTrial.TrialNumber);
                            }
                        }
                        else if (isCurrentTask)
                        {
                            taskTrial.Prompts = dataAdditionalPrompts;
                            currentTaskFound = true;
                        }
                        else if (!currentTaskFound)
                        {
                            var taskAdditionalCriteria = additionalCriteriaList?.Where(i => taskCriteriaIds.Contains(i.CriteriaId)).ToList();
                            taskTrial.Prompts = GetAllPromptsFromCriteriaAdditional(taskAdditionalCriteria, taskTrial.TrialNumber);
                        }
                        else
                        {
                            var taskAdditionalCriteria = additionalCriteriaList?.Where(i => taskCriteriaIds.Contains(i.CriteriaId)).ToList();
                            taskTrial.Prompts = GetFirstPromptsFromCriteriaAdditional(taskAdditionalCriteria, taskTrial.TrialNumber);
                        }

                        taskTrials.Add(taskTrial);
                    }
                }
                else if (chainingMethod == 2)
                {
                    // The mirror of method 1. For steps A, B, C with B current and no untrained
                    // steps: A gets only its first prompt, B the defaults and C all of its
                    // prompts. If no step matches, every step gets only its first prompt. A
                    // chaining method other than 0, 1 or 2, with a non-zero Task, leaves the list
                    // empty.
                    var currentTaskFound = false;
                    
                    foreach (var task in tasks.OrderBy(i => i.SortOrder))
                    {
                        var isCurrentTask = task.Id == currentCriteria.Task;
                        var taskCriteriaIds = GetTaskCriteriaIds(criteria, task);
                        var taskTrial = new TaskAnalysisTask(task.Id, ++trialNumber, task.Name, isCurrentTask);
                        
                        if (untrainedSteps)
                        {
                            if (isCurrentTask)
                            {
                                taskTrial.Prompts = dataAdditionalPrompts;
                            }
                            else
                            {
                                var taskAdditionalCriteria = additionalCriteriaList?
                                    .Where(i => taskCriteriaIds.Contains(i.CriteriaId))
                                    .OrderBy(i => i.AdditionalId)
                                    .ToList();
                                
                                taskTrial.Prompts = GetAllPromptsFromCriteriaAdditional(taskAdditionalCriteria, taskTrial.TrialNumber);
                            }
                        }
                        else if (isCurrentTask)
                        {
                            taskTrial.Prompts = dataAdditionalPrompts;
                            currentTaskFound = true;
                        }
                        else if (!currentTaskFound)
                        {
                            var taskAdditionalCriteria = additionalCriteriaList?.Where(i => taskCriteriaIds.Contains(i.CriteriaId)).ToList();
                            taskTrial.Prompts = GetFirstPromptsFromCriteriaAdditional(taskAdditionalCriteria, taskTrial.TrialNumber);
                        }
                        else
                        {
                            var taskAdditionalCriteria = additionalCriteriaList?.Where(i => taskCriteriaIds.Contains(i.CriteriaId)).ToList();
                            taskTrial.Prompts = GetAllPromptsFromCriteriaAdditional(taskAdditionalCriteria, taskTrial.TrialNumber);
                        }

                        taskTrials.Add(taskTrial);
                    }
                }
                
            }
            
            return taskTrials;
        }
        
        /// <summary>
        /// Returns the intervals and the length of one interval in seconds. Integer division drops
        /// any remainder. For example, 1 min 30 s over 4 trials gives 22 s each: 0:00 - 0:22, 0:22
        /// - 0:44, 0:44 - 1:06 and 1:06 - 1:28, leaving the last 2 s outside every interval.
        /// </summary>
        private async Task<(IEnumerable<TimeSampleTrialAnswer>, int)> GetTimeSamplingTrialIntervalData(int itemId, int sessionId)
        {
            var singleIntervalLength = 0;
            var trials = new List<TimeSampleTrialAnswer>();

            try
            {
                var bundleItem = await GetTrial(itemId, sessionId);

                // Trials null or 0 skips the division and returns an empty list with length 0.
                if (bundleItem.Trials != null && bundleItem.Trials != 0)
                {
                    var trialNumber = 0;
                    // Nullable arithmetic: a null TimerMin, TimerSec or Trials makes seconds null,
                    // so .Value throws and the catch below returns the defaults.
                    var seconds = ((bundleItem.TimerMin * 60) + bundleItem.TimerSec) / bundleItem.Trials;
                    singleIntervalLength = seconds.Value;

                    // Each interval runs from i*seconds to (i+1)*seconds. The d2 format pads
                    // seconds, so 65 s prints as 1:05.
                    trials = Enumerable.Range(0, bundleItem.Trials.Value)
                        .Select(i => new
                        {
                            start = (i * seconds),
                            end = ((i + 1) * seconds)
                        }).Select(a => new
                        {
                            start = $"{a.start / 60}:{a.start % 60:d2}",
                            end = $"{a.end / 60}:{a.end % 60:d2}"
                        }).Select(a => new TimeSampleTrialAnswer
                        {
                            Title = $"{a.start} - {a.end}",
                            TrialNumber = ++trialNumber,
                            TimeRange = $"{a.start} - {a.end}"
                        }).ToList();
                }
            }
            catch (Exception exception)
            {
                // Any failure, including a missing bundle item, is reported with the session and
                // item ids, and the method still returns whatever was built so far.
                var properties = new Dictionary<string, string>
                {
                    { "SessionId", sessionId.ToString() },
                    { "ItemId", itemId.ToString() }
                };
                
                AppCenterService.TrackException("TrialManager.RestoreTrialResponses", _userManager.CurrentUser, exception, properties);
            }

            return (trials, singleIntervalLength);
        }
        
        /// <summary>
        /// Matching titles are removed case-insensitively and then new NR and ERR items are
        /// appended. So they always appear exactly once and always last, whatever was there before.
        /// </summary>
        private void AddNrErrIfNotExist(List<TrialPrompt> promptingStrategies)
        {
            var nrTitle = TrialPrompt.NrPromptingItem.UserTitle;
            var errTitle = TrialPrompt.ErrPromptingItem.UserTitle;

            promptingStrategies.RemoveAll(p => string.Equals(p.UserTitle, nrTitle, StringComparison.OrdinalIgnoreCase) || string.Equals(p.UserTitle, errTitle, StringComparison.OrdinalIgnoreCase));
            promptingStrategies.Add(TrialPrompt.NrPromptingItem);
            promptingStrategies.Add(TrialPrompt.ErrPromptingItem);
        }

        /// <summary>
        /// Loads the bundle item, the item's stored datum, the session's most recent timer and the
        /// item's trial timers, then applies them through the five-argument overload.
        /// </summary>
        public async Task RestoreTrialResponses(BaseTrialViewModel vm)
        {
            var bundleItem = await GetTrial(vm.BundleItemId, vm.SessionId);
            var datum = await GetSessionDatum(vm.SessionId, vm.BundleItemId);
            var mostRecentTimer = await GetMostRecentSessionTimer(vm.SessionId);
            var trialTimers = await _trialTimerManager.GetTrialTimersForSession(vm.SessionId, vm.BundleItemId);

            await RestoreTrialResponses(vm, bundleItem, datum, mostRecentTimer, trialTimers);
        }
        
        #endregion

        #region Lookups and updates

        /// <summary>
        /// The item's prompt levels in stored order. With includeDefaultPrompts a new IND item
        /// leads and NR and ERR close the list.
        /// </summary>
        public async Task<IEnumerable<TrialPrompt>> GetTrialPromptChoices(int sessionId, int itemId, bool includeDefaultPrompts = false)
        {
            // One choice per stored data-additional row for this session and item.
            var data = await _databaseProxy.WhereAsync<SessionBundleLoadItems_DataAdditionalModel>(i => i.SessionId == sessionId && i.ItemId == itemId);
            var sortOrder = 0;
            // SortOrder counts from 1 in the order the rows come back. For rows "a" and "b" it
            // gives 1 and 2, and with defaults the list becomes IND, a, b, NR, ERR, with no
            // renumbering of IND.
            var prompts = data.Select(d => new TrialPrompt { Id = d.Id, Title = d.Name, SortOrder = ++sortOrder }).ToList();

            if (includeDefaultPrompts)
            {
                prompts.Insert(0, TrialPrompt.IndPromptingItem);
                AddNrErrIfNotExist(prompts);
            }

            return prompts;
        }

        /// <summary>
        /// Step names only, in the same SortOrder as the steps built above.
        /// </summary>
        public async Task<IEnumerable<string>> GetTaskAnalysisTrialNames(int sessionId, int itemId) =>
            (await _databaseProxy.WhereAsync<SessionBundleLoadItems_TaskModel>(i => i.SessionId == sessionId && i.ItemId == itemId))
                .OrderBy(i => i.SortOrder).Select(i => i.Name).ToList();

        /// <summary>
        /// A missing datum or a null PromptsMinus both read as false.
        /// </summary>
        public async Task<bool> GetPromptsAsNegative(int sessionId, int itemId) =>
            (await GetSessionDatum(sessionId, itemId))?.PromptsMinus ?? false;

        /// <summary>
        /// Starting the card's timer opens a new interval; stopping it closes the open ones.
        /// </summary>
        public async Task UpdateTrialTimer(BaseTimeTrialViewModel vm)
        {
            // Timer rows carry the current user's id, so deleting timers later only touches this
            // user's rows.
            var userId = _userManager.CurrentUser.Id;
            var now = DateTime.UtcNow;

            // An active timer means the card has just started. A new open row is saved with Start
            // and TimeStamp set to the same instant, and no end is written here.
            if (vm.TimerIsActive)
            {
                await _databaseProxy.SaveAsync(new TrialTimerModel { SessionId = vm.SessionId, BundleItemId = vm.BundleItemId, UserId = userId, Start = now, TimeStamp = now });
                return;
            }

            // Stopping closes the item's open intervals using the same timestamp taken above.
            await _trialTimerManager.EndTrialTimers(vm.SessionId, now, vm.BundleItemId);
        }

        public async Task DeleteTrialTimers(int sessionId, int bundleItemId)
        {
            var userId = _userManager.CurrentUser.Id;
            // Other users' timer rows for the same session and item stay in place.
            await _databaseProxy.DeleteWhereAsync<TrialTimerModel>(i => i.SessionId == sessionId && i.BundleItemId == bundleItemId && i.UserId == userId);
        }

        /// <summary>
        /// Keeps the item's summary, as the trial list shows it, on its graph info before the
        /// graphed trials are removed.
        /// </summary>
        public async Task SaveSessionSummary(int sessionId, int itemId)
        {
            // Both the bundle item and its detail row must exist, or nothing is written.
            var bundle = await GetTrial(itemId, sessionId);
            var info = await _databaseProxy.FirstOrDefaultAsync<SessionBundleLoadItemDetailsGetResponseModel>(i => i.SessionId == sessionId && i.ItemId == itemId);
            if (bundle == null || info == null) return;

            // The summary text depends on the bundle type and is computed from the bundle as
            // currently stored, then saved with a UTC graphed-on time.
            info.LastDraft = await GetTrialDisplayValueAsync(bundle.Type, sessionId, bundle);
            info.LastGraphedOn = DateTime.UtcNow;
            await _databaseProxy.SaveAsync(info);
        }

        /// <summary>
        /// Takes itemId before sessionId, the reverse of the helpers below, so callers must keep
        /// that order. Returns null when no row matches.
        /// </summary>
        private async Task<BundleItemModel> GetTrial(int itemId, int sessionId) =>
            await _databaseProxy.FirstOrDefaultAsync<BundleItemModel>(i => i.Id == itemId && i.SessionId == sessionId);

        /// <summary>
        /// Every bundle item stored for the session.
        /// </summary>
        private async Task<IEnumerable<BundleItemModel>> GetTrialsBySessionId(int sessionId) =>
            await _databaseProxy.WhereAsync<BundleItemModel>(i => i.SessionId == sessionId);

        /// <summary>
        /// Null when the session and item have no datum row.
        /// </summary>
        private async Task<SessionBundleLoadItems_DatumModel> GetSessionDatum(int sessionId, int itemId) =>
            await _databaseProxy.FirstOrDefaultAsync<SessionBundleLoadItems_DatumModel>(i => i.SessionId == sessionId && i.ItemId == itemId);

        /// <summary>
        /// Every datum row of the session, across all items.
        /// </summary>
        private async Task<IEnumerable<SessionBundleLoadItems_DatumModel>> GetSessionDataBySessionId(int sessionId) =>
            await _databaseProxy.WhereAsync<SessionBundleLoadItems_DatumModel>(i => i.SessionId == sessionId);

        /// <summary>
        /// The item's timed intervals added up, the running one up to now.
        /// </summary>
        private async Task<TimeSpan> GetTrialDuration(int sessionId, int itemId) =>
            TimeSpan.FromSeconds((await _trialTimerManager.GetTrialTimersForSession(sessionId, itemId)).Sum(i => i.Duration.TotalSeconds));

        /// <summary>
        /// Returns the Ids, not the DbIds, of the criteria pointing at this step. The list is built
        /// up front so later Contains checks do not re-run the filter.
        /// </summary>
        private static IEnumerable<int> GetTaskCriteriaIds(IEnumerable<SessionBundleLoadItems_CriterionModel> criteria, SessionBundleLoadItems_TaskModel task) =>
            criteria.Where(i => i.Task == task.Id).Select(i => i.Id).ToList();

        /// <summary>
        /// A null list gives an empty result. AdditionalId serves as both Id and SortOrder, input
        /// order is kept, and every prompt carries the step's trial number.
        /// </summary>
        private static List<TrialPrompt> GetAllPromptsFromCriteriaAdditional(List<SessionBundleLoadItems_CriteriaAdditionalModel> criteriaAdditional, int trialNumber) =>
            (criteriaAdditional ?? new List<SessionBundleLoadItems_CriteriaAdditionalModel>())
                .Select(i => new TrialPrompt { Id = i.AdditionalId, Title = i.Name, SortOrder = i.AdditionalId, TrialNumber = trialNumber })
                .ToList();

        /// <summary>
        /// Keeps at most the one prompt with the lowest AdditionalId. A step with no additional
        /// criteria gets an empty list.
        /// </summary>
        private static List<TrialPrompt> GetFirstPromptsFromCriteriaAdditional(List<SessionBundleLoadItems_CriteriaAdditionalModel> criteriaAdditional, int trialNumber) =>
            GetAllPromptsFromCriteriaAdditional(criteriaAdditional, trialNumber).OrderBy(i => i.SortOrder).Take(1).ToList();

        // A restored answer that changes goes through its card's own command, as a new answer does.
        private void UpdateTrialResult(BaseTrialViewModel vm, object answer)
        {
            // Only percent-correct and time-sampling cards are handled; any other view model is
            // left unchanged.
            switch (vm)
            {
                case PercentCorrectTrialViewModel percentVm:
                    percentVm.ResponseSelectedCommand.Execute(answer);
                    break;
                // The interval is made current first so the save records it against that interval.
                // The save is not awaited, so this returns before it finishes.
                case TimeSamplingTrialViewModel samplingVm when answer is TimeSampleTrialAnswer interval:
                    samplingVm.CurrentTrialNumber = interval.TrialNumber;
                    _ = SaveTrialResponse(samplingVm);
                    break;
            }
        }

        /// <summary>
        /// vm must be a TaskAnalysisTrialViewModel, or the cast throws InvalidCastException. The
        /// prompt then goes through the same command a tap would use.
        /// </summary>
        private void UpdateTrialPromptSelections(BaseTrialViewModel vm, TrialPrompt prompt) =>
            ((TaskAnalysisTrialViewModel)vm).ResponseSelectedCommand.Execute(prompt);

        /// <summary>
        /// Same pattern for percent-independent cards: the cast throws for any other view model
        /// type.
        /// </summary>
        private void UpdateIndependentTrialResult(BaseTrialViewModel vm, TrialPrompt prompt) =>
            ((PercentIndependentTrialViewModel)vm).ResponseSelectedCommand.Execute(prompt);

        #endregion
    }
}
