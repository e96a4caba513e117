/*
 * Shows one session. Init stores the session id, and LoadSession pulls the session from the
 * backend into the local store, then builds the index and tree rows, the unresolved comment count
 * and the clock state from local data. ShowRows flattens the rows of the active tab into
 * ExpandedGroupedIndexTreeViewItems, and tab switches and expand or collapse taps run it again.
 * The clock state is held in _sessionTimers and _timerIsRunning, which RefreshTimer refreshes
 * after each load, each toggle and each appearance of the page; while the clock runs and the page
 * is shown, a one-second loop recomputes SessionDuration. The commands push the trial list, graph,
 * comment and session note pages with the session id.
 */
using System.Net.Http;
using System.Windows.Input;
using Bramenex.Api.Client.Models;
using CyriLio.Enums;
using CyriLio.Interfaces;
using CyriLio.Models;
using ElteFen.Core.Interfaces;
using ElteFen.Core.Models;

namespace CyriLio.ViewModels
{
    /// <summary>
    /// The session page: the session clock, the session's targets as an index (session order) and
    /// as a tree (under the goal areas of the stored hierarchy), the count of unresolved comments,
    /// and the ways on to the trial list, graph all, the comments and, at the end, the
    /// appointment's session notes. Init data: the session id (int).
    /// </summary>
    public class SessionDetailViewModel : ViewModelBase
    {
        /// <summary>
        /// Glyph strings bound as the play/pause button image and as row images; IndentPerLevel is
        /// the left padding added per tree level, so a row at depth 2 is indented by 40.
        /// </summary>
        private const string PlayGlyph = "\uF04B";
        private const string PauseGlyph = "\uF04C";
        private const string GoalAreaGlyph = "\uF07B";
        private const string InlineTargetGlyph = "\uF140";
        private const string PinnedTargetGlyph = "\uF08D";
        private const double IndentPerLevel = 20;

        private readonly IDialogHelper _dialogHelper;
        private readonly ISessionManager _sessionManager;
        private readonly ISessionTimerManager _sessionTimerManager;
        private readonly ITrialTimerManager _trialTimerManager;
        private readonly ITrialManager _trialManager;
        private readonly IAppointmentManager _appointmentManager;
        private readonly IDatabaseProxy _databaseProxy;

        private int _sessionId;
        /// <summary>The appointment whose session this is; null until the backend has listed it.</summary>
        private Appointment _appointment;
        /// <summary>
        /// The built rows of each tab; ShowRows picks one list and flattens it. Rebuilding creates
        /// new row objects, so expansion set on the old rows does not carry over.
        /// </summary>
        private List<SessionIndexTreeViewItemGroup> _indexRows = new List<SessionIndexTreeViewItemGroup>();
        private List<SessionIndexTreeViewItemGroup> _treeRows = new List<SessionIndexTreeViewItemGroup>();
        /// <summary>
        /// The timers as RefreshTimer last read them. The tick loop sums these without reading the
        /// store again, so a start or stop made elsewhere shows only after the next RefreshTimer.
        /// </summary>
        private List<SessionTimerModel> _sessionTimers = new List<SessionTimerModel>();
        /// <summary>
        /// True while any timer in _sessionTimers is active; it decides whether the play button
        /// starts or stops the clock and whether End session stops it first.
        /// </summary>
        private bool _timerIsRunning;
        /// <summary>
        /// Set by the appearing and disappearing handlers; the tick loop ends on its first tick
        /// after the page hides.
        /// </summary>
        private bool _pageIsShown;
        /// <summary>True while a Device.StartTimer loop updates SessionDuration.</summary>
        private bool _clockIsTicking;

        public SessionDetailViewModel(IDialogHelper dialogHelper, ISessionManager sessionManager, ISessionTimerManager sessionTimerManager,
            ITrialTimerManager trialTimerManager, ITrialManager trialManager, IAppointmentManager appointmentManager, IDatabaseProxy databaseProxy)
            : base(false, true)
        {
            _dialogHelper = dialogHelper;
            _sessionManager = sessionManager;
            _sessionTimerManager = sessionTimerManager;
            _trialTimerManager = trialTimerManager;
            _trialManager = trialManager;
            _appointmentManager = appointmentManager;
            _databaseProxy = databaseProxy;
        }

        /// <summary>Set by the page; called when a target row is chosen, before the trial list opens.</summary>
        public Action EditEpaPlanViewEpaDetailTappedAction { get; set; }

