/*
 * Builds a short display string for one bundle item's recorded trials in a session, and picks the
 * format by the bundle's type rather than by the trialType argument. Each branch queries the
 * stored trial rows through _databaseProxy, matching the session id and bundle item id. It then
 * turns them into a single value, a ratio, a percentage or a duration. Some branches also read the
 * session datum or the current criterion and task records. Unsupported types, and single-record
 * types with no stored row, produce null.
 */
using CyriLio.Interfaces;
using ElteFen.Core.Helpers;
using ElteFen.Core.Interfaces;
using ElteFen.Core.Models.SessionDataSet;
using ElteFen.Core.Models.SessionTrialItems;
using System;
using System.Linq.Expressions;
using System.Text.Json;
using System.Linq;
using System.Threading.Tasks;
using Bramenex.Api.Client.Enums;

namespace CyriLio.Managers
{
    public partial class TrialManager : ITrialManager
    {
        public async Task<string> GetTrialDisplayValueAsync(LearnItemType trialType, int sessionId, BundleItemModel bundle)
        {
            switch (bundle.Type)
            {
                // Score
                case LearnItemType.Score:
                    {
                        var trial = await _databaseProxy.FirstOrDefaultAsync<ScoreTrialModel>(t => t.SessionId == sessionId && t.BundleItemId == bundle.Id);
                        // Yields null when no score trial exists; otherwise two decimals, e.g. 7.5
                        // becomes "7.50".
                        return trial?.ScoreValue.ToString("f2");
                    }

                // Rate
                case LearnItemType.Rate:
                    {
                        var trial = await _databaseProxy.FirstOrDefaultAsync<RateTrialModel>(t => t.SessionId == sessionId && t.BundleItemId == bundle.Id);

                        // The duration lookup is keyed by bundle.SessionId rather than the
                        // sessionId argument.
                        var duration = await GetTrialDuration(bundle.SessionId, bundle.Id);

                        var perTimeScore = default(decimal);
                        // The seconds check prevents division by zero; with no trial or a zero
                        // duration the rate stays 0.00.
                        if (trial != null && duration.TotalSeconds > 0)
                            perTimeScore = (60 / (decimal)duration.TotalSeconds) * trial.Score;
                        
                        // Produces e.g. "5.00 : 10 / 00:02:00"; when no trial exists the null
                        // score concatenates as empty text, giving "0.00 :  / ...".
                        return perTimeScore.ToString("f2") + " : " + trial?.Score.ToString() + " / " + duration.ToString(@"hh\:mm\:ss");
                    }
                
                // Percent correct
                case LearnItemType.PercentCorrect:
                    {
                        var trials = await _databaseProxy.WhereAsync<PercentCorrectTrialModel>(t =>
                                t.SessionId == sessionId && t.BundleItemId == bundle.Id);

                        var percent = default(decimal);
                        
                        if (trials.Any())
                        {
                            // The decimal cast avoids integer division: 3 positive of 4 trials
                            // gives 0.75, shown as "75.00%". With no trials the result stays
                            // "0.00%".
                            percent = (decimal)trials.Count(i => i.IsPositive == true)/trials.Count();
                        }

                        return $"{percent * 100:0.00}%";
                    }

                // Duration    
                case LearnItemType.Duration:
                    {
                        var duration = await GetTrialDuration(bundle.SessionId, bundle.Id);
                        
                        // The constant "c" format adds a day part only when needed, e.g.
                        // "00:02:00" or "1.02:03:04".
                        return duration.ToString("c");
                    }

                // Frequency   
                case LearnItemType.Frequency:
                    {
                        var trial = await _databaseProxy.FirstOrDefaultAsync<FrequencyTrialModel>(t => t.SessionId == sessionId && t.BundleItemId == bundle.Id);
                        return trial?.Score.ToString();
                    }
                
                // Rating Scale   
                case LearnItemType.RatingScale:
                    {
                        var trial = await _databaseProxy.FirstOrDefaultAsync<RatingScaleTrialModel>(t => t.SessionId == sessionId && t.BundleItemId == bundle.Id);
                        return trial?.Rating.ToString();
                    }

                // Task Analysis   
                case LearnItemType.TaskAnalysis:
                    {
                        var trials= await _databaseProxy.WhereAsync<TaskAnalysisTrialModel>(t => t.SessionId == sessionId && t.BundleItemId == bundle.Id);

                        // This projection is lazy, so each later Count or FirstOrDefault
                        // enumerates the trials again.
                        var selectedTrials = trials.Select(v => new DataPoint<int, int>
                        {
                            KeyCount = v.KeyCount,
                            Value = v.Score
                        });

                        var bundleData = await GetSessionDatum(sessionId, bundle.Id);
                        var countPromptsAsNegative = bundleData?.PromptsMinus ?? false;

                        var percent = 0.0M;
                        // Only ChainingMethod 0 uses the plain positive-step ratio here; a missing
                        // session datum makes this false and falls through to the criterion path.
                        if (bundleData?.ChainingMethod == 0)
                        {
                            var scores = selectedTrials.ToList();
                            var positives = scores.Count(v => v.Value > 0);
                            var allScores = scores.Count;
                            // Guards the division, so no steps gives "0.00%"; 2 positive of 5
                            // steps gives "40.00%".
                            if (scores.Count > 0)
                                percent = (decimal) positives / allScores;
                            
                            return $"{percent * 100:0.00}%"; 
                        }
                        
                        var currentCriteria = await _databaseProxy.FirstOrDefaultAsync<SessionBundleLoadItems_CriterionModel>(c =>
                            c.SessionId == sessionId && c.ItemId == bundle.Id && c.IsCurrent == true);

                        // A missing criterion makes Task null, and null > 0 is false, so that case
                        // uses the ratio in the else branch.
                        if (currentCriteria?.Task > 0)
                        {
                            var currentTask = await _databaseProxy.FirstOrDefaultAsync<SessionBundleLoadItems_TaskModel>(t => t.SessionId == sessionId && t.Id == currentCriteria.Task);

                            if (currentTask != null)
                            {
                                // Matches the trial whose KeyCount equals the current task's
                                // Percent. If none matches, percent stays 0.
                                var item = selectedTrials.FirstOrDefault(i => i.KeyCount == currentTask.Percent);
                                if(item != null)
                                    percent = item.Value;
                            }
                        }
                        else
                        {
                            if (selectedTrials.Count() > 0)
                            {
                                var positives = selectedTrials.Count(m => m.Value > 0);
                                var allScores = selectedTrials.Count();
                                percent = (decimal) positives / allScores;
                            }
                        }

                        return $"{percent * 100:0.00}%";
                    }
                
                // Percent independent
                case LearnItemType.PercentIndependent:
                    {
                        var trials= await _databaseProxy.WhereAsync<PercentIndependentTrialModel>(t =>
                                t.SessionId == sessionId && t.BundleItemId == bundle.Id);

                        var bundleData = await GetSessionDatum(sessionId, bundle.Id);
                        // Prompts are counted as negative only when the session datum says so;
                        // without a datum the flag is false.
                        var countPromptsAsNegative = bundleData?.PromptsMinus ?? false;

                        var percent = default(decimal);
                        if (trials.Any())
                        {
                            // Counts trials that IsIndependent accepts under that prompt rule and
                            // divides by all trials in decimal, e.g. 1 of 4 gives "25.00%".
                            percent = (decimal)trials.Count(i => i.IsIndependent(countPromptsAsNegative)) / trials.Count();
                        }
                        
                        return $"{percent * 100:0.00}%";
                    }

                // Time sampling
                case LearnItemType.TimeSampling:
                    {
                        var trials= await _databaseProxy.WhereAsync<TimeSamplingTrialModel>(t =>
                                t.SessionId == sessionId && t.BundleItemId == bundle.Id);

                        var total = default(decimal);
                        
                        if (trials.Any())
                        {
                            // Only IsCorrect == true counts, so any other value lowers the share;
                            // 2 of 8 samples gives "25.00%".
                            total = (decimal)trials.Count(i => i.IsCorrect == true) / trials.Count();
                        }

                        return $"{total * 100:0.00}%";
                    }
                
                // Any other bundle type has no display value and yields null.
                default:
                    return null;
            }
        }
    }
}
