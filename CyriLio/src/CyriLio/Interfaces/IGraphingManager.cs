/*
 * Declares the graphing operations on a session's items, each keyed by a session id and an item
 * id. The trial model type is chosen either by the generic parameter T or by a LearnItemType.
 */
using Bramenex.Api.Client.Enums;
using ElteFen.Core.Models;
using ElteFen.Core.Models.SessionTrialItems;

namespace CyriLio.Interfaces;

public interface IGraphingManager
{
    Task<SessionBundleLoadItemDetailsGetResponseModel> GetGraphInfo(int sessionId, int itemId);
    /// <summary>
    /// Unlike its neighbours, this method takes itemId before sessionId.
    /// </summary>
    Task<SessionBundleLoadItems_DatumModel> GetGraphDatumModel(int itemId, int sessionId);
    Task<IEnumerable<SessionBundleLoadItemDetails_DataModel>> GetTrialGraph(int sessionId, int itemId);
    Task GraphAll(int sessionId, IEnumerable<int> itemIds);
    /// <summary>
    /// T must derive from SessionTrialBaseModel and have a parameterless constructor, so an
    /// implementation can create trial records of that type.
    /// </summary>
    Task Graph<T>(int sessionId, int itemId) where T : SessionTrialBaseModel, new();
    Task<IEnumerable<SessionTrialBaseModel>> GetTrialsAndCreateIfEmpty<T>(int sessionId, int itemId) where T : SessionTrialBaseModel, new();
    Task<IEnumerable<SessionTrialBaseModel>> GetBranchTrialDataFromLearnType(LearnItemType type, int sessionId, int itemId);
    Task GraphSpecificTrialType(LearnItemType type, int sessionId, int itemId);
    Task<bool> CanBeGraphedWithNoData(LearnItemType learnType, int sessionId, int itemId);
    Task<int> MinTrialsRemaining(LearnItemType learnType, int sessionId, int itemId);
    Task<IEnumerable<CombinedGraphMappingModel>> GetCombinedGraphMappings(int sessionId, int combinedGraphId);
    Task<int> GetTrialDuration(int sessionId, int itemId);
}
