/*
 * Loads three things for one session item and then raises their change notifications together: the
 * bundle item, its graph settings and its latest datum.
 */
using CyriLio.Interfaces;

namespace CyriLio.ViewModels
{
    /// <summary>
    /// A target's details: its name, description, graph settings and last graphed value.
    /// </summary>
    public class TrialDetailViewModel : ViewModelBase
    {
        private readonly IGraphingManager _graphingManager;
        private readonly ISessionManager _sessionManager;

        public TrialDetailViewModel(IGraphingManager graphingManager, ISessionManager sessionManager) : base(false, true)
        {
            _graphingManager = graphingManager;
            _sessionManager = sessionManager;
        }

        public BundleItemModel Target { get; private set; }
        public SessionBundleLoadItemDetailsGetResponseModel GraphInfo { get; private set; }
        public SessionBundleLoadItems_DatumModel Datum { get; private set; }

        public override async void Init(object initData)
        {
            // initData must be a Tuple<int, int> of (session id, bundle item id).
            var (sessionId, bundleItemId) = (Tuple<int, int>)initData;
            // Target stays null when the session has no item with that Id.
            Target = (await _sessionManager.GetTrialBundleItems(sessionId)).FirstOrDefault(i => i.Id == bundleItemId);
            GraphInfo = await _graphingManager.GetGraphInfo(sessionId, bundleItemId);
            // The argument order here is item id first, then session id, which is the reverse of
            // GetGraphInfo.
            Datum = await _graphingManager.GetGraphDatumModel(bundleItemId, sessionId);
            // These properties have no notifying setters, so the view sees the new values only
            // through these calls, after all three awaits finish.
            RaisePropertyChanged(nameof(Target));
            RaisePropertyChanged(nameof(GraphInfo));
            RaisePropertyChanged(nameof(Datum));
        }
    }
}
