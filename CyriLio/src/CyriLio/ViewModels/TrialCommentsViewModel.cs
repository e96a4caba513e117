/*
 * Shows the locally stored comments for one session item and adds new ones. Init unpacks the
 * session id and bundle item id, and LoadComments reads the matching rows from the local store,
 * sorted newest first by CommentOn. AddCommentCommand first posts the text through the session
 * proxy. It then saves the comment the backend returned under the current user, with DoNotDelete
 * set, clears the box and reloads. The list therefore shows the backend's copy of a comment, not
 * the typed text.
 */
using System.Windows.Input;
using Bramenex.Api.Client.Proxies;
using CyriLio.Interfaces;
using ElteFen.Core.Interfaces;

namespace CyriLio.ViewModels
{
    /// <summary>
    /// A target's comments, newest first; a new comment goes to the backend and is kept locally.
    /// </summary>
    public class TrialCommentsViewModel : ViewModelBase
    {
        private readonly IDatabaseProxy _databaseProxy;
        private readonly SessionProxy _sessionProxy;
        private readonly IUserManager _userManager;
        /// <summary>
        /// Both are set only by Init, and every later load and add reads them.
        /// </summary>
        private int _sessionId;
        private int _bundleItemId;

        public TrialCommentsViewModel(IDatabaseProxy databaseProxy, SessionProxy sessionProxy, IUserManager userManager) : base(false, true)
        {
            _databaseProxy = databaseProxy;
            _sessionProxy = sessionProxy;
            _userManager = userManager;
        }

        private List<SessionBundleLoadItemDetails_CommentsModel> _comments = new List<SessionBundleLoadItemDetails_CommentsModel>();
        public List<SessionBundleLoadItemDetails_CommentsModel> Comments
        {
            get => _comments;
            private set
            {
                _comments = value;
                RaisePropertyChanged();
                // HasComments is computed from Comments, so its change is raised together with the
                // list.
                RaisePropertyChanged(nameof(HasComments));
            }
        }

        public bool HasComments => Comments.Any();

        private string _newComment;
        public string NewComment
        {
            get => _newComment;
            set
            {
                _newComment = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// initData must be a Tuple&lt;int, int&gt; of (session id, bundle item id); any other
        /// object throws InvalidCastException. Being async void, the caller cannot await the load.
        /// </summary>
        public override async void Init(object initData)
        {
            (_sessionId, _bundleItemId) = (Tuple<int, int>)initData;
            await LoadComments();
        }

        private ICommand _addCommentCommand;
        public ICommand AddCommentCommand => _addCommentCommand ??= new CanExecuteCommand(async () =>
        {
            // Empty or whitespace-only text sends nothing and leaves the box as it is.
            if (string.IsNullOrWhiteSpace(NewComment)) return;

            // If this call throws, nothing is saved locally and the typed text stays in the box.
            var sent = await _sessionProxy.AddSessionItemCommentAsync(_sessionId, _bundleItemId, NewComment);
            await _databaseProxy.SaveAsync(new SessionBundleLoadItemDetails_CommentsModel
            {
                SessionId = _sessionId, ItemId = _bundleItemId, UserId = _userManager.CurrentUser.Id, DoNotDelete = true,
                CommentId = sent.CommentId, Comment = sent.Comment, CommentBy = sent.CommentBy, CommentById = sent.CommentById, CommentOn = sent.CommentOn
            });
            // The box is cleared only after both the send and the local save have completed.
            NewComment = null;
            await LoadComments();
        });

        /// <summary>
        /// The whole list is replaced through the setter so that change notifications fire; adding
        /// to the existing list in place would not notify.
        /// </summary>
        private async Task LoadComments() =>
            Comments = (await _databaseProxy.WhereAsync<SessionBundleLoadItemDetails_CommentsModel>(c => c.SessionId == _sessionId && c.ItemId == _bundleItemId))
                .OrderByDescending(c => c.CommentOn).ToList();
    }
}