        private string _title;
        /// <summary>The client's name, from the appointment.</summary>
        public string Title
        {
            get => _title;
            set
            {
                if (_title == value) return;
                _title = value;
                RaisePropertyChanged();
            }
        }

        private int _unresolvedMessageCount;
        public int UnresolvedMessageCount
        {
            get => _unresolvedMessageCount;
            set
            {
                if (_unresolvedMessageCount == value) return;
                _unresolvedMessageCount = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(HasMessages));
            }
        }

        public bool HasMessages => UnresolvedMessageCount > 0;

        private TimeSpan _sessionDuration;
        /// <summary>The time the session clock has run, over all its starts and stops.</summary>
        public TimeSpan SessionDuration
        {
            get => _sessionDuration;
            set
            {
                if (_sessionDuration == value) return;
                _sessionDuration = value;
                RaisePropertyChanged();
            }
        }

        private bool _timerIsEnabled;
        /// <summary>True once the session clock has been started; End session and Graph all show from then on.</summary>
        public bool TimerIsEnabled
        {
            get => _timerIsEnabled;
            set
            {
                if (_timerIsEnabled == value) return;
                _timerIsEnabled = value;
                RaisePropertyChanged();
            }
        }

        private string _pausePlayImage = PlayGlyph;
        public string PausePlayImage
        {
            get => _pausePlayImage;
            set
            {
                if (_pausePlayImage == value) return;
                _pausePlayImage = value;
                RaisePropertyChanged();
            }
        }

        private Thickness _pausePlayImagePadding = new Thickness(5, 0, 0, 0);
        /// <summary>The play glyph sits left of its centre, so it is moved right; the pause glyph is not.</summary>
        public Thickness PausePlayImagePadding
        {
            get => _pausePlayImagePadding;
            set
            {
                if (_pausePlayImagePadding == value) return;
                _pausePlayImagePadding = value;
                RaisePropertyChanged();
            }
        }

        private bool _indexViewTabIsActive = true;
        public bool IndexViewTabIsActive
        {
            get => _indexViewTabIsActive;
            set
            {
                if (_indexViewTabIsActive == value) return;
                _indexViewTabIsActive = value;
                RaisePropertyChanged();
            }
        }

        private ObservableCollection<SessionIndexTreeViewItemGroup> _expandedGroupedIndexTreeViewItems = new ObservableCollection<SessionIndexTreeViewItemGroup>();
        /// <summary>The rows of the active tab, each expanded row followed by the rows under it.</summary>
        public ObservableCollection<SessionIndexTreeViewItemGroup> ExpandedGroupedIndexTreeViewItems
        {
            get => _expandedGroupedIndexTreeViewItems;
            set
            {
                if (Equals(_expandedGroupedIndexTreeViewItems, value)) return;
                _expandedGroupedIndexTreeViewItems = value;
                RaisePropertyChanged();
            }
        }

