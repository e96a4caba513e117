using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyriLio.Interfaces;
using CyriLio.Models.Trials;
using CyriLio.Services;
using CyriLio.ViewModels.Items.Trials;
using ElteFen.Core.Models.SessionDataSet;

namespace CyriLio.Managers
{
    public partial class TrialManager : ITrialManager
    {
        #region Methods
        
        /// <summary>
        /// Builds one entry per step in SortOrder, numbered from 1. The prompts each step gets
        /// depend on the current criterion, the chaining method and whether untrained steps are on.
        /// </summary>
        public async Task<IEnumerable<TaskAnalysisTask>> GetTaskAnalysisTrialTasks(int sessionId, int itemId)
        {
            var tasks = await _databaseProxy.WhereAsync<SessionBundleLoadItems_TaskModel>(i => i.SessionId == sessionId && i.ItemId == itemId);
            var criteria = await _databaseProxy.WhereAsync<SessionBundleLoadItems_CriterionModel>(i => i.SessionId == sessionId && i.ItemId == itemId);
            var currentCriteria = criteria.FirstOrDefault(i => i.IsCurrent.HasValue && i.IsCurrent.Value);
            // The default prompt list has duplicates removed by TrialPromptEqualityComparer. This
            // same list instance is shared by every step that gets it.
            var dataAdditionalPrompts = (await GetTrialPromptChoices(sessionId, itemId, true)).Distinct(new TrialPromptEqualityComparer()).ToList();

            var trial = 0;
            var taskTrials = new List<TaskAnalysisTask>();

            // With no current criterion, every step is marked current and gets the default
            // prompts.
            if (currentCriteria == null)
            {
                foreach (var task in tasks.OrderBy(i => i.SortOrder))
                {
                    taskTrials.Add(new TaskAnalysisTask(task.Id, ++trial, task.Name, true)
                    {
                        Prompts = dataAdditionalPrompts
                    });
                }
            }
            else
            {
                // Additional criteria are loaded for every criterion of the item, not just the
                // current one. Each step then picks out its own through GetTaskCriteriaIds.
                var criteriaDbIds = criteria.Select(i => i.DbId).ToList();
                var additionalCriteria = await _databaseProxy.WhereAsync<SessionBundleLoadItems_CriteriaAdditionalModel>(i => i.ItemId == itemId && criteriaDbIds.Contains(i.BundleSessionLoadItems_CriterionEntityId));
                var additionalCriteriaList = additionalCriteria.ToList();
                var sessionDatum = await GetSessionDatum(sessionId, itemId);
                var chainingMethod = sessionDatum.ChainingMethod;
                var untranied = sessionDatum.UntrainedSteps;

                // A criterion task of 0 marks every step as current. Each step uses its own
                // additional-criteria prompts when it has any, else the default prompts.
                if (chainingMethod == 0 || currentCriteria.Task == 0)
                {
                    foreach (var task in tasks.OrderBy(i => i.SortOrder))
                    {
                        var isCurrentTask = currentCriteria.Task == 0 || task.Id == currentCriteria.Task;
                        var taskCriteriaIds = GetTaskCriteriaIds(criteria, task);
                        var rval = new TaskAnalysisTask(task.Id, ++trial, task.Name, isCurrentTask);
                        var taskAdditionalCriteria = additionalCriteriaList?.Where(i => taskCriteriaIds.Contains(i.CriteriaId)).ToList();
                        if (taskAdditionalCriteria.Any())
                        {
                            rval.Prompts = GetAllPromptsFromCriteriaAdditional(taskAdditionalCriteria, rval.TrialNumber);
                        }
                        else
                        {
                            rval.Prompts = dataAdditionalPrompts;
                        }
                        
                        taskTrials.Add(rval);
                    }
                }
                else if (chainingMethod == 1)
                {
                    // This flips to true at the current step, splitting the steps into those
                    // before it and those after it in sort order. If no step matches the
                    // criterion's task, it never flips, and every non-current step takes the
                    // "before" branch.
                    var inActiveFound = false;
                    
                    foreach (var task in tasks.OrderBy(i => i.SortOrder))
                    {
                        var isCurrentTask = task.Id == currentCriteria.Task;
                        var taskCriteriaIds = GetTaskCriteriaIds(criteria, task);
                        var rval = new TaskAnalysisTask(task.Id, ++trial, task.Name, isCurrentTask);
                        
                        // For untrained steps, the current step gets the item's default prompts.
                        // Every other step gets all of its additional-criteria prompts, ordered by
                        // AdditionalId.
                        if (untranied)
                        {
                            if (isCurrentTask)
                            {
                                rval.Prompts = dataAdditionalPrompts;
                            }
                            else
                            {
                                var taskAdditionalCriteria = additionalCriteriaList?
                                    .Where(i => taskCriteriaIds.Contains(i.CriteriaId))
                                    .OrderBy(i => i.AdditionalId)
                                    .ToList();

                                rval.Prompts = GetAllPromptsFromCriteriaAdditional(taskAdditionalCriteria, rval.TrialNumber);
                            }
                        }
                        else if (isCurrentTask)
                        {
                            rval.Prompts = dataAdditionalPrompts;
                            inActiveFound = true;
                        }
                        else if (!inActiveFound)
                        {
                            var taskAdditionalCriteria = additionalCriteriaList?.Where(i => taskCriteriaIds.Contains(i.CriteriaId)).ToList();
                            rval.Prompts = GetAllPromptsFromCriteriaAdditional(taskAdditionalCriteria, rval.TrialNumber);
                        }
                        else
                        {
                            var taskAdditionalCriteria = additionalCriteriaList?.Where(i => taskCriteriaIds.Contains(i.CriteriaId)).ToList();
                            rval.Prompts = GetFirstPromptsFromCriteriaAdditional(taskAdditionalCriteria, rval.TrialNumber);
                        }

                        taskTrials.Add(rval);
                    }
                }
                else if (chainingMethod == 2)
                {
                    var inActiveFound = false;
                    
                    foreach (var task in tasks.OrderBy(i => i.SortOrder))
                    {
                        var isCurrentTask = task.Id == currentCriteria.Task;
                        var taskCriteriaIds = GetTaskCriteriaIds(criteria, task);
                        var rval = new TaskAnalysisTask(task.Id, ++trial, task.Name, isCurrentTask);
                        
                        if (untranied)
                        {
                            if (isCurrentTask)
                            {
                                rval.Prompts = dataAdditionalPrompts;
                            }
                            else
                            {
                                var taskAdditionalCriteria = additionalCriteriaList?
                                    .Where(i => taskCriteriaIds.Contains(i.CriteriaId))
                                    .OrderBy(i => i.AdditionalId)
                                    .ToList();
                                
                                rval.Prompts = GetAllPromptsFromCriteriaAdditional(taskAdditionalCriteria, rval.TrialNumber);
                            }
                        }
                        else if (isCurrentTask)
                        {
                            rval.Prompts = dataAdditionalPrompts;
                            inActiveFound = true;
                        }
                        else if (!inActiveFound)
                        {
                            var taskAdditionalCriteria = additionalCriteriaList?.Where(i => taskCriteriaIds.Contains(i.CriteriaId)).ToList();
                            rval.Prompts = GetFirstPromptsFromCriteriaAdditional(taskAdditionalCriteria, rval.TrialNumber);
                        }
                        else
                        {
                            var taskAdditionalCriteria = additionalCriteriaList?.Where(i => taskCriteriaIds.Contains(i.CriteriaId)).ToList();
                            rval.Prompts = GetAllPromptsFromCriteriaAdditional(taskAdditionalCriteria, rval.TrialNumber);
                        }

                        taskTrials.Add(rval);
                    }
                }
                
            }
            
            return taskTrials;
        }
        
