using CyriLio.Helpers;
using CyriLio.Interfaces;
using CyriLio.Resources;
using CyriLio.ViewModels.Items;
using CyriLio.ViewModels.Items.Trials;
using ElteFen.Core.Models.SessionDataSet;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;

namespace CyriLio.ViewModels
{
	/// <summary>
	/// Main session screen listing the inline trials. It opens the pinned list and keeps trial
	/// timers alive across pages it pushes.
	/// </summary>
	public class SessionTrialListViewModel : SessionTrialListViewModelBase
	{
		private readonly ISessionManager _sessionManager;
		private readonly ISessionTimerManager _sessionTimerManager;
		private readonly ITrialTimerManager _trialTimerManager;

		public bool HasPinnedItems
		{
			get { return _hasPinnedItems; }
			set
			{
				if (_hasPinnedItems == value)
					return;
				_hasPinnedItems = value;
				RaisePropertyChanged(nameof(HasPinnedItems));
			}
		}
		private bool _hasPinnedItems;

		public bool AbcToolbarDisabled
		{
			get { return _abcToolbarDisabled; }
			set
			{
				if (_abcToolbarDisabled == value)
					return;
				_abcToolbarDisabled = value;
				RaisePropertyChanged(nameof(AbcToolbarDisabled));
			}
		}
		private bool _abcToolbarDisabled = true;

		/// <summary>
		/// Set just before pushing the pinned page so ViewIsDisappearing skips KILL_TRIAL_TIMER.
		/// ViewIsAppearing clears it again.
		/// </summary>
		private bool _trialTimerShouldContinueOnPageOpen;
		/// <summary>
		/// True while Init loads, so a ViewIsAppearing that fires meanwhile does not refresh the
		/// trials a second time.
		/// </summary>
		private bool _isInitialLoad;

		public SessionTrialListViewModel(IDialogHelper dialogHelper, ISessionManager sessionManager, ISessionTimerManager sessionTimerManager,
			ITrialTimerManager trialTimerManager, ITrialManager trialManager) : base(dialogHelper, trialManager)
		{
			_sessionManager = sessionManager;
			_sessionTimerManager = sessionTimerManager;
			_trialTimerManager = trialTimerManager;
		}

		/// <summary>
		/// Expects Tuple&lt;int, Guid&gt; holding the session id and the trial to scroll to, with
		/// Guid.Empty meaning none. Any other data leaves the list empty.
		/// </summary>
		public override async void Init(object initData)
		{
			_dialogHelper.ShowDialog("Loading");
            _isInitialLoad = true;

			if (initData is Tuple<int, Guid>)
			{
				var tuple = initData as Tuple<int, Guid>;
				var scrollToTrialDbId = tuple.Item2;
				var scrollToTrialIsPinned = false;

				_sessionId = tuple.Item1;

				var items = await _sessionManager.GetTrialBundleItems(_sessionId);
				foreach (var item in items.Where(i => i.SessionType == SessionTrialType.Inline).Select(GetViewModel).OrderBy(i => i.SortOrder).ToList())
					TrialList.Add(item);
				
				HasPinnedItems = items.Any(i => i.SessionType == SessionTrialType.Pinned);

				if (scrollToTrialDbId != Guid.Empty)
				{
					// An id not found among the inline trials is taken to be pinned.
					scrollToTrialIsPinned = TrialList.All(i => i.DbId != scrollToTrialDbId);

					if (scrollToTrialIsPinned)
					{
						Device.BeginInvokeOnMainThread(async () =>
						{
							// Sets _trialTimerShouldContinueOnPageOpen to true and waits 0.2 seconds so the timer will continue and toasters will show properly
							// After 0.2 seconds, this will not invoke on Samsung Tabs anymore (Probably due to the Device.BeginInvokeOnMainThread above)
							// Testing has shown that the 0.2 second time interval did not fix the issue, due to difference hardware performance and other
							// background processing. Do not remove _trialTimerShouldContinueOnPageOpen = true; or the pinned trials will timeout  / restart.
							_trialTimerShouldContinueOnPageOpen = true;
							await Task.Delay(200);
							await CoreMethods.PushPageModel<SessionTrialPinnedListViewModel>(Tuple.Create(_sessionId, scrollToTrialDbId));
						});

						// On this path the main list is not refreshed here; the pinned page is
						// pushed instead and Init ends early.
						AbcToolbarDisabled = false; 

						_isInitialLoad = false;
						return;
					}
				}

				await RefreshTrials();

				if (scrollToTrialDbId != Guid.Empty && !scrollToTrialIsPinned)
				{
					// Not pinned means the id is in TrialList, so this finds the trial.
					var scrollToTrial = TrialList.FirstOrDefault(i => i.DbId == scrollToTrialDbId);

					MessagingCenter.Send(this, "SCROLL_TO_TRIAL", scrollToTrial);
				}

				AbcToolbarDisabled = false;	
			}

			_isInitialLoad = false;
			_dialogHelper.HideDialog();
		}

