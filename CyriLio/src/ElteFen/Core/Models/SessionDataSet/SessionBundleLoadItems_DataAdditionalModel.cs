using ElteFen.Core.Database;

namespace ElteFen.Core.Models.SessionDataSet;

/// <summary>One prompt level a session item offers (mirrors Responses.SessionBundleLoadItems_DataAdditional).</summary>
public class SessionBundleLoadItems_DataAdditionalModel : DatabaseEntity
{
    public int SessionId { get; set; }

    public int Id { get; set; }
    public int ItemId { get; set; }
    public string Name { get; set; }
    public int? SetId { get; set; }
}
