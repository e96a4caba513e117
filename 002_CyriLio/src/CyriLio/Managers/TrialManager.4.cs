using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

using Bramenex.Api.Client.Api;
using Bramenex.Api.Client.Model;

using ElteFen.Core.Models.SessionDataSet;
using ElteFen.Core.Models.SessionTrialItems;

using CyriLio.Interfaces;

using CyriLio.Services;

using ElteFen.Core.Helpers;
using ElteFen.Core.Interfaces;

using Ability = CyriLio.Util.Constants.OperationalDefinitionTypes.Ability;
using AbilityCriteria = CyriLio.Util.Constants.OperationalDefinitionTypes.AbilityCriteria;
using Duration = CyriLio.Util.Constants.OperationalDefinitionTypes.Duration;
using Frequency = CyriLio.Util.Constants.OperationalDefinitionTypes.Frequency;
using Rate = CyriLio.Util.Constants.OperationalDefinitionTypes.Rate;
using RatingScale = CyriLio.Util.Constants.OperationalDefinitionTypes.RatingScale;
using CriterionDeterminationType = ElteFen.Core.Helpers.Constants.CriterionDeterminationType;
using TaskAnalysisType = CyriLio.Util.Constants.OperationalDefinitionTypes.TaskAnalysisType;

namespace CyriLio.Managers
{
	public partial class TrialManager : ITrialManager
	{
		#region ITrialManager implementation
		/// <summary>
		/// Finalizes one bundle's stored trials for the session. Returns an empty string when no
		/// load item matches, no trials are found, or the type has no case; otherwise it returns
		/// whatever the chosen model's save returns, or a trial item id or error message.
		/// </summary>
		public async Task<string> SetupBundle(int sessionId, BundleItemModel bundle)
		{
			var rc = string.Empty;

			// Only the first load item for this session and bundle is used. Without one, nothing
			// is finalized.
			var loadItem = SessionDataSet.LoadItems.ToList().Where(l => l.sessionid == sessionId && l.BundleId == bundle.BundleId).FirstOrDefault();

			if (loadItem != null)
			{
				var rateTrialResultModel = await _dbService.SelectAsync<ScoreTrialModel>();

				var rateTrials = rateTrialResultModel.Where(_ => _.BundleID == bundle.BundleId && _.SessionID == sessionId);

				// Any stored score trial for this bundle and session sends it down the rate,
				// duration, frequency or rating scale path, matched by Operational_Defn_ID. Only
				// when there are none does the Operational_Defn_Type switch below run.
				if (rateTrials.Any())
				{
					switch (bundle.Operational_Defn_ID)
					{
						case Rate.ELAPSED_TIME_BAR:
						case Rate.DISCRETE_TRIAL:
						case Rate.DISCRETE_TRIAL_G:
						case Rate.PER_MINUTE:
						case Rate.ABILITY:
							var rateTrialModel = new RateTrialModel();

							rateTrialModel.Init(sessionId, bundle, rateTrials);
							rateTrialModel.DataSetNumber = loadItem.data_setnumber;

							rc = await rateTrialModel.SetTimeThreshold(_dbService);
							break;
						case Duration.DURATION_TIMER:
							var durationTrialModel = new DurationTrialModel();

							durationTrialModel.Init(sessionId, bundle, rateTrials);
							durationTrialModel.DataSetNumber = loadItem.data_setnumber;

							rc = await durationTrialModel.SetTimeThreshold(_dbService);
							break;
						case Frequency.FREQUENCY:
							var frequencyTrialModel = new FrequencyTrialModel();

							frequencyTrialModel.Init(sessionId, bundle, rateTrials);
							rc = await frequencyTrialModel.SetTimeThreshold(_dbService);
							break;
						case RatingScale.RATING_SCALE:
							var ratingScaleTrialModel = new RatingScaleTrialModel();

							ratingScaleTrialModel.Init(sessionId, bundle, rateTrials);
							rc = await ratingScaleTrialModel.SetTimeThreshold(_dbService);
							break;
						default:
							break;
					}
				}
				else
				{
					// Matched by Operational_Defn_Type, not by the ID used in the score trial
					// switch above.
					switch (bundle.Operational_Defn_Type)
					{
						case Ability.PERCENT_CORRECT:
							IEnumerable<PercentCorrectTrialModel> percentResult = await PercentCorrectTrialModel.GetRecordsBySessionBundleItem(loadItem.id, "end_dt DESC");
							IEnumerable<PercentCorrectTrialModel> percentTrials = percentResult.Where(_ => _.BundleID == bundle.BundleId && _.SessionID == sessionId);

							if (percentTrials.Any())
							{
								var percentCorrectTrialModel = new PercentCorrectTrialModel();

								percentCorrectTrialModel.Init(sessionId, bundle, percentTrials);
								percentCorrectTrialModel.DataSetNumber = loadItem.data_setnumber;

								rc = await percentCorrectTrialModel.SetTimeThreshold(_dbService);
							}
							break;
						case Ability.TASK_ANALYSIS:

							int dataSetNumber = loadItem.data_setnumber;

							TrialModel taskAnalysisTrialModel = null;
							IEnumerable<TaskAnalysisTrialModel> taskAnalysisTrials;

							IEnumerable<n<int, int>> dataPoints;

							decimal currentPercent;

							// For consecutive trials across all tasks, percentages are first
							// accumulated over the tasks, and then every task is finalized in a
							// second pass.
							if (loadItem.CriterionDeterminationType == CriterionDeterminationType.CONSECUTIVE_TRIALS_ALL_TASKS)
							{
								IEnumerable<TaskAnalysisTrialModel> taskAnalysisResult = await TaskAnalysisTrialModel.GetRecordsBySessionTaskItem(loadItem.id, "end_dt DESC");
								taskAnalysisTrials = taskAnalysisResult.Where(_ => _.BundleID == bundle.BundleId && _.SessionID == sessionId);

								currentPercent = 0.0M;

								dataPoints = new List<n<int, int>>();

								// Tasks are processed in task_seqnum order, so data points build
								// in sequence. The query is deferred and is enumerated again by
								// the second loop.
								var sessionTaskDefinitions = SessionDataSet.TaskDefinitions.
																			ToList().
																				Where(t => t.data_setnumber == dataSetNumber).
																				OrderBy(t => t.task_seqnum);

								foreach (SessionBundleLoadItems_TaskModel sessionTaskDefinition in sessionTaskDefinitions)
								{
									session_task_definition sessionTaskDefinitionModel = sessionTaskDefinition.ToApiModel();

									TaskAnalysisCalculationTrialModel result =
													TaskAnalysisCalculationTrialModel.
														CalculatePercentShortCircuit(sessionTaskDefinitionModel,
																					 sessionId,
																					 bundle,
																					 dataPoints,
																					 taskAnalysisTrials);

									dataPoints = result.DataPoints;
									currentPercent = result.CurrentPercent;

									// Accumulation stops at the first task that brings the percent
									// to 100. Later tasks add no data points.
									if (currentPercent == 100)
									{
										break;
									}
								}

								// One model is reused for every task, and Init is called again
								// before each task is finalized.
								foreach (SessionBundleLoadItems_TaskModel sessionTaskDefinition in sessionTaskDefinitions)
								{
									if (taskAnalysisTrialModel == null)
									{
										taskAnalysisTrialModel = new TaskAnalysisTrialModel();
									}

									taskAnalysisTrialModel.Init(sessionId, bundle, taskAnalysisTrials);
									taskAnalysisTrialModel.DataSetNumber = dataSetNumber;

									session_task_definition sessionTaskDefinitionModel = sessionTaskDefinition.ToApiModel();

									await taskAnalysisTrialModel.FinalizeItem(sessionTaskDefinitionModel, bundle, _dbService);
								}
							}
							else
							{
								dataPoints = new List<n<int, int>>();

								// BEGIN and END markers bracket the data points in every mode
								// except first and last trials.
								if (loadItem.CriterionDeterminationType != CriterionDeterminationType.FIRST_LAST_TRIALS_ALL_TASKS)
								{
									dataPoints = dataPoints.Concat(TaskAnalysisCalculationTrialModel.DataPoints(DataPointType.BEGIN));
								}

								IEnumerable<SessionBundleLoadItems_TaskModel> sessionTaskDefinitions = SessionDataSet.TaskDefinitions.
										ToList().
											Where(t => t.data_setnumber == dataSetNumber).
											OrderBy(t => t.task_seqnum);

								foreach (SessionBundleLoadItems_TaskModel sessionTaskDefinition in sessionTaskDefinitions)
								{
									session_task_definition sessionTaskDefinitionModel = sessionTaskDefinition.ToApiModel();

									// Trials are fetched per task definition and kept newest first
									// by EndDt.
									IEnumerable<TaskAnalysisTrialModel> taskAnalysisResult = await TaskAnalysisTrialModel.GetTrialsBySessionTaskDefinition(sessionTaskDefinition.id, "end_dt DESC");

									taskAnalysisTrials = taskAnalysisResult.
														Where(_ => _.BundleID == bundle.BundleId &&
																   _.SessionID == sessionId).
														OrderByDescending(_ => _.EndDt);

									TaskAnalysisTrialModel tempTaskAnalysisTrialModel = null;
	
									// When a task has no trials, null is passed on as its trial
									// model.
									if (taskAnalysisTrials.Any())
									{
										tempTaskAnalysisTrialModel = new TaskAnalysisTrialModel();

										tempTaskAnalysisTrialModel.Init(sessionId, bundle, taskAnalysisTrials);
										tempTaskAnalysisTrialModel.DataSetNumber = dataSetNumber;
									}

									if (taskAnalysisTrialModel == null)
									{
										taskAnalysisTrialModel = new TaskAnalysisTrialModel();
									}

									await TaskAnalysisCalculationTrialModel.
											CalculatePercent(taskAnalysisTrialModel,
															 sessionTaskDefinitionModel,
															 sessionId,
															 bundle,
															 dataPoints,
															 tempTaskAnalysisTrialModel);

									// Data points are threaded through each call, so each task's
									// calculation sees the points from earlier tasks.
									dataPoints = taskAnalysisTrialModel.DataPoints;
								}

								if (loadItem.CriterionDeterminationType != CriterionDeterminationType.FIRST_LAST_TRIALS_ALL_TASKS)
								{
									dataPoints = dataPoints.Concat(TaskAnalysisCalculationTrialModel.DataPoints(DataPointType.END));
								}

								int taskDefinitionsCount = sessionTaskDefinitions.Count();

								// With no task definitions for this data set, nothing is saved and
								// rc stays empty.
								if (taskDefinitionsCount > 0)
								{
									taskAnalysisTrialModel.TaskCount = taskDefinitionsCount;

									currentPercent = TaskAnalysisCalculationTrialModel.CalculatePercent(taskAnalysisTrialModel.SequenceModel);

									if (currentPercent == 100)
									{
										// A status of 2 marks a trial that reached 100 percent.
										taskAnalysisTrialModel.TrialStatus = 2;
									}

									// The percent is floored, not rounded. For example, 66.67 is
									// stored as 66 and 99.9 as 99.
									taskAnalysisTrialModel.TaskSuccessVal = (int)(Math.Floor(currentPercent));

									await taskAnalysisTrialModel.FinalizeItem(_dbService);

									// This reads the row id of the insert done by FinalizeItem
									// just above. Any database write placed between the two calls
									// would change the id passed to SaveChanges.
									int trialItemId = (int)(_dbService.LastInsertRowId);
									var saveChangesResponse = await SaveChanges(sessionId, trialItemId);

									// On success rc holds the new trial item id as text; otherwise
									// it holds the error message.
									rc = saveChangesResponse.wasSuccess ? trialItemId.ToString() : saveChangesResponse.errorMessage;
								}

								// In first and last trials mode, each task is calculated again
								// after the combined row has been saved, using trials fetched per
								// task definition.
								if (loadItem.CriterionDeterminationType == CriterionDeterminationType.FIRST_LAST_TRIALS_ALL_TASKS)
								{
									foreach (SessionBundleLoadItems_TaskModel sessionTaskDefinition in sessionTaskDefinitions)
									{
										session_task_definition sessionTaskDefinitionModel = sessionTaskDefinition.ToApiModel();

										IEnumerable<TaskAnalysisTrialModel> taskAnalysisResult = await TaskAnalysisTrialModel.GetRecordsBySessionTaskDefinition(sessionTaskDefinition.id, "end_dt DESC");

										taskAnalysisTrials = taskAnalysisResult.
																Where(_ => _.BundleID == bundle.BundleId &&
																	_.SessionID == sessionId);

										TaskAnalysisTrialModel tempTaskAnalysisTrialModel = null;

										if (taskAnalysisTrials.Any())
										{
											tempTaskAnalysisTrialModel = new TaskAnalysisTrialModel();

											tempTaskAnalysisTrialModel.Init(sessionId, bundle, taskAnalysisTrials);
											tempTaskAnalysisTrialModel.DataSetNumber = dataSetNumber;
										}

										currentPercent = await TaskAnalysisCalculationTrialModel.
																CalculatePercentFirstAndLast(taskAnalysisTrialModel,
																							 sessionTaskDefinitionModel,
																							 sessionId,
																							 bundle,
																							 dataPoints,
																							 tempTaskAnalysisTrialModel);
									}
								}
							}
							break;
					}
				}
			}

			return rc;
		}

