/*
 * Counts elapsed seconds for a timed trial card. It uses a one-shot, one-second
 * System.Timers.Timer that re-arms itself after each tick while TimerIsActive is true, and adds a
 * second to DurationSpan on each tick. StartTimer, StopTimer and ToggleTimer keep the timer and
 * TimerIsActive in step. Both commands pass the session-timer prompt before they toggle, save or
 * reset anything. Two MessagingCenter messages from the trial list pause and resume counting by
 * detaching and reattaching the tick handler, and each message handler swaps which of the two
 * messages is listened for.
 */
using System;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using CyriLio.Helpers;
using ElteFen.Core.Models.SessionDataSet;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;
using Device = Xamarin.Forms.Device;

namespace CyriLio.ViewModels.Items.Trials
{
    public abstract class BaseTimeTrialViewModel : BaseTrialViewModel
    {
        private TimeSpan _durationSpan;
        /// <summary>
        /// Accumulated time shown on the card; OnTimerElapsed adds one second per tick and
        /// RestartTrialTimerCommand sets it back to zero.
        /// </summary>
        public TimeSpan DurationSpan
        {
            get => _durationSpan;
            set
            {
                if (_durationSpan == value)
                {
                    return;
                }

                _durationSpan = value;
                OnPropertyChanged(nameof(DurationSpan));
            }
        }

        private bool _timerIsActive;
        public bool TimerIsActive
        {
            get => _timerIsActive;
            set
            {
                if (_timerIsActive == value)
                {
                    return;
                }

                _timerIsActive = value;
                // The two play/stop properties are computed from this flag and have no fields of
                // their own, so their change is raised here too.
                OnPropertyChanged(nameof(PlayStopImageSource));
                OnPropertyChanged(nameof(PlayStopImageBackgroundColor));
                OnPropertyChanged(nameof(TimerIsActive));
            }
        }

        public string PlayStopImageSource
        {
            get => TimerIsActive ? "\uF04D" : "\uF04B";
        }

        public Color PlayStopImageBackgroundColor
        {
            get => !TimerIsActive
                ? (Color) Application.Current.Resources["CrDarkGray"]
                : Color.Red;
        }

        private readonly Timer _timer;

        public BaseTimeTrialViewModel(BundleItemModel bundle, ViewModelBase parentVm) : base(bundle, parentVm)
        {
            // AutoReset false makes each tick one-shot, so counting continues only while
            // OnTimerElapsed re-enables the timer after each tick.
            _timer = new Timer(1000) { AutoReset = false };
            _timer.Elapsed += OnTimerElapsed;

            // At construction TimerIsActive is still false, so this goes through StopTimer and
            // leaves the timer idle.
            RefreshTimer();

            // Both messages start subscribed; the two handlers below then swap between them.
            MessagingCenter.Instance.Subscribe<SessionTrialListViewModel>(this, "KILL_TRIAL_TIMER", StopTimerMessageHandler);
            MessagingCenter.Instance.Subscribe<SessionTrialListViewModel>(this, "CONTINUE_TRIAL_TIMER", ContinueTimer);
        }

        private void StopTimerMessageHandler(SessionTrialListViewModel sessionTrialListViewModel)
        {
            // With its handler gone, a pending tick no longer re-arms the timer, so counting
            // stops; TimerIsActive stays as it is, so ContinueTimer knows to count again.
            _timer.Elapsed -= OnTimerElapsed;

            MessagingCenter.Instance.Unsubscribe<SessionTrialListViewModel>(this, "KILL_TRIAL_TIMER");
            MessagingCenter.Instance.Subscribe<SessionTrialListViewModel>(this, "CONTINUE_TRIAL_TIMER", ContinueTimer);
        }

        private void ContinueTimer(SessionTrialListViewModel sessionTrialListViewModel)
        {
            // An inactive timer has nothing to resume, so the subscriptions are left as they are.
            if (!TimerIsActive)
            {
                return;
            }

            // Removing before adding keeps exactly one handler attached. Removing an unattached
            // handler does nothing. Start re-arms a tick that fired while no handler was attached,
            // and leaves a pending one alone.
            _timer.Elapsed -= OnTimerElapsed;
            _timer.Elapsed += OnTimerElapsed;
            _timer.Start();

            // Listening for the kill message again and dropping the continue one lets the next
            // pause be handled.
            MessagingCenter.Instance.Subscribe<SessionTrialListViewModel>(this, "KILL_TRIAL_TIMER", StopTimerMessageHandler);
            MessagingCenter.Instance.Unsubscribe<SessionTrialListViewModel>(this, "CONTINUE_TRIAL_TIMER");
        }

        /// <summary>
        /// TimerIsActive has a public setter that does not touch the timer; this pushes its current
        /// value onto the timer, starting or stopping it to match.
        /// </summary>
        public void RefreshTimer()
        {
            ToggleTimer(TimerIsActive);
        }

        protected virtual void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Each tick adds exactly one second, so DurationSpan counts ticks rather than
            // wall-clock time; the re-arm below reads TimerIsActive after the increment.
            DurationSpan = DurationSpan.Add(TimeSpan.FromSeconds(1));
            _timer.Enabled = TimerIsActive;
        }

        protected void StartTimer()
        {
            if (_timer != null)
            {
                // Only an idle timer is started, so calling this while a tick is pending does not
                // restart the one-second wait; remove-then-add keeps a single handler attached.
                if (!_timer.Enabled)
                {
                    _timer.Start();
                    _timer.Elapsed -= OnTimerElapsed;
                    _timer.Elapsed += OnTimerElapsed;
                }
            }

            TimerIsActive = true;
        }

        protected void StopTimer()
        {
            if (_timer != null)
            {
                if (_timer.Enabled)
                {
                    _timer.Stop();
                }
            }

            // Cleared even when the timer was already idle, so the next OnTimerElapsed re-arm
            // reads false.
            TimerIsActive = false;
        }

        protected void ToggleTimer(bool isActive)
        {
            if (isActive)
            {
                StartTimer();
            }
            else
            {
                StopTimer();
            }
        }

        /// <summary>
        /// DurationTrialViewModel overrides this to also save its trial response.
        /// </summary>
        protected virtual async Task SaveTimer()
        {
            await _trialManager.UpdateTrialTimer(this);
        }

        private ICommand _toggleTrialTimerCommand;
        public ICommand ToggleTrialTimerCommand => _toggleTrialTimerCommand ??= new CanExecuteCommand(async () =>
        {
            if (await UserDeclinedPromptForActiveTimer())
            {
                return;
            }

            // Toggles relative to TimerIsActive, not the timer's Enabled state, so a card paused
            // by the kill message still counts as running here and this stops it.
            ToggleTimer(!TimerIsActive);

            // save timer data
            await SaveTimer();
        });

        private ICommand _restartTrialTimerCommand;
        public ICommand RestartTrialTimerCommand => _restartTrialTimerCommand ??= new CanExecuteCommand(async () =>
        {
            if (await UserDeclinedPromptForActiveTimer())
            {
                return;
            }

            // Checks the underlying timer rather than TimerIsActive; the reset and the deletion of
            // stored timers happen only when no tick is pending, otherwise the command does
            // nothing.
            if (!_timer.Enabled)
            {
                DurationSpan = TimeSpan.Zero;
                await _trialManager.DeleteTrialTimers(SessionId, BundleItemId);
            }
        });
    }
}
