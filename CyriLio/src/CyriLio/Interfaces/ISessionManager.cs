using ElteFen.Core.Models.AbcData;

namespace CyriLio.Interfaces;

public interface ISessionManager
{
    /// <summary>Reads the session's data set from the backend and stores it locally, replacing the earlier copy.</summary>
    Task LoadSessionAsync(int sessionId);
    Task<IEnumerable<BundleItemModel>> GetTrialBundleItems(int sessionId);
    Task<IEnumerable<SessionItemAbcTemplateModel>> GetAbcDataTemplateMapsForSession(int sessionId);
}