		public ICommand AbcToolbarTappedCommand
		{
			get
			{
				return _abcToolbarTappedCommand ?? (_abcToolbarTappedCommand = new CanExecuteCommand(async () =>
				{
					var abcDataTemplates = await _sessionManager.GetAbcDataTemplateMapsForSession(_sessionId);
					var abcDataTemplateMapModels = abcDataTemplates.ToList();

					if (!abcDataTemplateMapModels.Any())
					{
						ToasterOven.Pop(Resource.AbcDataCollectionNotSetup, TimeSpan.FromSeconds(2));
						return;
					}

					var mostRecentTimer = await _sessionTimerManager.GetMostRecentSessionTimer(_sessionId);
					// A session with no timer yet counts as inactive.
					var sessionTimerIsActive = mostRecentTimer?.IsActive ?? false;

					if (!sessionTimerIsActive)
					{
						var result = await CoreMethods.DisplayAlert(Resource.SessionTimerNotStartedTitle, Resource.SessionTimerNotStartedBody,
							Resource.Yes, Resource.No);

						if (!result)
							return;

						var timerStarted = await SessionTimerHelper.ToggleTimer(CoreMethods, _dialogHelper, _sessionTimerManager, _trialTimerManager, _trialManager, _sessionId, true);

						// The page listens for this message and refreshes, since starting the
						// session timer can change trial state.
						if (timerStarted)
							MessagingCenter.Instance.Send(this, "SESSION_TIMER_STARTED_FROM_ALERT");
					}

					// Reached when the timer was already running or the user agreed to start it,
					// even if ToggleTimer returned false.
					await CoreMethods.PushPageModel<AbcDataBehaviorSelectionViewModel>((_sessionId, abcDataTemplateMapModels));
				}));
			}
		}
		private ICommand _abcToolbarTappedCommand;

		public ICommand OpenPinnedTrialCommand
		{
			get
			{
				return _openPinnedTrialCommand ?? (_openPinnedTrialCommand = new CanExecuteCommand(async () =>
				{
					// Must be set before the push, or leaving this page kills the trial timers and
					// the pinned trials restart.
					_trialTimerShouldContinueOnPageOpen = true;
					await CoreMethods.PushPageModel<SessionTrialPinnedListViewModel>(Tuple.Create(_sessionId, Guid.Empty));
				}));
			}
		}
		private ICommand _openPinnedTrialCommand;

		protected override async void ViewIsAppearing(object sender, EventArgs e)
		{
			_dialogHelper.ShowDialog("Loading");

			base.ViewIsAppearing(sender, e);

			//Init refreshes the trials on initial load. Don't need to call it again then
			if (!_isInitialLoad)
				await RefreshTrials();

			// Subscribed on appearing and removed on disappearing, so refreshes happen only while
			// this page is shown.
			MessagingCenter.Subscribe<Xamarin.Forms.Application>(this, "APP_ENTERING_FOREGROUND", async (app) => await LockUiAndRefreshTrials());

			MessagingCenter.Subscribe<BaseTrialViewModel>(this, "SESSION_TIMER_STARTED_FROM_ALERT", async (trial) => await LockUiAndRefreshTrials(trial));

			// Sent on every appearance, including the return from the pinned page, whose timers
			// were kept alive.
			MessagingCenter.Instance.Send(this, "CONTINUE_TRIAL_TIMER");

			//See note in ViewIsDisappearing
			SetGestureEnabled(false);
			// Reset so that a later departure kills the timers unless a command sets it again.
			_trialTimerShouldContinueOnPageOpen = false;

			_dialogHelper.HideDialog();

			// Since the opening and closing of the keyboard has been shown to often be janky, we've decided to move the page content up
			// so that it always sits just above the keyboard
			Application.Current.On<Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Pan);
		}

		protected override void ViewIsDisappearing(object sender, EventArgs e)
		{
			base.ViewIsDisappearing(sender, e);

			MessagingCenter.Unsubscribe<Xamarin.Forms.Application>(this, "APP_ENTERING_FOREGROUND");
			MessagingCenter.Unsubscribe<BaseTrialViewModel>(this, "SESSION_TIMER_STARTED_FROM_ALERT");

			SetGestureEnabled(true);

			// Some pages need to edit the timestamps of the current trial or use the timer to do things, we want to continue the timer,
			// finalize the booking, and then continue the timer again, rather than timing out because the ListViewModel went out of scope, and
			// restarting the timer.
			//
			// This setup allows the timers to never go out of scope, unless leaving the Sessions page or going to the main background screen.
			// Leaving the Sessions page will cause a Timer restart, but leaving Sessions page to go to a menu like BehaviorMgmt, or AbcData,
			// IncompleteTrials or VerifySignoff will not kill the timer, or cause a restart.
			if (!_trialTimerShouldContinueOnPageOpen)
				MessagingCenter.Instance.Send(this, "KILL_TRIAL_TIMER");

			GC.Collect();

			Application.Current.On<Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);
		}

		private async Task LockUiAndRefreshTrials(BaseTrialViewModel except = null)
		{
			_dialogHelper.ShowDialog("Loading");
			await RefreshTrials(except);
			_dialogHelper.HideDialog();
		}
	}
}
