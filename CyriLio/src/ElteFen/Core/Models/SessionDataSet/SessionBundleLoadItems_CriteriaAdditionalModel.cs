using System;
using ElteFen.Core.Database;

namespace ElteFen.Core.Models.SessionDataSet;

/// <summary>
/// A prompt allowed under a criterion (mirrors Responses.SessionBundleLoadItems_CriteriaAdditional).
/// It has no SessionId: it belongs to the criterion row whose DbId it holds.
/// </summary>
public class SessionBundleLoadItems_CriteriaAdditionalModel : DatabaseEntity
{
    public Guid BundleSessionLoadItems_CriterionEntityId { get; set; }

    public int Id { get; set; }
    public int CriteriaId { get; set; }
    public int ItemId { get; set; }
    public int AdditionalId { get; set; }
    public string Name { get; set; }
}
