/*
 * Builds the list of behaviours offered for ABC data. It keeps only the session's bundle items
 * whose id appears among the given template maps.
 */
using CyriLio.Interfaces;
using ElteFen.Core.Models.AbcData;

namespace CyriLio.ViewModels
{
    /// <summary>
    /// The session's behaviour targets that have an ABC template, to pick one for ABC data.
    /// </summary>
    public class AbcDataBehaviorSelectionViewModel : ViewModelBase
    {
        private readonly ISessionManager _sessionManager;

        public AbcDataBehaviorSelectionViewModel(ISessionManager sessionManager) : base(false, true)
        {
            _sessionManager = sessionManager;
        }

        public List<BundleItemModel> Behaviors { get; private set; } = new List<BundleItemModel>();

        public override async void Init(object initData)
        {
            // Init data must be a (session id, template maps) tuple; any other type fails this
            // cast.
            var (sessionId, maps) = ((int, List<SessionItemAbcTemplateModel>))initData;
            var itemIds = maps.Select(m => m.ItemId).ToList();
            // Init is async void, so Behaviors is empty at first, and the raised change tells the
            // page when the filtered list arrives.
            Behaviors = (await _sessionManager.GetTrialBundleItems(sessionId)).Where(i => itemIds.Contains(i.Id)).ToList();
            RaisePropertyChanged(nameof(Behaviors));
        }
    }
}
