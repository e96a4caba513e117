/*
 * Shows only the pinned trials of a session. Init gets the session id and an optional trial id
 * from a Tuple<int, Guid>, keeps the Pinned bundle items ordered by SortOrder, and restores their
 * responses. It then asks the view to scroll to the requested trial. While the page is shown, it
 * refreshes the other cards when the session-timer-started message arrives and sets Android soft
 * input to Pan. ViewIsDisappearing undoes both.
 */
using CyriLio.Helpers;
using CyriLio.Interfaces;
using CyriLio.ViewModels.Items.Trials;
using ElteFen.Core.Models.SessionDataSet;
using System;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;

namespace CyriLio.ViewModels
{
    public class SessionTrialPinnedListViewModel : SessionTrialListViewModelBase
	{
		private readonly ISessionManager _sessionManager;

		public SessionTrialPinnedListViewModel(IDialogHelper dialogHelper, ISessionManager sessionManager, ITrialManager trialManager) : base(dialogHelper, trialManager)
		{
			_sessionManager = sessionManager;
		}

		public override async void Init(object initData)
		{
			_dialogHelper.ShowDialog("Loading");

			// Any other initData leaves the list empty and only hides the loading dialog.
			if (initData is Tuple<int, Guid>)
			{
				var tuple = initData as Tuple<int, Guid>;
				var scrollToTrialDbId = tuple.Item2;

				_sessionId = tuple.Item1;

				var items = await _sessionManager.GetTrialBundleItems(_sessionId);
				foreach (var item in items.Where(i => i.SessionType == SessionTrialType.Pinned).Select(GetViewModel).OrderBy(i => i.SortOrder).ToList())
					TrialList.Add(item);

				await RefreshTrials();

				// Guid.Empty means there is no scroll target. An id not found among the pinned
				// cards sends null as the target.
				if (scrollToTrialDbId != Guid.Empty)
				{
					var scrollToTrial = TrialList.FirstOrDefault(i => i.DbId == scrollToTrialDbId);
					MessagingCenter.Send(this, "SCROLL_TO_TRIAL", scrollToTrial);
				}
			}

			_dialogHelper.HideDialog();
		}
		
		public ICommand ClosePinnedTrialPageCommand => _closePinnedTrialPageCommand ??
			(_closePinnedTrialPageCommand = new Command(async () => await CoreMethods.PopPageModel()));
		private ICommand _closePinnedTrialPageCommand;

		protected override void ViewIsAppearing(object sender, EventArgs e)
		{
			base.ViewIsAppearing(sender, e);

			// The sending card is passed as except, so the card that started the timer is not
			// restored over.
			MessagingCenter.Instance.Subscribe<BaseTrialViewModel>(this, "SESSION_TIMER_STARTED_FROM_ALERT", async (vm) => await RefreshTrials(vm));

			// Since the opening and closing of the keyboard has been shown to often be janky, we've decided to move the page content up
			// so that it always sits just above the keyboard
			Application.Current.On<Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Pan);
		}
		protected override void ViewIsDisappearing(object sender, EventArgs e)
		{
			MessagingCenter.Instance.Unsubscribe<BaseTrialViewModel>(this, "SESSION_TIMER_STARTED_FROM_ALERT");

			// Puts back the Resize mode that ViewIsAppearing replaced with Pan.
			Application.Current.On<Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);

			base.ViewIsDisappearing(sender, e);
		}
	}
}
