/*
 * Holds the state shared by trial cards in a session list: identifiers and type copied from the
 * bundle item, layout width, and session-timer flags. Each of these properties raises a change
 * only when its value actually differs. The constructor resolves services from the FreshIOC
 * container. It keeps the parent view model to show alerts and to open the details drawer.
 * UserDeclinedPromptForActiveTimer is the gate that subclasses call before recording data: when
 * the session timer is missing or stopped, it asks the user to start it and reports whether the
 * action should be abandoned. GraphTarget and Refresh hand this card to the graphing and trial
 * managers, and TrackTrialEyeTappedCommand sends an analytics event.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Bramenex.Api.Client.Enums;
using CyriLio.Helpers;
using CyriLio.Interfaces;
using CyriLio.Models;
using CyriLio.Resources;
using CyriLio.Services;
using ElteFen.Core.Database;
using ElteFen.Core.Models.SessionDataSet;
using FreshMvvm;
using Xamarin.Forms;

namespace CyriLio.ViewModels.Items.Trials
{
    public abstract class BaseTrialViewModel : BaseItem
    {
        private readonly IDialogHelper _dialogHelper;
        /// <summary>
        /// Internal, and used directly by the timed, duration and frequency subclasses to save
        /// timers and responses.
        /// </summary>
        internal readonly ITrialManager _trialManager;
        private readonly ISessionTimerManager _sessionTimerManager;
        private readonly ITrialTimerManager _trialTimerManager;
        private readonly IUserManager _userManager;
        /// <summary>
        /// Used for its CoreMethods to show alerts, and checked as a SessionTrialListViewModelBase
        /// when opening the details drawer.
        /// </summary>
        private readonly ViewModelBase _parentViewModel;
        
        private LearnItemType _trialType;
        public LearnItemType TrialType
        {
            get => _trialType;
            set
            {
                if (_trialType == value)
                {
                    return;
                }

                _trialType = value;
                OnPropertyChanged(nameof(TrialType));
            }
        }

        private string _title;
        public string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                {
                    return;
                }

                _title = value;
                // Also notifies OpenTrialDetailsMenuCommand, whose action hands Title to the
                // drawer.
                OnPropertyChanged(nameof(OpenTrialDetailsMenuCommand));
                OnPropertyChanged(nameof(Title));
            }
        }

        private string _description;
        public string Description
        {
            get => _description;
            set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal))
                {
                    return;
                }
                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        private int _bundleItemId;
        public int BundleItemId
        {
            get => _bundleItemId;
            set
            {
                if (_bundleItemId == value)
                {
                    return;
                }

                _bundleItemId = value;
                OnPropertyChanged(nameof(BundleItemId));
            }
        }

        private Guid _dbId;
        public Guid DbId
        {
            get => _dbId;
            set
            {
                if (_dbId == value)
                {
                    return;
                }

                _dbId = value;
                OnPropertyChanged(nameof(DbId));
            }
        }

        private int _sessionType;
        public int SessionType
        {
            get => _sessionType;
            set
            {
                if (_sessionType == value)
                {
                    return;
                }

                _sessionType = value;
                OnPropertyChanged(nameof(SessionType));
            }
        }

        /// <summary>
        /// Starts equal to TrialType, since the constructor fills both from bundleItem.Type; the
        /// graphing calls pass this one.
        /// </summary>
        private LearnItemType _learnType;
        public LearnItemType LearnType
        {
            get => _learnType;
            set
            {
                if (_learnType == value)
                {
                    return;
                }

                _learnType = value;
                OnPropertyChanged(nameof(LearnType));
            }
        }

        private double _cellWidth;
        public double CellWidth // sets the width of the trial cell list item
        {
            get => _cellWidth;
            set
            {
                if (_cellWidth == value)
                {
                    return;
                }
                
                _cellWidth = value;
                OnPropertyChanged(nameof(CellWidth));
            }
        }

        private int _sessionId;
        public int SessionId
        {
            get => _sessionId;
            set
            {
                if (_sessionId == value)
                {
                    return;
                }
                
                _sessionId = value;
                OnPropertyChanged(nameof(SessionId));
            }
        }
        
        private int _sortOrder;
        public int SortOrder
        {
            get => _sortOrder;
            set
            {
                if (_sortOrder == value)
                {
                    return;
                }

                _sortOrder = value;
                OnPropertyChanged(nameof(SortOrder));
            }
        }

        /// <summary>
        /// Not set in this class; UserDeclinedPromptForActiveTimer and GraphTarget read it and its
        /// companion, so until they are set from outside both treat the session timer as stopped.
        /// </summary>
        private bool _sessionTimerIsActive;
        public bool SessionTimerIsActive
        {
            get => _sessionTimerIsActive;
            set
            {
                if (_sessionTimerIsActive == value)
                {
                    return;
                }

                _sessionTimerIsActive = value;
                OnPropertyChanged(nameof(SessionTimerIsActive));
            }
        }

        private bool _sessionTimerExists;
        public bool SessionTimerExists
        {
            get => _sessionTimerExists;
            set
            {
                if (_sessionTimerExists == value)
                {
                    return;
                }
                
                _sessionTimerExists = value;
                OnPropertyChanged(nameof(SessionTimerExists));
            }
        }

        private bool _isBehavior;
        public bool IsBehavior
        {
            get => _isBehavior;
            set
            {
                if (_isBehavior == value)
                {
                    return;
                }

                _isBehavior = value;
                OnPropertyChanged(nameof(IsBehavior));
            }
        }

        private bool _permissionIsBeingGranted;
        /// <summary>
        /// True only while UserDeclinedPromptForActiveTimer is starting the session timer from the
        /// alert; the private setter makes that method its only writer.
        /// </summary>
        public bool PermissionIsBeingGranted
        {
            get => _permissionIsBeingGranted;
            private set
            {
                if (_permissionIsBeingGranted == value)
                {
                    return;
                }

                _permissionIsBeingGranted = value;
                OnPropertyChanged(nameof(PermissionIsBeingGranted));
            }
        }

        public BaseTrialViewModel(BundleItemModel bundleItem, ViewModelBase parentVm)
        {
            // Services are resolved from the FreshIOC container, so they must be registered before
            // any trial card is built.
            _dialogHelper = FreshIOC.Container.Resolve<IDialogHelper>();
            _trialManager = FreshIOC.Container.Resolve<ITrialManager>();
            _sessionTimerManager = FreshIOC.Container.Resolve<ISessionTimerManager>();
            _trialTimerManager = FreshIOC.Container.Resolve<ITrialTimerManager>();
            _userManager = FreshIOC.Container.Resolve<IUserManager>();
            _parentViewModel = parentVm;
            
            // DbId is read through a cast to DatabaseEntity; the other values are copied straight
            // from the bundle item.
            DbId = ((DatabaseEntity)bundleItem).DbId;
            TrialType = bundleItem.Type;
            BundleItemId = bundleItem.Id;
            SessionId = bundleItem.SessionId;
            SessionType = bundleItem.SessionType;
            LearnType = bundleItem.Type;
            SortOrder = bundleItem.SortOrder;
            // Every card starts at the full scaled screen width.
            CellWidth = Device.Info.ScaledScreenSize.Width;
            IsBehavior = bundleItem.IsBehavior;
        }
        
        private ICommand openTrialDetailsMenuCommand;
        public ICommand OpenTrialDetailsMenuCommand => openTrialDetailsMenuCommand ??= new CanExecuteCommand(() =>
        {
            // Pass this object to the parent to pass to the details view
            if (_parentViewModel is SessionTrialListViewModelBase sessionTrialListViewModel)
            {
                sessionTrialListViewModel.SelectedTrial = this;
                sessionTrialListViewModel.OpenBottomDrawer(Title);
            }
        });

        /// <summary>
        /// Has the trial manager restore stored responses onto this card; called after the session
        /// timer is started from the alert and after a successful graph.
        /// </summary>
        public async Task Refresh()
        {
            await _trialManager.RestoreTrialResponses(this);
        }
        
        /// <summary>
        /// Returns true when the caller should abort. If the timer exists and runs, it returns
        /// false with no prompt. A No answer returns true. A Yes whose toggle reports no start also
        /// returns true. A Yes that starts the timer refreshes this card, broadcasts, then returns
        /// false, so the caller's action still happens in the same tap.
        /// </summary>
        protected async Task<bool> UserDeclinedPromptForActiveTimer()
        {
            if (!SessionTimerExists || !SessionTimerIsActive)
            {
                var startSessionTimer = await _parentViewModel.CoreMethods.DisplayAlert(Resource.SessionTimerNotStartedTitle, Resource.SessionTimerNotStartedBody, Resource.Yes, Resource.No);

                if (startSessionTimer)
                {
                    PermissionIsBeingGranted = true;
                    // The boolean result says whether the session timer was actually started.
                    var startedTimer = await SessionTimerHelper.ToggleTimer(_parentViewModel.CoreMethods, _dialogHelper, _sessionTimerManager, _trialTimerManager, _trialManager, SessionId, true);
                    PermissionIsBeingGranted = false;

                    // if we actually started the timer 
                    if (startedTimer)
                    {
                        // This card reads the running timer before the caller's change, and the
                        // list refreshes the other cards, so no refresh overwrites that change.
                        await Refresh();
                        // Tells other listeners that the session timer was started from this
                        // card's alert.
                        MessagingCenter.Instance.Send(this, "SESSION_TIMER_STARTED_FROM_ALERT");
                    }
                    else
                    {
                        // return because starting was not confirmed
                        return true;
                    }
                }

                // return true if user did not choose start
                return !startSessionTimer;
            }

            // return false because we did not return true in the above execution
            return false;
        }

        internal void TrackTrialEyeTappedCommand(string methodName, bool isExpandedView)
        {
            // Only expanded views are tracked and collapsed taps send nothing; the event carries
            // the calling method name and the current user.
            if (isExpandedView)
            {
                // analytics tracking
                AppCenterService.TrackButtonTappedEvent(new AppCenterButtonTappedEventArgs
                {
                    EventName = "Eye Icon",
                    MethodName = methodName,
                    ScreenName = "NET View Card",
                    User = _userManager.CurrentUser
                });
            }
        }
        
        /// <summary>
        /// Graphs this card's target only while the session timer runs, and reports each outcome
        /// through a two-second toast.
        /// </summary>
        public async Task GraphTarget()
        {
            if (SessionTimerIsActive)
            {
                var graphingManager = FreshIOC.Container.Resolve<IGraphingManager>();

                var minTrialsRemaining = await graphingManager.MinTrialsRemaining(LearnType, SessionId, BundleItemId);
               
                // Only zero leads to graphing; any other value, for example 3, shows
                // MinimumTrialRequirement formatted with that count.
                if (minTrialsRemaining == 0)
                {
                    var canBeGraphed = (await graphingManager.GetBranchTrialDataFromLearnType(LearnType,SessionId,BundleItemId)).Any();

                    // Without branch trial data, the item can still be graphed if the graphing
                    // manager allows it with no data for this learn type.
                    if (!canBeGraphed)
                    {
                        canBeGraphed = await graphingManager.CanBeGraphedWithNoData(LearnType, SessionId, BundleItemId);
                    }

                    if (canBeGraphed)
                    {
                        await graphingManager.GraphSpecificTrialType(LearnType, SessionId, BundleItemId);
                        ToasterOven.Pop(Resource.GraphingSuccess, TimeSpan.FromSeconds(2));
                        await Refresh();
                    }
                    else
                    {
                        ToasterOven.Pop(Resource.GraphingFailureZero, TimeSpan.FromSeconds(2));
                    }
                }
                else
                {
                    string message = String.Format(Resource.MinimumTrialRequirement, minTrialsRemaining);
                    ToasterOven.Pop(message, TimeSpan.FromSeconds(2));
                }
            }
            else
            {
                ToasterOven.Pop(Resource.TrialGraphingDataStartTimer, TimeSpan.FromSeconds(2));
            }
        }
    }
}
