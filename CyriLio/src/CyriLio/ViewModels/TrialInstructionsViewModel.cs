/*
 * Reads the locally stored notes for one session item once, on Init, and exposes them in store
 * order as Instructions.
 */
using ElteFen.Core.Interfaces;

namespace CyriLio.ViewModels
{
    /// <summary>
    /// A target's instructions: the notes the session holds for it.
    /// </summary>
    public class TrialInstructionsViewModel : ViewModelBase
    {
        private readonly IDatabaseProxy _databaseProxy;

        public TrialInstructionsViewModel(IDatabaseProxy databaseProxy) : base(false, true)
        {
            _databaseProxy = databaseProxy;
        }

        /// <summary>
        /// Starts as an empty list, so bindings see no items rather than null before Init finishes.
        /// </summary>
        public List<SessionBundleLoadItemDetails_NotesModel> Instructions { get; private set; } = new List<SessionBundleLoadItemDetails_NotesModel>();

        public override async void Init(object initData)
        {
            var (sessionId, bundleItemId) = (Tuple<int, int>)initData;
            Instructions = (await _databaseProxy.WhereAsync<SessionBundleLoadItemDetails_NotesModel>(n => n.SessionId == sessionId && n.ItemId == bundleItemId)).ToList();
            // The setter does not notify, so this call is what makes the loaded list appear.
            RaisePropertyChanged(nameof(Instructions));
        }
    }
}
