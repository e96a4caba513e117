/*
 * Lists a session's trial bundle items sorted into three groups (graphable with data, graphable
 * without data, not graphable) and lets the user graph the checked ones in one step. Init must run
 * first: it stores the session id, loads the bundle items, fetches each item's trial data, builds
 * a display value through GetTargetVmValue and fills the three bound collections. GraphAllCommand
 * then reads the checkbox state of the first two collections, passes the checked ids to the
 * graphing manager and pops the page. The session id set in Init is shared by the command and by
 * every lookup in GetTargetVmValue.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Bramenex.Api.Client.Enums;
using CyriLio.Helpers;
using CyriLio.Interfaces;
using CyriLio.Models.Trials;
using CyriLio.Resources;
using CyriLio.ViewModels.Items;
using ElteFen.Core.Models.SessionTrialItems;

namespace CyriLio.ViewModels
{
    public class GraphAllViewModel : ViewModelBase
    {
        /// <summary>
        /// Set from the navigation data in Init and reused by GraphAllCommand and GetTargetVmValue.
        /// </summary>
        private int _sessionId;
        private readonly IDialogHelper _dialogHelper;
        private readonly IGraphingManager _graphingManager;
        private readonly ITrialManager _trialManager;
        private readonly ITrialTimerManager _trialTimerManager;
        private readonly ISessionManager _sessionManager;

        private ObservableCollection<GraphAllItemViewModel> _targetItemsWithData;
        public ObservableCollection<GraphAllItemViewModel> TargetItemsWithData
        {
            get => _targetItemsWithData;
            set
            {
                // A new collection instance raises a change notification. Reassigning the same
                // instance does not.
                if (Equals(TargetItemsWithData, value)) return;
                _targetItemsWithData = value;
                RaisePropertyChanged();
            }
        }

        private ObservableCollection<GraphAllItemViewModel> _targetItemsWithoutData;
        public ObservableCollection<GraphAllItemViewModel> TargetItemsWithoutData
        {
            get => _targetItemsWithoutData;
            set
            {
                if (Equals(TargetItemsWithoutData, value)) return;
                _targetItemsWithoutData = value;
                RaisePropertyChanged();
            }
        }

        private ObservableCollection<GraphAllItemViewModel> _targetItemsCannotBeGraphed;
        public ObservableCollection<GraphAllItemViewModel> TargetItemsCannotBeGraphed
        {
            get => _targetItemsCannotBeGraphed;
            set
            {
                if (Equals(TargetItemsCannotBeGraphed, value)) return;
                _targetItemsCannotBeGraphed = value;
                RaisePropertyChanged();
            }
        }

        public GraphAllViewModel(IDialogHelper dialogHelper, IGraphingManager graphingManager,
            ITrialManager trialManager, ITrialTimerManager trialTimerManager, ISessionManager sessionManager)
            : base(false, true)
        {
            _dialogHelper = dialogHelper;
            _graphingManager = graphingManager;
            _trialManager = trialManager;
            _trialTimerManager = trialTimerManager;
            _sessionManager = sessionManager;
        }

        /// <summary>
        /// A new command is built on each get. It depends on Init having filled both checkable
        /// collections, because it enumerates them directly.
        /// </summary>
        public ICommand GraphAllCommand => new CanExecuteCommand(async () =>
        {
            _dialogHelper.ShowDialog("Loading");

            // Items that cannot be graphed are never included. The query is deferred, so checkbox
            // state is read when GraphAll enumerates it.
            var bundleItemIds = TargetItemsWithData
                .Where(i => i.TargetIsChecked)
                .Select(i => i.BundleItemId)
                .Concat(TargetItemsWithoutData
                    .Where(i => i.TargetIsChecked)
                    .Select(i => i.BundleItemId));

            await _graphingManager.GraphAll(_sessionId, bundleItemIds);

            // The loading dialog is hidden before the page is popped.
            _dialogHelper.HideDialog();
            await CoreMethods.PopPageModel(false, true);
        });

        public override async void Init(object initData)
        {
            _dialogHelper.ShowDialog("Loading");

            // The navigation data must be a boxed int session id, or this cast throws.
            _sessionId = (int)initData;
            var bundleItems = await _sessionManager.GetTrialBundleItems(_sessionId);

            var withDataList = new List<GraphAllItemViewModel>();
            var withNoDataList = new List<GraphAllItemViewModel>();
            var cantBeGraphedList = new List<GraphAllItemViewModel>();

            // Items are processed one at a time, each awaiting its data, display value and
            // graphability checks in order.
            foreach (var bundleItem in bundleItems)
            {
                var data = (await _graphingManager.GetBranchTrialDataFromLearnType(
                    bundleItem.Type,
                    _sessionId,
                    bundleItem.Id))
                    .ToList();

                // The display value is computed before classification, so items that cannot be
                // graphed still show one.
                var targetVm = new GraphAllItemViewModel
                {
                    BundleItemId = bundleItem.Id,
                    SortOrder = bundleItem.SortOrder,
                    TargetTitle = bundleItem.Name,
                    TargetValue = await GetTargetVmValue(bundleItem, data),
                };

                // The minimum-trials check runs first. An item with trials still remaining goes to
                // the not-graphable group even when it has data.
                if (await _graphingManager.MinTrialsRemaining(bundleItem.Type, _sessionId, bundleItem.Id) > 0)
                {
                    cantBeGraphedList.Add(targetVm);
                }
                else if (data.Any())
                {
                    targetVm.TargetCheckBoxEnabled = true;
                    targetVm.TargetIsChecked = true;
                    withDataList.Add(targetVm);
                }
                else if (await _graphingManager.CanBeGraphedWithNoData(bundleItem.Type, _sessionId, bundleItem.Id))
                {
                    targetVm.TargetCheckBoxEnabled = true;
                    targetVm.TargetIsChecked = bundleItem.AutoZeroGraph;
                    withNoDataList.Add(targetVm);
                }
                else
                {
                    cantBeGraphedList.Add(targetVm);
                }
            }

            // Each group is sorted by SortOrder only after every item has been classified. The
            // lists are then published as new collections.
            TargetItemsWithData = new ObservableCollection<GraphAllItemViewModel>(withDataList.OrderBy(i => i.SortOrder));
            TargetItemsWithoutData = new ObservableCollection<GraphAllItemViewModel>(withNoDataList.OrderBy(i => i.SortOrder));
            TargetItemsCannotBeGraphed = new ObservableCollection<GraphAllItemViewModel>(cantBeGraphedList.OrderBy(i => i.SortOrder));

            _dialogHelper.HideDialog();
        }

        /// <summary>
        /// Builds the text shown beside an item according to its LearnItemType. A type with no case
        /// here returns the empty string it starts with.
        /// </summary>
        private async Task<string> GetTargetVmValue(BundleItemModel bundleItem,
            IEnumerable<SessionTrialBaseModel> branchTrialData)
        {
            var value = "";

            switch (bundleItem.Type)
            {
                case LearnItemType.Rate:

                    // Only the first trial's score is used. A missing or non-Rate first trial
                    // counts as a score of 0.
                    var rate = branchTrialData.FirstOrDefault() as RateTrialModel;

                    var timers = await _trialTimerManager.GetTrialTimersForSession(_sessionId, bundleItem.Id);
                    if (!timers.Any())
                    {
                        value = "N/A";
                        break;
                    }

                    // Each timer's duration is cut to whole seconds before summing. A zero total
                    // is replaced by 1 so the division below cannot divide by zero.
                    var totalSeconds = timers.Sum(t => (int)t.Duration.TotalSeconds);
                    var total = totalSeconds == 0 ? 1 : totalSeconds;

                    // Converts the score to a per-minute rate. For example, a score of 30 with
                    // timers of 90 s and 30 s gives 30 × 60 / 120 = 15.00.
                    var rateValue = (decimal)(rate?.Score ?? 0) * (60 / (decimal)total);
                    value = $"{rateValue:f2}";
                    break;
                case LearnItemType.Score:
                    value = branchTrialData.Any()
                        ? ((ScoreTrialModel)branchTrialData.FirstOrDefault())?.ScoreValue.ToString()
                        : "0";
                    break;
                case LearnItemType.Duration:

                    // With no trial data the stored duration is not queried.
                    if (!branchTrialData.Any())
                    {
                        value = "0:00:00";
                        break;
                    }

                    // The returned duration is read as seconds. For example, 3725 seconds formats
                    // as "1:02:05".
                    var time = TimeSpan.FromSeconds(await _graphingManager.GetTrialDuration(_sessionId, bundleItem.Id));
                    value = time.ToString(@"h\:mm\:ss");
                    break;
                case LearnItemType.Frequency:
                    value = branchTrialData.Any()
                        ? ((FrequencyTrialModel)branchTrialData.FirstOrDefault())?.Score.ToString()
                        : "0";
                    break;
                case LearnItemType.PercentCorrect:
                    // A null or zero trial count is shown as Resource.NoMax instead of a number.
                    var correctMaxTrial = bundleItem.Trials != null && bundleItem.Trials != 0 ? bundleItem.Trials.ToString() : Resource.NoMax;

                    if (branchTrialData.Any())
                    {
                        // Every trial in the data is counted, whatever its content. Seven trials
                        // with Trials = 10 show "7 / 10".
                        var correctCount = branchTrialData.Cast<PercentCorrectTrialModel>().Count();
                        value = $"{correctCount} / {correctMaxTrial}";
                    }
                    else
                    {
                        value = $"0 / {correctMaxTrial}";
                    }
                    break;
                case LearnItemType.PercentIndependent:
                    // Uses the same maximum rule as PercentCorrect.
                    var indMaxTrial = bundleItem.Trials != null && bundleItem.Trials != 0 ? bundleItem.Trials.ToString() : Resource.NoMax;

                    if (branchTrialData.Any())
                    {

                        var indCount = branchTrialData.Cast<PercentIndependentTrialModel>().Count();
                        value = $"{indCount} / {indMaxTrial}";
                    }
                    else
                    {
                        value = $"0 / {indMaxTrial}";
                    }
                    break;
                case LearnItemType.RatingScale:
                    // A trial whose Rating is null yields a null value rather than "0".
                    value = branchTrialData.Any()
                        ? ((RatingScaleTrialModel)branchTrialData.FirstOrDefault())?.Rating?.ToString()
                        : "0";
                    break;
                case LearnItemType.TimeSampling:
                    // Unlike the percent types, a null maximum shows as 0 here, not as
                    // Resource.NoMax.
                    var timeSamplingMax = bundleItem.Trials ?? 0;

                    if (branchTrialData.Any())
                    {
                        var timeSamplingCount = branchTrialData.Cast<TimeSamplingTrialModel>().Count();
                        value = $"{timeSamplingCount} / {timeSamplingMax}";
                    }
                    else
                    {
                        value = $"0 / {timeSamplingMax}";
                    }

                    break;
                case LearnItemType.TaskAnalysis:
                    var promptNames = await _trialManager.GetTaskAnalysisTrialNames(_sessionId, bundleItem.Id);
                    // The maximum is the number of prompt names. A null list leaves the right side
                    // of the fraction empty.
                    var maxValueString = promptNames?.Count().ToString();

                    if (branchTrialData.Any())
                    {
                        var taskAnalysisTrials = branchTrialData.Cast<TaskAnalysisTrialModel>();

                        // When prompts are treated as negative, only trials with the independent
                        // prompt count toward the total.
                        if (await _trialManager.GetPromptsAsNegative(_sessionId, bundleItem.Id))
                        {
                            var independentCount =
                                taskAnalysisTrials.Count(i => i.SelectedPromptId == TrialPrompt.IndPromptingItem.Id);
                            value = $"{independentCount} / {maxValueString}";
                        }
                        else
                        {
                            // Otherwise every trial counts except those whose prompt is
                            // ErrPromptingItem or NrPromptingItem. For example, 8 trials with 2
                            // Err and 1 Nr against 10 prompt names give "5 / 10".
                            var correctCount = taskAnalysisTrials.Count(i =>
                                i.SelectedPromptId != TrialPrompt.ErrPromptingItem.Id &&
                                i.SelectedPromptId != TrialPrompt.NrPromptingItem.Id);
                            value = $"{correctCount} / {maxValueString}";
                        }
                    }
                    else
                    {
                        value = $"0 / {maxValueString}";
                    }
                    break;
            }

            return value;
        }

    }
}