        private SessionIndexTreeViewItemGroup _selectedSessionItem;
        public SessionIndexTreeViewItemGroup SelectedSessionItem
        {
            get => _selectedSessionItem;
            set
            {
                if (Equals(_selectedSessionItem, value)) return;
                _selectedSessionItem = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Because Init is async void, the page can show before LoadSession finishes; the init data
        /// must be a boxed int, or the cast throws.
        /// </summary>
        public override async void Init(object initData)
        {
            _sessionId = (int)initData;
            await LoadSession();
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // Set before RefreshTimer so that a running clock starts its tick loop again when the
            // user comes back to this page.
            _pageIsShown = true;

            // The clock may have been started, and comments added, on the pages this one opened.
            await RefreshTimer();
            await RefreshMessageCount();
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            // Clearing the flag ends the tick loop at its next tick; the next appearance starts it
            // again through RefreshTimer.
            _pageIsShown = false;
        }

        private ICommand _refreshSessionDetailCommand;
        /// <summary>
        /// Pull to refresh runs the full load again, backend first.
        /// </summary>
        public ICommand RefreshSessionDetailCommand => _refreshSessionDetailCommand ??= new CanExecuteCommand(LoadSession);

        private ICommand _tabTappedCommand;
        /// <summary>
        /// Choosing a tab only changes which built row list is flattened; no data is read.
        /// </summary>
        public ICommand TabTappedCommand => _tabTappedCommand ??= new Command<IndexTreeTabType>(tab =>
        {
            IndexViewTabIsActive = tab == IndexTreeTabType.Index;
            ShowRows();
        });

        private ICommand _expandCollapseGroupCommand;
        public ICommand ExpandCollapseGroupCommand => _expandCollapseGroupCommand ??= new Command<SessionIndexTreeViewItemGroup>(group =>
        {
            // Rows that show no expand icon are ignored. For the rest the flag flips and the shown
            // list is rebuilt from the row trees, so the children of a collapsed row disappear
            // with it.
            if (group == null || !group.ShowExpandableIcon) return;

            group.IsExpanded = !group.IsExpanded;
            ShowRows();
        });

        /// <summary>A goal area expands or collapses; a target opens the trial list scrolled to it.</summary>
        private ICommand _selectedSessionItemChangedCommand;
        public ICommand SelectedSessionItemChangedCommand => _selectedSessionItemChangedCommand ??= new CanExecuteCommand(async () =>
        {
            var row = SelectedSessionItem;
            if (row == null) return;

            // Cleared so that the same row can be chosen again.
            SelectedSessionItem = null;

            // CreateTreeRows sets no BundleItemDbId on goal area rows, and a row whose id equals
            // Guid.Empty takes the goal area path here.
            if (row.BundleItemDbId == Guid.Empty)
            {
                ExpandCollapseGroupCommand.Execute(row);
                return;
            }

            // The page's action runs before the push; the init data is the session id and the
            // target's local DbId.
            EditEpaPlanViewEpaDetailTappedAction?.Invoke();
            await CoreMethods.PushPageModel<SessionTrialListViewModel>(Tuple.Create(_sessionId, row.BundleItemDbId));
        });

        private ICommand _gotoTrialsPageCommand;
        /// <summary>
        /// Opens the same page as a row tap, but passes Guid.Empty where a row passes its target's
        /// DbId.
        /// </summary>
        public ICommand GotoTrialsPageCommand => _gotoTrialsPageCommand ??= new CanExecuteCommand(async () =>
            await CoreMethods.PushPageModel<SessionTrialListViewModel>(Tuple.Create(_sessionId, Guid.Empty)));

        private ICommand _openGraphAllPageCommand;
        public ICommand OpenGraphAllPageCommand => _openGraphAllPageCommand ??= new CanExecuteCommand(async () =>
            await CoreMethods.PushPageModel<GraphAllViewModel>(_sessionId));

        /// <summary>Comments are kept per target: the user picks one of the targets open to comments.</summary>
        private ICommand _openSessionCommentsCommand;
        public ICommand OpenSessionCommentsCommand => _openSessionCommentsCommand ??= new CanExecuteCommand(async () =>
        {
            // Only targets that allow comments are offered. Unresolved comments come from the
            // local store and are counted per target by matching ItemId to the target's Id, so a
            // target with two open comments is listed as "Name (2)".
            var targets = (await _sessionManager.GetTrialBundleItems(_sessionId)).Where(i => i.AllowComments).ToList();
            var unresolved = await GetUnresolvedComments();

            var choices = targets.Select(t =>
            {
                var count = unresolved.Count(c => c.ItemId == t.Id);
                return count > 0 ? $"{t.Name} ({count})" : t.Name;
            }).ToArray();

            var choice = await CoreMethods.DisplayActionSheet(Resource.Comment, Resource.Cancel, null, choices);
            // The chosen label is mapped back by its position. A result that is not among the
            // labels, such as Cancel or a dismissed sheet, gives -1 and nothing opens. If two
            // labels are equal, the first target is taken.
            var index = Array.IndexOf(choices, choice);
            if (index < 0) return;

            await CoreMethods.PushPageModel<TrialCommentsViewModel>(Tuple.Create(_sessionId, targets[index].Id));
        });

        private ICommand _sessionPlayButtonCommand;
        public ICommand SessionPlayButtonCommand => _sessionPlayButtonCommand ??= new CanExecuteCommand(async () =>
        {
            // Asks for the opposite of the state last read, then rereads the timers so the button
            // and clock show whatever state the helper left.
            await SessionTimerHelper.ToggleTimer(CoreMethods, _dialogHelper, _sessionTimerManager, _trialTimerManager, _trialManager, _sessionId, !_timerIsRunning);
            await RefreshTimer();
        });

        /// <summary>Stops the clock if it runs, then opens the session notes of the session's appointment.</summary>
        private ICommand _endSessionCommand;
        public ICommand EndSessionCommand => _endSessionCommand ??= new CanExecuteCommand(async () =>
        {
            if (_timerIsRunning)
            {
                // If the helper reports false, the user stays on this page; the timers are reread
                // either way.
                var stopped = await SessionTimerHelper.ToggleTimer(CoreMethods, _dialogHelper, _sessionTimerManager, _trialTimerManager, _trialManager, _sessionId, false);
                await RefreshTimer();
                if (!stopped) return;
            }

            // _appointment is still null when the load ran offline or found no match, so the
            // backend is read once more here.
            if (_appointment == null)
            {
                try
                {
                    await LoadAppointment();
                }
                catch (HttpRequestException ex)
                {
                    await CoreMethods.DisplayAlert(Resource.Error, ex.Message, "OK");
                    return;
                }
            }

            if (_appointment == null)
            {
                await CoreMethods.DisplayAlert(Resource.Error, $"No appointment holds session {_sessionId}.", "OK");
                return;
            }

            // The notes page gets an EventModel with only the appointment's EventId set.
            await CoreMethods.PushPageModel<SessionNotesListViewModel>(new EventModel { Id = _appointment.EventId });
        });

        /// <summary>
        /// Reads the session from the backend into the local database, then shows it from there.
        /// Without a connection the copy of an earlier load is shown, with the offline banner.
        /// </summary>
        private async Task LoadSession()
        {
            _dialogHelper.ShowDialog("Loading");
            try
            {
                // LoadSessionAsync writes to the local store. If it throws, LoadAppointment is
                // skipped and _appointment keeps its last value; the rows, count and clock below
                // are read from local data in either case.
                await _sessionManager.LoadSessionAsync(_sessionId);
                await LoadAppointment();
                ReportSync(true);
            }
            catch (HttpRequestException)
            {
                ReportSync(false);
            }

            await BuildRows();
            await RefreshMessageCount();
            await RefreshTimer();
            _dialogHelper.HideDialog();
        }

        private async Task LoadAppointment()
        {
            // Takes the first appointment whose SessionId matches; Title is set only when one is
            // found, so a miss leaves the previous title.
            _appointment = (await _appointmentManager.GetAppointmentsAsync()).FirstOrDefault(a => a.SessionId == _sessionId);
            if (_appointment != null)
                Title = $"{_appointment.ClientFirstName} {_appointment.ClientLastName}";
        }

        /// <summary>
        /// The index lists the session's trial targets in session order; the tree puts
        /// them under the goal areas whose name is their ParentName, and the rest at its top.
        /// </summary>
        private async Task BuildRows()
        {
            // Targets come from the session manager in session order; goal areas are this
            // session's hierarchy rows from the local database, sorted by SortOrder, which sets
            // the order of sibling areas in the tree.
            var targets = (await _sessionManager.GetTrialBundleItems(_sessionId)).ToList();
            var goalAreas = (await _databaseProxy.WhereAsync<SessionHierarchyModel>(h => h.SessionId == _sessionId))
                .OrderBy(h => h.SortOrder)
                .ToList();

            // Index rows are all at depth 0; the tree is built from the top, with a null parent at
            // depth 0.
            _indexRows = targets.Select(t => CreateTargetRow(t, 0)).ToList();
            _treeRows = CreateTreeRows(goalAreas, targets, null, 0);
            ShowRows();
        }

        private List<SessionIndexTreeViewItemGroup> CreateTreeRows(List<SessionHierarchyModel> goalAreas, List<BundleItemModel> targets,
            SessionHierarchyModel parent, int depth)
        {
            // At each level the areas come first and then the targets, each in list order. The
            // recursion follows Ancestor-to-ItemId links and adds 1 to depth per level.
            var rows = new List<SessionIndexTreeViewItemGroup>();

            // At the top: the areas without an ancestor among the session's areas.
            foreach (var goalArea in goalAreas.Where(a => parent == null
                         ? a.Ancestor == null || goalAreas.All(p => p.ItemId != a.Ancestor)
                         : a.Ancestor == parent.ItemId))
            {
                // An area row gets no target id; its Children hold its sub-areas and its targets,
                // both built by the recursive call.
                var row = new SessionIndexTreeViewItemGroup
                {
                    ImageSource = GoalAreaGlyph,
                    Name = goalArea.Name,
                    CellPadding = new Thickness(IndentPerLevel * depth, 0, 0, 0)
                };
                row.Children.AddRange(CreateTreeRows(goalAreas, targets, goalArea, depth + 1));
                rows.Add(row);
            }

            // Targets are attached by name. At the top, they are the targets whose ParentName
            // matches no area's Name; below an area, they are the ones whose ParentName equals
            // that area's Name. A target under an area at depth 1 becomes a row at depth 2 with
            // padding 40, and a target whose ParentName is shared by two areas appears under both.
            rows.AddRange(targets
                .Where(t => parent == null ? goalAreas.All(a => a.Name != t.ParentName) : t.ParentName == parent.Name)
                .Select(t => CreateTargetRow(t, depth)));
            return rows;
        }

        /// <summary>
        /// Pinned targets get the pinned glyph and every other session type gets the inline one;
        /// BundleItemDbId carries the local DbId that a tap passes to the trial list.
        /// </summary>
        private static SessionIndexTreeViewItemGroup CreateTargetRow(BundleItemModel target, int depth) =>
            new SessionIndexTreeViewItemGroup
            {
                ImageSource = target.SessionType == SessionTrialType.Pinned ? PinnedTargetGlyph : InlineTargetGlyph,
                Name = target.Name,
                CellPadding = new Thickness(IndentPerLevel * depth, 0, 0, 0),
                BundleItemDbId = target.DbId
            };

        private void ShowRows()
        {
            // A new collection replaces the bound one instead of being edited in place, so the
            // view gets one property change per rebuild.
            var rows = new ObservableCollection<SessionIndexTreeViewItemGroup>();
            AddShownRows(IndexViewTabIsActive ? _indexRows : _treeRows, rows);
            ExpandedGroupedIndexTreeViewItems = rows;
        }

        /// <summary>
        /// Depth-first: each row is followed by its shown descendants. With area A expanded over
        /// targets t1 and t2 and area B collapsed, the result is A, t1, t2, B.
        /// </summary>
        private static void AddShownRows(IEnumerable<SessionIndexTreeViewItemGroup> rows, ICollection<SessionIndexTreeViewItemGroup> shownRows)
        {
            foreach (var row in rows)
            {
                shownRows.Add(row);
                if (row.IsExpanded)
                    AddShownRows(row.Children, shownRows);
            }
        }

        /// <summary>
        /// Counts the local comments of this session that have no ResolvedAt; the same query gives
        /// the per-target counts in the comments picker.
        /// </summary>
        private async Task RefreshMessageCount() => UnresolvedMessageCount = (await GetUnresolvedComments()).Count;

        private async Task<List<SessionBundleLoadItemDetails_CommentsModel>> GetUnresolvedComments() =>
            (await _databaseProxy.WhereAsync<SessionBundleLoadItemDetails_CommentsModel>(c => c.SessionId == _sessionId && c.ResolvedAt == null))
            .ToList();

        private async Task RefreshTimer()
        {
            // TimerIsEnabled turns true once any timer record exists, that is, once the clock has
            // been started; the clock counts as running while any record is active.
            _sessionTimers = await _sessionTimerManager.GetSessionTimers(_sessionId);
            _timerIsRunning = _sessionTimers.Any(t => t.IsActive);

            TimerIsEnabled = _sessionTimers.Any();
            PausePlayImage = _timerIsRunning ? PauseGlyph : PlayGlyph;
            PausePlayImagePadding = _timerIsRunning ? new Thickness(0) : new Thickness(5, 0, 0, 0);
            UpdateSessionDuration();

            // While the clock runs and the page is shown, the duration is updated every second.
            if (_timerIsRunning && _pageIsShown && !_clockIsTicking)
            {
                // The flag keeps a second loop from starting while one runs. Each tick recomputes
                // the flag and returns it, so the loop stops on the first tick after the clock
                // stops or the page hides; if the page comes back before that tick, the old loop
                // carries on and no new one is made.
                _clockIsTicking = true;
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    _clockIsTicking = _timerIsRunning && _pageIsShown;
                    if (_clockIsTicking)
                        UpdateSessionDuration();
                    return _clockIsTicking;
                });
            }
        }

        private void UpdateSessionDuration()
        {
            var now = DateTime.UtcNow;
            // Sums each timer's span, with an open timer counting up to now, and floors the total
            // to whole seconds. A closed timer of 300 s and an open one of 150.7 s give 450.7,
            // shown as 00:07:30.
            SessionDuration = TimeSpan.FromSeconds(Math.Floor(_sessionTimers.Sum(t => ((t.End ?? now) - t.Start).TotalSeconds)));
        }
    }
}
