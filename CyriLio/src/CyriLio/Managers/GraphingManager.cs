/*
 * Turns the current user's stored trial rows for a session item into one graph value and one
 * session data upload. GraphAll, Graph and GraphSpecificTrialType pick the trial model type from a
 * LearnItemType, load the rows, and pass them to ProcessGraphData. ProcessGraphData stops running
 * timers and builds an upload request through AddTypeSpecificValues. It saves a local data point
 * through SaveGraphDataPoint, sends the batch through the session proxy, saves a summary, and then
 * deletes the trial rows. The other public members answer queries about stored graph rows, minimum
 * trial counts, timer durations and combined graph mappings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using CyriLio.Interfaces;
using CyriLio.Helpers;
using ElteFen.Core.Interfaces;
using Bramenex.Api.Client.Responses.Sessions;
using ElteFen.Core.Models.SessionDataSet;
using ElteFen.Core.Models;
using Bramenex.Api.Client.Requests;
using ElteFen.Core.Models.SessionTrialItems;
using Bramenex.Api.Client.Enums;
using Bramenex.Api.Client.Proxies;
using Bramenex.Api.Client.Responses;
using CyriLio.Models.Trials;

namespace CyriLio.Managers
{
	/// <summary>
	/// All trial, timer and delete queries here filter on the same three fields: session id, bundle
	/// item id and the current user's id. Trial rows written by other users are therefore never
	/// read, graphed or deleted by this class.
	/// </summary>
	public class GraphingManager : IGraphingManager
    {
        /// <summary>
        /// Local store used for every read, save and delete in this class: trial rows, timers,
        /// datum and criterion rows, and the saved graph points.
        /// </summary>
        private readonly IDatabaseProxy _databaseProxy;

        /// <summary>
        /// Used only to upload the finished SessionDataPutRequest in ProcessGraphData.
        /// </summary>
        private readonly SessionProxy _sessionProxy;

        /// <summary>
        /// Supplies the current user. Its synchronous CurrentUser.Id scopes the queries, and the
        /// async contact model supplies the UserId stamped on saved graph points.
        /// </summary>
        private readonly IUserManager _userManager;

        /// <summary>
        /// Called only after the upload, to save the session summary for the item.
        /// </summary>
        private readonly ITrialManager _trialManager;

        /// <summary>
        /// Stores the four dependencies as given, with no null checks; a null one fails only when
        /// first used.
        /// </summary>
        public GraphingManager(IDatabaseProxy databaseProxy,
            SessionProxy sessionProxy,
            IUserManager userManager,
            ITrialManager trialManager)
        {
            _databaseProxy = databaseProxy;
            _sessionProxy = sessionProxy;
            _userManager = userManager;
            _trialManager = trialManager;
        }

        /// <summary>
        /// Returns the first details row for the session and item, or the proxy's default when none
        /// matches. GetMinTrialCount reads the same row type for its MinTrials value.
        /// </summary>
        public async Task<SessionBundleLoadItemDetailsGetResponseModel> GetGraphInfo(int sessionId, int itemId) => 
            await _databaseProxy.FirstOrDefaultAsync<SessionBundleLoadItemDetailsGetResponseModel>(s => 
                s.SessionId == sessionId && s.ItemId == itemId);

        /// <summary>
        /// Takes itemId before sessionId, the reverse of the neighbouring methods, so positional
        /// callers must keep that order. GraphAll and Graph rely on this row for Type, Id,
        /// ChainingMethod, ValueType and PromptsMinus.
        /// </summary>
        public async Task<SessionBundleLoadItems_DatumModel> GetGraphDatumModel(int itemId, int sessionId) =>
            await _databaseProxy.FirstOrDefaultAsync<SessionBundleLoadItems_DatumModel>(i => i.ItemId == itemId && i.SessionId == sessionId);

        /// <summary>
        /// Returns every stored graph point for the session and item, including the points
        /// SaveGraphDataPoint writes. It is not limited to the current user.
        /// </summary>
        public async Task<IEnumerable<SessionBundleLoadItemDetails_DataModel>> GetTrialGraph(int sessionId, int itemId) => await
            _databaseProxy.WhereAsync<SessionBundleLoadItemDetails_DataModel>(d => d.SessionId == sessionId && d.ItemId == itemId);

        /// <summary>
        /// Processes items one at a time, awaiting each upload before starting the next, so a
        /// failure stops the loop and leaves later items ungraphed. A datum row must exist for each
        /// id, because datum.Type is read directly.
        /// </summary>
        public async Task GraphAll(int sessionId, IEnumerable<int> itemIds)
        {
            foreach (int itemId in itemIds)
            {
                var datum = await GetGraphDatumModel(itemId, sessionId);
                // A fresh dictionary per item, holding at most one entry keyed by the datum's
                // type.
                Dictionary<LearnItemType, IEnumerable<SessionTrialBaseModel>> trials = new Dictionary<LearnItemType, IEnumerable<SessionTrialBaseModel>>();

                // A type with no case leaves the dictionary empty. ProcessGraphData still runs: it
                // stops timers, uploads a request with no values and saves the summary.
                switch (datum.Type)
                {
                    case LearnItemType.Score:
                        // GetTrialsAndCreateIfEmpty supplies a placeholder when nothing is stored,
                        // so each listed type is uploaded even with no recorded trials.
                        trials.Add(datum.Type, await GetTrialsAndCreateIfEmpty<ScoreTrialModel>(sessionId, itemId));
                        break;
                    case LearnItemType.Duration:
                        trials.Add(datum.Type, await GetTrialsAndCreateIfEmpty<DurationTrialModel>(sessionId, itemId));
                        break;
                    case LearnItemType.Rate:
                        trials.Add(datum.Type, await GetTrialsAndCreateIfEmpty<RateTrialModel>(sessionId, itemId));
                        break;
                    case LearnItemType.Frequency:
                        trials.Add(datum.Type, await GetTrialsAndCreateIfEmpty<FrequencyTrialModel>(sessionId, itemId));
                        break;
                    case LearnItemType.PercentCorrect:
                        trials.Add(datum.Type, await GetTrialsAndCreateIfEmpty<PercentCorrectTrialModel>(sessionId, itemId));
                        break;
                    case LearnItemType.PercentIndependent:
                        trials.Add(datum.Type, await GetTrialsAndCreateIfEmpty<PercentIndependentTrialModel>(sessionId, itemId));
                        break;
                    case LearnItemType.RatingScale:
                        trials.Add(datum.Type, await GetTrialsAndCreateIfEmpty<RatingScaleTrialModel>(sessionId, itemId));
                        break;
                    case LearnItemType.TimeSampling:
                        trials.Add(datum.Type, await GetTrialsAndCreateIfEmpty<TimeSamplingTrialModel>(sessionId, itemId));
                        break;
                    case LearnItemType.TaskAnalysis:
                        trials.Add(datum.Type, await GetTrialsAndCreateIfEmpty<TaskAnalysisTrialModel>(sessionId, itemId));
                        break;
                }

                // Runs once per item with that item's datum, so timers, upload, summary and
                // deletion are all per item.
                await ProcessGraphData(sessionId, datum, trials);
            }
        }

        /// <summary>
        /// Graphs one item whose trial model type the caller already knows. GraphSpecificTrialType
        /// maps a LearnItemType onto this.
        /// </summary>
        public async Task Graph<T>(int sessionId, int itemId) where T : SessionTrialBaseModel, new()
        {
            var trials = await GetTrialsAndCreateIfEmpty<T>(sessionId, itemId);

            if (trials.Any())
            {
                SessionBundleLoadItems_DatumModel datum = await GetGraphDatumModel(itemId, sessionId);
                // The key comes from the first trial's own Type rather than datum.Type.
                // AddTypeSpecificValues switches on this key, SaveGraphDataPoint on the bundle
                // item's type, and DeleteTrialData on datum.Type, so the three must agree for the
                // value and the cleanup to match.
                Dictionary<LearnItemType, IEnumerable<SessionTrialBaseModel>> trialDictionary = new Dictionary<LearnItemType, IEnumerable<SessionTrialBaseModel>>
                {
                    { trials.First().Type, trials }
                };

                await ProcessGraphData(sessionId, datum, trialDictionary);
            }
        }

        /// <summary>
        /// Never returns an empty list. With no stored trials it returns one placeholder holding
        /// only the item and session ids, so the item is still graphed and uploaded. For
        /// PercentCorrect that placeholder has no IsPositive, which gives one null value and a
        /// graph value of 0 out of 1, i.e. 0.00.
        /// </summary>
        public async Task<IEnumerable<SessionTrialBaseModel>> GetTrialsAndCreateIfEmpty<T>(int sessionId, int itemId) where T : SessionTrialBaseModel, new()
        {
            // Reads only the current user's rows for this session and item.
            var trials = await GetBranchTrialData<T>(sessionId, itemId);

            // A null result and an empty result are both treated as having no trials.
            if (trials == null || !trials.Any())
            {
                List<T> emptyTrial = new List<T>();
                // Only the two ids are set. Every other field keeps whatever new T() gives it, and
                // that is what AddTypeSpecificValues then reads.
                emptyTrial.Add(new T { BundleItemId = itemId, SessionId = sessionId });
                return emptyTrial;
            }

            return trials;
        }

        /// <summary>
        /// Order matters. Timers are closed before durations are read, the local point is saved
        /// before the upload, and trial rows are deleted only after the upload and the summary both
        /// succeed. If either of those throws, the trial rows stay and the item can be graphed
        /// again, although a local point has already been saved.
        /// </summary>
        private async Task ProcessGraphData(int sessionId, SessionBundleLoadItems_DatumModel datum, Dictionary<LearnItemType, IEnumerable<SessionTrialBaseModel>> trials)
        {
            // Stamps End on any still-active timer for this user and item before
            // AddTypeSpecificValues reads timer durations for Duration, Rate and TimeSampling.
            await StopRunningTrialTimers(sessionId, datum.ItemId);

            // The bundle item is read without a null check; its Name, Id and Type are used below.
            var item = await _databaseProxy.FirstOrDefaultAsync<BundleItemModel>(b => b.SessionId == sessionId && b.Id == datum.ItemId);

            // Only this contact's Id is used, as the UserId of each saved graph point.
            var currentUser = await _userManager.GetCurrentUserContactModelAsync();

            List<SessionItemSetValuePutRequest> values = new List<SessionItemSetValuePutRequest>();

            // Callers in this class pass one entry at most, so values holds zero or one request.
            foreach (var trialFormItem in trials)
            {
                // DataDate is local wall-clock time with its kind set to Unspecified, while
                // CreationUTC is UTC. MultiValues starts as an empty sequence, so types that never
                // set it send no multi-values and are skipped when AdditionalData is built.
                var value = await AddTypeSpecificValues(trialFormItem.Key, trialFormItem.Value, datum,
                        new SessionItemSetValuePutRequest
                        {
                            ChainingMethod = datum.ChainingMethod,
                            CreationUTC = DateTime.UtcNow,
                            DataDate = new DateTime(DateTime.Now.Ticks, DateTimeKind.Unspecified),
                            DataId = datum.Id,
                            FromSession = true,
                            ItemId = datum.ItemId,
                            MultiValues = Enumerable.Empty<SetItemMultiValue>(),
                            Name = item.Name,
                            SessionId = sessionId,
                            Type = datum.Type,
                            ValueType = datum.ValueType
                        });

                values.Add(value);

                // Computes the graph value from the finished request and saves it locally, one
                // point per request.
                await SaveGraphDataPoint(item, value, currentUser);
            }

            // Only multi-valued requests feed this, and only prompt entries with an id below -1.
            // An id of -2 is named "NR", -3 is named "ERR", and any lower id gets an empty name.
            // Score puts its prompt data on the request itself, not on MultiValues, so it never
            // reaches here.
            SessionDataPutRequest request = new SessionDataPutRequest
            {
                AdditionalData = values
                    .Where(v => v.SessionId.HasValue && (v.MultiValues?.Any() ?? false))
                    .SelectMany(v => v.MultiValues, (v, mv) => new { v, mv })
                    .Where(pair => pair.mv.DataAdditional?.Any() ?? false)
                    .SelectMany(pair => pair.mv.DataAdditional, (pair, da) => new { pair, da })
                    .Where(entry => entry.da.Id < -1)
                    .Select(entry => new SessionItemSetAdditionalDataPutRequest
                    {
                        CurrentUser = entry.pair.v.CurrentUser,
                        DataId = entry.pair.v.DataId,
                        FromSession = true,
                        ItemId = entry.pair.v.ItemId,
                        Name = entry.da.Id == TrialPrompt.NrPromptingItem.Id ? "NR" : (entry.da.Id == TrialPrompt.ErrPromptingItem.Id ? "ERR" : string.Empty),
                        SessionId = entry.pair.v.SessionId.Value
                    }).ToList(),
                Times = new List<SessionAddTimePostRequest>(),
                Values = values
            };

            // Sends the request values and any prompt entries in one call for the session.
            await _sessionProxy.SetSessionDataAsync(sessionId, request);

            // Runs only after a successful upload.
            await _trialManager.SaveSessionSummary(sessionId, datum.ItemId);

            // Clears the current user's trial rows of datum.Type for this item. Timer rows are
            // left in place.
            await DeleteTrialData(sessionId, datum.ItemId, datum.Type);
        }

        /// <summary>
        /// Fills the shared request in place with type-specific fields and returns the same object.
        /// Duration, Rate, Frequency, Score and RatingScale read only the first trial.
        /// PercentCorrect, PercentIndependent, TimeSampling and TaskAnalysis turn every trial into
        /// a multi-value. A type with no case returns the request unchanged.
        /// </summary>
        private async Task<SessionItemSetValuePutRequest> AddTypeSpecificValues(LearnItemType type, IEnumerable<SessionTrialBaseModel> trials, 
            SessionBundleLoadItems_DatumModel datum, SessionItemSetValuePutRequest request)
        {
            // The prompt-data value sent for each selected prompt in PercentIndependent.
            int selected = 1;

            if (trials.Any())
            {
                switch (type)
                {
                    case LearnItemType.Duration:
                        var durTrial = trials.First() as DurationTrialModel;
                        // Duration is the whole-second total of all this user's timers for the
                        // item, from GetTrialDuration.
                        request.Duration = await GetTrialDuration(request.SessionId.Value, request.ItemId);
                        break;

                    case LearnItemType.Rate:
                        var rateTrial = trials.First() as RateTrialModel;
                        // Rate sends the raw count as Value and the timer total as Duration.
                        // SaveGraphDataPoint later turns these into a per-minute rate.
                        request.Duration = await GetTrialDuration(request.SessionId.Value, request.ItemId);
                        request.Value = rateTrial.Score;
                        break;

                    case LearnItemType.Frequency:
                        var freqTrial = trials.First() as FrequencyTrialModel;
                        // Only the first trial's Score is sent; any further trials are ignored.
                        request.Value = freqTrial.Score;
                        break;

                    case LearnItemType.Score:
                        var scoreTrial = trials.First() as ScoreTrialModel;
                        request.Value = scoreTrial.ScoreValue;
                        // Negative prompts come first with Value 0, then positive prompts with
                        // Value 1, both tagged with the trial's BundleItemId. For example,
                        // negative [4] and positive [7, 9] give (4,0), (7,1), (9,1).
                        var negativePromptData = (scoreTrial.NegativePromptIds ?? Enumerable.Empty<int>()).Select(id => new SetAdditionalData
                        {
                            DataValueId = scoreTrial.BundleItemId,
                            Id = id,
                            Value = 0
                        });
                        var positivePromptData = (scoreTrial.PositivePromptIds ?? Enumerable.Empty<int>()).Select(id => new SetAdditionalData
                        {
                            DataValueId = scoreTrial.BundleItemId,
                            Id = id,
                            Value = 1
                        });
                        request.DataAdditional = negativePromptData.Concat(positivePromptData).ToList();
                        break;

                    case LearnItemType.PercentCorrect:
                        var pctCorrect = trials.Cast<PercentCorrectTrialModel>();
                        request.IsMultiValued = true;
                        // Trials is the number of rows, including any whose IsPositive is null.
                        request.Trials = pctCorrect.Count();

                        // Item numbers run 0, 1, 2 in the order the rows came back, independent of
                        // each row's TrialIndex.
                        int pctItemNum = 0;

                        var pctCorrectMultiVals = new List<SetItemMultiValue>();
                        foreach (var pct in pctCorrect)
                        {
                            var trialNegativeData = (pct.NegativePromptIds ?? Enumerable.Empty<int>()).Select(id => new SetAdditionalData
                            {
                                DataValueId = pct.BundleItemId,
                                Id = id,
                                Value = 0
                            });
                            var trialPositiveData = (pct.PositivePromptIds ?? Enumerable.Empty<int>()).Select(id => new SetAdditionalData
                            {
                                DataValueId = pct.BundleItemId,
                                Id = id,
                                Value = 1
                            });
                            var data = trialNegativeData.Concat(trialPositiveData);

                            // Each trial carries its own prompt entries. For example, IsPositive
                            // values true, false and null give Values 1, 0 and null, and
                            // SaveGraphDataPoint turns that into 1 of 3, or 33.33.
                            pctCorrectMultiVals.Add(new SetItemMultiValue
                            {
                                Active = true,
                                DataAdditional = data.ToList(),
                                Item = pctItemNum++,
                                Name = pct.TrialIndex.ToString(),
                                Value = pct.IsPositive != null ? (pct.IsPositive.Value ? 1 : 0) : (decimal?)null
                            });
                        }
                        request.MultiValues = pctCorrectMultiVals;
                        break;

                    case LearnItemType.PercentIndependent:
                        var pctIndependent = trials.Cast<PercentIndependentTrialModel>();
                        request.IsMultiValued = true;
                        // Every row becomes one multi-value whose Item is the trial row's Id.
                        request.Trials = pctIndependent.Count();

                        var pctIndependentMultiVals = new List<SetItemMultiValue>();
                        foreach (var pctInd in pctIndependent)
                        {
                            // A prompt entry is attached only when a prompt id above 0 was
                            // selected, and it is tagged with the trial's Id rather than the
                            // bundle item id. Value is 1 when the independent prompt was chosen.
                            // When PromptsMinus is false, any positive prompt also counts. For
                            // example, prompt 5 (not the independent one) scores 0 with
                            // PromptsMinus true and 1 with it false.
                            pctIndependentMultiVals.Add(new SetItemMultiValue
                            {
                                Active = true,
                                DataAdditional = pctInd.SelectedPromptId > 0 ? new List<SetAdditionalData>()
                                {
                                    new SetAdditionalData
                                    {
                                        DataValueId = pctInd.Id,
                                        Id = pctInd.SelectedPromptId,
                                        Value = selected
                                    }
                                } : null,
                                Item = pctInd.Id,
                                Name = pctInd.TrialIndex.ToString(),
                                Value = (pctInd.SelectedPromptId == TrialPrompt.IndPromptingItem.Id || (!datum.PromptsMinus && pctInd.SelectedPromptId > 0)) ? 1 : 0,
                            });
                        }
                        request.MultiValues = pctIndependentMultiVals;
                        break;

                    case LearnItemType.RatingScale:
                        var ratingTrial = trials.First() as RatingScaleTrialModel;
                        request.Value = ratingTrial.Rating;
                        break;

                    case LearnItemType.TimeSampling:
                        var timeSamplingTrials = trials.Cast<TimeSamplingTrialModel>();
                        // Duration again comes from the summed timers, as for Duration and Rate.
                        request.Duration = await GetTrialDuration(request.SessionId.Value, request.ItemId);
                        request.IsMultiValued = true;

                        // Trials with a null IsCorrect are left out. The result is a lazy query,
                        // so it is re-run each time MultiValues is enumerated, and every entry
                        // shares the item id as Item.
                        request.MultiValues = timeSamplingTrials.Where(t => t.IsCorrect != null).Select(t => new SetItemMultiValue
                        {
                            Active = true,
                            Item = request.ItemId,
                            Name = t.TrialNumber.ToString(),
                            Value = t.IsCorrect != null ? (t.IsCorrect.Value ? 1 : 0) : (decimal?)null
                        });

                        // Counts all trials, including the ones excluded above. For example, four
                        // rows with one null IsCorrect give Trials 4 but only three multi-values,
                        // and the percentage is taken over those three.
                        request.Trials = timeSamplingTrials.Count();
                            
                        break;

                    case LearnItemType.TaskAnalysis:
                        var taskTrials = trials.Cast<TaskAnalysisTrialModel>();
                        request.IsMultiValued = true;
                        // Trials is the number of task steps; each step's TrialIndex is carried on
                        // its multi-value.
                        request.Trials = taskTrials.Count();

                        // The prompt-data value sent for each selected prompt in TaskAnalysis.
                        int selectedPromptValue = 1;

                        var taskMultiVals = new List<SetItemMultiValue>();
                        foreach (var taskTrial in taskTrials)
                        {
                            // Uses the same 1/0 rule as PercentIndependent, based on
                            // datum.PromptsMinus. Active follows IsCurrentFocus, and Item is the
                            // step's Id, which SaveGraphDataPoint matches against the current
                            // criterion's task.
                            taskMultiVals.Add(new SetItemMultiValue
                            {
                                Active = taskTrial.IsCurrentFocus,
                                DataAdditional = taskTrial.SelectedPromptId > 0 ? new List<SetAdditionalData>
                                {
                                    new SetAdditionalData
                                    {
                                        DataValueId = taskTrial.Id,
                                        Id = taskTrial.SelectedPromptId,
                                        Value = selectedPromptValue
                                    }
                                } : null,
                                Item = taskTrial.Id,
                                Name = taskTrial.Title,
                                TrialIndex = taskTrial.TrialIndex,
                                Value = (taskTrial.SelectedPromptId == TrialPrompt.IndPromptingItem.Id || (!datum.PromptsMinus && taskTrial.SelectedPromptId > 0)) ? 1 : 0,
                            });
                        }
                        request.MultiValues = taskMultiVals;
                        break;
                }
            }

            return request;
        }

        /// <summary>
        /// Derives one number from the finished request and saves it as a local graph point. The
        /// switch uses the bundle item's type, and a type with no case saves 0. The percentage
        /// cases count values above 0 over all multi-values, times 100. Math.Round on decimal uses
        /// banker's rounding, so a midpoint goes to the even digit. For example, 2 positive out of
        /// 3 gives 66.666… and 66.67.
        /// </summary>
        private async Task SaveGraphDataPoint(BundleItemModel bundleItem,
            SessionItemSetValuePutRequest sessionItemSetValuePutRequest, ContactModel currentUser)
        {
            int percentScale = 100;
            decimal value = default(decimal);
            int positiveCount = 0;
            int totalTrialCount = 0;
            decimal seconds = default;

            switch (bundleItem.Type)
            {
                case LearnItemType.PercentCorrect:
                    // Null values count toward the total but not as positive. An empty or missing
                    // set leaves the value at 0.
                    totalTrialCount = sessionItemSetValuePutRequest.MultiValues?.Count() ?? 0;
                    if (totalTrialCount > 0)
                    {
                        positiveCount = sessionItemSetValuePutRequest.MultiValues.Count(m => m.Value > default(decimal));
                        value = Math.Round(((decimal)positiveCount / totalTrialCount) * 100, 2);
                    }
                    break;

                case LearnItemType.PercentIndependent:
                    totalTrialCount = sessionItemSetValuePutRequest.MultiValues?.Count() ?? 0;
                    if (totalTrialCount > 0)
                    {
                        positiveCount = sessionItemSetValuePutRequest.MultiValues.Count(m => m.Value > default(decimal));
                        value = Math.Round(((decimal)positiveCount / totalTrialCount) * 100, 2);
                    }
                    break;

                case LearnItemType.TaskAnalysis:
                    if (sessionItemSetValuePutRequest.MultiValues != null)
                    {
                        // ChainingMethod 0 scores the share of positive steps; any other value
                        // scores against the current criterion's task.
                        if (sessionItemSetValuePutRequest.ChainingMethod == 0)
                        {
                            totalTrialCount = sessionItemSetValuePutRequest.MultiValues?.Count() ?? 0;
                            if (totalTrialCount > 0)
                            {
                                positiveCount = sessionItemSetValuePutRequest.MultiValues.Count(m => m.Value > default(decimal));
                                value = Math.Round(((decimal)positiveCount / totalTrialCount) * 100, 2);
                            }
                        }
                        else
                        {
                            //if current trial is a task with a criteria then value equals the criteria value for the task
                            var trialCriterion = await _databaseProxy.FirstOrDefaultAsync<SessionBundleLoadItems_CriterionModel>(c =>
                                c.SessionId == sessionItemSetValuePutRequest.SessionId &&
                                c.ItemId == sessionItemSetValuePutRequest.ItemId &&
                                c.IsCurrent == true);

                            // A missing criterion, or a Task of 0 or less, falls through to the
                            // plain percentage below.
                            if (trialCriterion?.Task > 0)
                            {
                                var chainItemToCheck = await _databaseProxy.FirstOrDefaultAsync<SessionBundleLoadItems_TaskModel>(t =>
                                t.SessionId == sessionItemSetValuePutRequest.SessionId &&
                                t.Id == trialCriterion.Task);

                                if (chainItemToCheck != null)
                                {
                                    // Matches the step whose Item equals the task row's Id. If the
                                    // task row or the step is missing, the value stays 0.
                                    var chainTrial = sessionItemSetValuePutRequest.MultiValues?.FirstOrDefault(m => m.Item == chainItemToCheck.Id);
                                    if(chainTrial != null)
                                    {
                                        // Step values are 0 or 1, so the point is 0 or 100 for the
                                        // focused task.
                                        value = (chainTrial.Value * percentScale).Value;

                                    }
                                }
                            }
                            else
                            {
                                totalTrialCount = sessionItemSetValuePutRequest.MultiValues?.Count() ?? 0;
                                if (totalTrialCount > 0)
                                {
                                    positiveCount = sessionItemSetValuePutRequest.MultiValues.Count(m => m.Value > default(decimal));
                                    value = Math.Round(((decimal)positiveCount / totalTrialCount) * 100, 2);
                                }
                            }
                        }
                    }
                    break;

                case LearnItemType.TimeSampling:
                    // Only entries exactly equal to 1 count as positive, over all entries present.
                    if (sessionItemSetValuePutRequest.MultiValues?.Count() > 0)
                    {
                        positiveCount = sessionItemSetValuePutRequest.MultiValues.Count(i => i.Value != null && i.Value == 1);
                        totalTrialCount = sessionItemSetValuePutRequest.MultiValues.Count();
                        value = Math.Round(((decimal)positiveCount / totalTrialCount) * 100, 2);
                    }

                    break;

                case LearnItemType.Rate:
                    // Value is treated as a count over seconds and reported per minute. For
                    // example, 30 over 120 seconds gives 30 / 2 = 15.00. A zero duration or a
                    // missing field leaves 0.
                    if (sessionItemSetValuePutRequest.Value != null && sessionItemSetValuePutRequest.Duration != null)
                    {
                        decimal durationSeconds = sessionItemSetValuePutRequest.Duration.Value;

                        if (durationSeconds > 0M)
                        {
                            value = Math.Round(sessionItemSetValuePutRequest.Value.Value / (durationSeconds / 60), 2);
                        }
                    }

                    break;

                case LearnItemType.Duration:
                    // Stored in seconds as summed from the timers.
                    if (sessionItemSetValuePutRequest.Duration != null)
                    {
                        seconds = sessionItemSetValuePutRequest.Duration.Value;
                        value = Math.Round(seconds, 2);
                    }

                    break;

                case LearnItemType.Frequency:
                case LearnItemType.RatingScale:
                case LearnItemType.Score:
                    // The sent value is stored as is, rounded to 2 places; a null value leaves 0.
                    if (sessionItemSetValuePutRequest.Value != null)
                    {
                        value = Math.Round(sessionItemSetValuePutRequest.Value.Value, 2);
                    }

                    break;
            }

            // A missing session id on the request becomes 0. DataDate here is UTC, unlike the
            // local DataDate on the upload request. currentUser must be non-null.
            SessionBundleLoadItemDetails_DataModel newItem = new SessionBundleLoadItemDetails_DataModel
            {
                SessionId = sessionItemSetValuePutRequest.SessionId ?? default(int),
                CreationDate = DateTime.UtcNow,
                DataDate = DateTime.UtcNow,
                DoNotDelete = true,
                ItemId = bundleItem.Id,
                Name = sessionItemSetValuePutRequest.Name,
                Type = sessionItemSetValuePutRequest.Type,
                Value = value,
                ValueType = sessionItemSetValuePutRequest.ValueType,
                UserId = currentUser.Id
            };

            await _databaseProxy.SaveAsync(newItem);
        }

        /// <summary>
        /// Like GetTrialsAndCreateIfEmpty, but there is no placeholder, the result may be empty,
        /// and an unlisted type returns null. MinTrialsRemaining treats that null as zero trials.
        /// </summary>
        public async Task<IEnumerable<SessionTrialBaseModel>> GetBranchTrialDataFromLearnType(LearnItemType type, int sessionId, int itemId)
        {
            switch (type)
            {
                case LearnItemType.Score:
                    return await GetBranchTrialData<ScoreTrialModel>(sessionId, itemId);

                case LearnItemType.Duration:
                    return await GetBranchTrialData<DurationTrialModel>(sessionId, itemId);

                case LearnItemType.Rate:
                    return await GetBranchTrialData<RateTrialModel>(sessionId, itemId);

                case LearnItemType.Frequency:
                    return await GetBranchTrialData<FrequencyTrialModel>(sessionId, itemId);

                case LearnItemType.PercentCorrect:
                    return await GetBranchTrialData<PercentCorrectTrialModel>(sessionId, itemId);

                case LearnItemType.PercentIndependent:
                    return await GetBranchTrialData<PercentIndependentTrialModel>(sessionId, itemId);

                case LearnItemType.RatingScale:
                    return await GetBranchTrialData<RatingScaleTrialModel>(sessionId, itemId);

                case LearnItemType.TimeSampling:
                    return await GetBranchTrialData<TimeSamplingTrialModel>(sessionId, itemId);

                case LearnItemType.TaskAnalysis:
                    return await GetBranchTrialData<TaskAnalysisTrialModel>(sessionId, itemId);
            }

            return null;
        }

        /// <summary>
        /// Dispatches to Graph&lt;T&gt; with the trial model matching the type; an unlisted type
        /// does nothing.
        /// </summary>
        public async Task GraphSpecificTrialType(LearnItemType type, int sessionId, int itemId)
        {
            switch (type)
            {
                case LearnItemType.Score:
                    await Graph<ScoreTrialModel>(sessionId, itemId);
                    break;
                case LearnItemType.Duration:
                    await Graph<DurationTrialModel>(sessionId, itemId);
                    break;
                case LearnItemType.Rate:
                    await Graph<RateTrialModel>(sessionId, itemId);
                    break;
                case LearnItemType.Frequency:
                    await Graph<FrequencyTrialModel>(sessionId, itemId);
                    break;
                case LearnItemType.PercentCorrect:
                    await Graph<PercentCorrectTrialModel>(sessionId, itemId);
                    break;
                case LearnItemType.PercentIndependent:
                    await Graph<PercentIndependentTrialModel>(sessionId, itemId);
                    break;
                case LearnItemType.RatingScale:
                    await Graph<RatingScaleTrialModel>(sessionId, itemId);
                    break;
                case LearnItemType.TimeSampling:
                    await Graph<TimeSamplingTrialModel>(sessionId, itemId);
                    break;
                case LearnItemType.TaskAnalysis:
                    await Graph<TaskAnalysisTrialModel>(sessionId, itemId);
                    break;
            }
        }

        /// <summary>
        /// Score, Frequency, Duration and RatingScale always qualify. Rate qualifies only when
        /// this user has at least one timer row for the item. Every other type returns false.
        /// </summary>
        public async Task<bool> CanBeGraphedWithNoData(LearnItemType learnType, int sessionId, int itemId)
        {
            bool canBeGraphed = false;
            switch (learnType)
            {
                case LearnItemType.Score:
                case LearnItemType.Frequency:
                case LearnItemType.Duration:
                case LearnItemType.RatingScale:
                    canBeGraphed = true;
                    break;
                case LearnItemType.Rate:
                    // The query matches GetTrialDuration's filter, so true means a Rate duration
                    // can be computed from at least one timer row.
                    var userId = _userManager.CurrentUser.Id;
                    var times = await _databaseProxy.WhereAsync<TrialTimerModel>(t => 
                        t.SessionId == sessionId && 
                        t.BundleItemId == itemId &&
                        t.UserId == userId);

                    canBeGraphed = times.Any();
                    break;
            }

            return canBeGraphed;
        }

        /// <summary>
        /// The gap between the configured minimum and the stored trial count, clamped at 0. For
        /// example, a minimum of 10 with 3 trials gives 7, and 12 trials gives 0. A type with no
        /// trial model counts as zero trials.
        /// </summary>
        public async Task<int> MinTrialsRemaining(LearnItemType learnType, int sessionId, int itemId)
        {
            var branchTrials = await GetBranchTrialDataFromLearnType(learnType, sessionId, itemId);
            var trialCount = branchTrials != null ? branchTrials.Count() : 0;
            var minTrials = await GetMinTrialCount(sessionId, itemId);

            var remaining = minTrials - trialCount;

            return remaining < 0 ? 0 : remaining;
        }

        /// <summary>
        /// Returns every mapping row whose CombinedGraphId matches.
        /// </summary>
        public async Task<IEnumerable<CombinedGraphMappingModel>> GetCombinedGraphMappings(int sessionId, int combinedGraphId)
        {
            return await _databaseProxy.WhereAsync<CombinedGraphMappingModel>(c => c.CombinedGraphId == combinedGraphId);
        }

        /// <summary>
        /// The MinTrials value from the item's details row; a missing row gives 0.
        /// </summary>
        private async Task<int> GetMinTrialCount(int sessionId, int itemId)
        {
            var minTrials = await _databaseProxy.FirstOrDefaultAsync<SessionBundleLoadItemDetailsGetResponseModel>(t => t.SessionId == sessionId && t.ItemId == itemId);
            return minTrials?.MinTrials ?? 0;
        }

        private async Task<IEnumerable<SessionTrialBaseModel>> GetBranchTrialData<T>(int sessionId, int itemId) where T : SessionTrialBaseModel, new()
        {
            // Reads the current user synchronously; every trial query is limited to that user's
            // rows.
            var userId = _userManager.CurrentUser.Id;
            return await _databaseProxy.WhereAsync<T>(t => 
                t.SessionId == sessionId &&
                t.BundleItemId == itemId &&
                t.UserId == userId);
        }

        /// <summary>
        /// Only timers marked IsActive are touched. Each gets End set to the current UTC time and
        /// is saved on its own.
        /// </summary>
        private async Task StopRunningTrialTimers(int sessionId, int itemId)
        {
            var userId = _userManager.CurrentUser.Id;
            IEnumerable<TrialTimerModel> times = await _databaseProxy.WhereAsync<TrialTimerModel>(t => 
                t.SessionId == sessionId && 
                t.BundleItemId == itemId &&
                t.UserId == userId);

            foreach(var time in times)
            {
                if (time.IsActive)
                {
                    time.End = DateTime.UtcNow;
                    await _databaseProxy.SaveAsync(time);
                }
            }
        }

        /// <summary>
        /// Sums all of this user's timers for the item, whether running or stopped. Each timer is
        /// cut to whole seconds before adding, so timers of 1.9 s and 2.9 s give 1 + 2 = 3, not 4.
        /// </summary>
        public async Task<int> GetTrialDuration(int sessionId, int itemId)
        {
            var userId = _userManager.CurrentUser.Id;
            var times = await _databaseProxy.WhereAsync<TrialTimerModel>(t =>
                t.SessionId == sessionId &&
                t.BundleItemId == itemId &&
                t.UserId == userId);

            return times?.Sum(t => (int)t.Duration.TotalSeconds) ?? 0;
        }

        /// <summary>
        /// Deletes only the current user's rows of the model matching the type; an unlisted type
        /// deletes nothing.
        /// </summary>
        private async Task DeleteTrialData(int sessionId, int itemId, LearnItemType type)
        {
            var userId = _userManager.CurrentUser.Id;
            switch (type)
            {
                case LearnItemType.Score:
                    await _databaseProxy.DeleteWhereAsync<ScoreTrialModel>(
                        t => t.SessionId == sessionId && t.BundleItemId == itemId && t.UserId == userId);
                    break;
                case LearnItemType.Duration:
                    await _databaseProxy.DeleteWhereAsync<DurationTrialModel>(
                        t => t.SessionId == sessionId && t.BundleItemId == itemId && t.UserId == userId);
                    break;
                case LearnItemType.Rate:
                    await _databaseProxy.DeleteWhereAsync<RateTrialModel>(
                        t => t.SessionId == sessionId && t.BundleItemId == itemId && t.UserId == userId);
                    break;
                case LearnItemType.Frequency:
                    await _databaseProxy.DeleteWhereAsync<FrequencyTrialModel>(
                        t => t.SessionId == sessionId && t.BundleItemId == itemId && t.UserId == userId);
                    break;
                case LearnItemType.PercentCorrect:
                    await _databaseProxy.DeleteWhereAsync<PercentCorrectTrialModel>(
                        t => t.SessionId == sessionId && t.BundleItemId == itemId && t.UserId == userId);
                    break;
                case LearnItemType.PercentIndependent:
                    await _databaseProxy.DeleteWhereAsync<PercentIndependentTrialModel>(
                        t => t.SessionId == sessionId && t.BundleItemId == itemId && t.UserId == userId);
                    break;
                case LearnItemType.RatingScale:
                    await _databaseProxy.DeleteWhereAsync<RatingScaleTrialModel>(
                        t => t.SessionId == sessionId && t.BundleItemId == itemId && t.UserId == userId);
                    break;
                case LearnItemType.TimeSampling:
                    await _databaseProxy.DeleteWhereAsync<TimeSamplingTrialModel>(
                        t => t.SessionId == sessionId && t.BundleItemId == itemId && t.UserId == userId);
                    break;
                case LearnItemType.TaskAnalysis:
                    await _databaseProxy.DeleteWhereAsync<TaskAnalysisTrialModel>(
                        t => t.SessionId == sessionId && t.BundleItemId == itemId && t.UserId == userId);
                    break;
            }
        }
    }
}