        private async Task<(IEnumerable<TimeSampleTrialAnswer>, int)> GetTimeSamplingTrialIntervalData(int itemId, int sessionId)
        {
            var singleIntervalLength = 0;
            var trials = new List<TimeSampleTrialAnswer>();

            try
            {
                var session_Bundle_LoadItem = await GetTrial(itemId, sessionId);

                // A null or zero trial count leaves the result as an empty list with interval
                // length 0. This check also keeps the division below from dividing by zero.
                if (session_Bundle_LoadItem.Trials != null && session_Bundle_LoadItem.Trials != 0)
                {
                    var trialNumber = 0;
                    // Integer division drops any remainder, so intervals can end short of the
                    // timer. 10:00 over 4 trials gives 600 / 4 = 150 s per interval, labelled
                    // "0:00 - 2:30", "2:30 - 5:00" and so on. 10:05 over 4 gives 605 / 4 = 151, so
                    // the last interval ends at 604 s, "10:04".
                    var sessionLength = ((session_Bundle_LoadItem.TimerMin * 60) + session_Bundle_LoadItem.TimerSec) / session_Bundle_LoadItem.Trials;
                    var seconds = sessionLength;
                    singleIntervalLength = seconds.Value;

                    trials = Enumerable.Range(0, session_Bundle_LoadItem.Trials.Value)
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
                // On any exception the method still returns. The list is empty, and the interval
                // length is 0 or whatever was already set.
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
        /// Matching titles are removed case-insensitively and then the shared NR and ERR items are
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
        /// Gathers the bundle item, session datum, latest session timer and trial timers, then
        /// hands them to the overload that fills the view model.
        /// </summary>
        public async Task RestoreTrialResponses(BaseTrialViewModel vm)
        {
            var bundleItem = await GetTrial(vm.BundleItemId, vm.SessionId);
            var datum = await GetSessionDatum(vm.SessionId, vm.BundleItemId);
            var mostRecentTimer = await GetMostRecentSessionTimer(vm.SessionId);
            var trialTimers = await GetTrialTimers(vm.SessionId, vm.BundleItemId);

            await RestoreTrialResponses(vm, bundleItem, datum, mostRecentTimer, trialTimers);
        }
        
        #endregion
    }
}
