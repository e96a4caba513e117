/*
 * Holds the state shared by the inline and pinned trial lists: the observable list of trial cards,
 * the session id and the selected card. It builds one card view model per bundle item through a
 * type map, and reloads saved responses for those cards through the trial manager. It also sends
 * bottom-drawer choices to pages for the selected trial. Subclasses must set _sessionId and fill
 * TrialList in Init before they call RefreshTrials, because the refresh reads both.
 */
using Bramenex.Api.Client.Enums;
using CyriLio.Helpers;
using CyriLio.Interfaces;
using CyriLio.ViewModels.Items.Trials;
using ElteFen.Core.Models.SessionDataSet;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Resource = CyriLio.Resources.Resource;

namespace CyriLio.ViewModels
{
	public abstract class SessionTrialListViewModelBase : BottomDrawerViewModelBase
	{
		public BaseTrialViewModel SelectedTrial
		{
			get { return _selectedTrial; }
			set
			{
				if (Equals(_selectedTrial, value))
					return;
				_selectedTrial = value;
				RaisePropertyChanged(nameof(SelectedTrial));
			}
		}
		private BaseTrialViewModel _selectedTrial;

		public ObservableCollection<BaseTrialViewModel> TrialList
		{
			get { return _trialList; }
			set
			{
				if (Equals(TrialList, value))
					return;
				_trialList = value;
				RaisePropertyChanged(nameof(TrialList));
			}
		}
		private ObservableCollection<BaseTrialViewModel> _trialList = new ObservableCollection<BaseTrialViewModel>();

		protected int _sessionId;

		/// <summary>
		/// Maps each learn item type to the card class built for it. A bundle item whose type is
		/// missing here makes GetViewModel throw KeyNotFoundException.
		/// </summary>
		protected readonly Dictionary<LearnItemType, Type> _learnTypeVmDictionary = new Dictionary<LearnItemType, Type>
		{
			{ LearnItemType.RatingScale, typeof(RateScaleTrialViewModel) },
			{ LearnItemType.Duration, typeof(DurationTrialViewModel) },
			{ LearnItemType.Score, typeof(ScoreTrialViewModel) },
			{ LearnItemType.Rate, typeof(RateTrialViewModel) },
			{ LearnItemType.Frequency, typeof(FrequencyTrialViewModel) },
			{ LearnItemType.PercentCorrect, typeof(PercentCorrectTrialViewModel) },
			{ LearnItemType.PercentIndependent, typeof(PercentIndependentTrialViewModel) },
			{ LearnItemType.TimeSampling, typeof(TimeSamplingTrialViewModel) },
			{ LearnItemType.TaskAnalysis, typeof(TaskAnalysisTrialViewModel) },
		};

		protected readonly IDialogHelper _dialogHelper;
		protected readonly ITrialManager _trialManager;

		public SessionTrialListViewModelBase(IDialogHelper dialogHelper, ITrialManager trialManager) : base(false, true)
		{
			_dialogHelper = dialogHelper;
			_trialManager = trialManager;
		}

		/// <summary>Restores every trial but except, a card that restored itself.</summary>
		protected async Task RefreshTrials(BaseTrialViewModel except = null)
		{
			if (TrialList == null)
				return;

			// If any card reports that a permission is being granted, no card is refreshed, not
			// even the others.
			if (TrialList.Any(t => t.PermissionIsBeingGranted))
				return;

			_dialogHelper.ShowDialog("Loading");
			// With except left null every card is passed, since no card equals null. When a card
			// raised the refresh, it is passed in here and is left out.
			await _trialManager.RestoreTrialResponses(TrialList.Where(t => t != except), _sessionId);
			_dialogHelper.HideDialog();
		}

		protected BaseTrialViewModel GetViewModel(BundleItemModel bundleItem)
		{
			// The mapped class needs a public constructor that takes the bundle item and this list
			// view model. Otherwise Activator throws MissingMethodException.
			return (BaseTrialViewModel)Activator.CreateInstance(_learnTypeVmDictionary[bundleItem.Type], bundleItem, this);
		}

		protected override IEnumerable<BottomDrawerOption> GetBottomDrawerOptions()
		{
			// BottomDrawerOptionSelected matches on these titles, so each Title must stay the same
			// resource string it is checked against there.
			return new List<BottomDrawerOption>
			{
				new BottomDrawerOption { Icon = "\uE6E1", Title = Resource.GraphTarget },
				new BottomDrawerOption { Icon = "\uE266", Title = Resource.Comment },
				new BottomDrawerOption { Icon = "\uE26C", Title = Resource.Details },
				new BottomDrawerOption { Icon = "\uE88E", Title = Resource.Instructions }
			};
		}

		protected override async Task BottomDrawerOptionSelected(string option)
		{
			if (SelectedTrial == null)
				return;

			// Works on a local copy, so the chosen action reads a single trial even if
			// SelectedTrial changes while it runs.
			var selectedTrialCopy = SelectedTrial;

			// Matches by string equality against the resource titles. Any other option does
			// nothing.
			if (option == Resource.Comment)
				await CoreMethods.PushPageModel<TrialCommentsViewModel>(Tuple.Create(selectedTrialCopy.SessionId, selectedTrialCopy.BundleItemId));
			else if (option == Resource.Details)
				await CoreMethods.PushPageModel<TrialDetailViewModel>(Tuple.Create(selectedTrialCopy.SessionId, selectedTrialCopy.BundleItemId));
			else if (option == Resource.GraphTarget)
				await selectedTrialCopy.GraphTarget();
			else if (option == Resource.Instructions)
				await CoreMethods.PushPageModel<TrialInstructionsViewModel>(Tuple.Create(selectedTrialCopy.SessionId, selectedTrialCopy.BundleItemId));
		}
	}
}