		/// <summary>
		/// Handles percent independent and time sampling bundles. Any other type, or a missing load
		/// item, returns an empty string.
		/// </summary>
		public async Task<string> SetupSecureBundle(int sessionId, BundleItemModel bundle)
		{
			var rc = string.Empty;

			var loadItem = SessionDataSet.LoadItems.ToList().Where(l => l.sessionid == sessionId && l.BundleId == bundle.BundleId).FirstOrDefault();

			if (loadItem != null)
			{
				switch (bundle.Operational_Defn_Type)
				{
					case Ability.PERCENT_INDEPENDENT:
						IEnumerable<PercentIndependentTrialModel> percentResult = await PercentIndependentTrialModel.GetTrialsBySessionBundleItem(loadItem.id, "end_dt DESC");

						IEnumerable<PercentIndependentTrialModel> percentTrials = percentResult.
																				  Where(_ => _.BundleID == bundle.BundleId &&
																					  		_.SessionID == sessionId);
						// Without matching trials nothing is written and rc stays empty.
						if (percentTrials.Any())
						{
							var percentIndependentTrialModel = new PercentIndependentTrialModel();

							percentIndependentTrialModel.Init(sessionId, bundle, percentTrials);
							rc = await percentIndependentTrialModel.SetTimeThreshold(_dbService);
						}
						break;
					case Ability.TIME_SAMPLING:
						IEnumerable<TimeSamplingTrialModel> timeSamplingResult = await TimeSamplingTrialModel.GetTrialsBySessionBundleItem(loadItem.id, "end_dt DESC");

						IEnumerable<TimeSamplingTrialModel> timeSamplingTrials = timeSamplingResult.
																				 Where(_ => _.BundleID == bundle.BundleId &&
																					 		_.SessionID == sessionId);

						if (timeSamplingTrials.Any())
						{
							var timeSamplingTrialModel = new TimeSamplingTrialModel();

							// Time sampling is initialized without the session id, and it updates
							// a note rather than setting a time threshold.
							timeSamplingTrialModel.Init(bundle, timeSamplingTrials);
							rc = await timeSamplingTrialModel.UpdateNote(_dbService);
						}
						break;
				}
			}

			return rc;
		}
		#endregion
	}
}
