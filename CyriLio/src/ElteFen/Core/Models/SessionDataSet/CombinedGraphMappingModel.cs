using ElteFen.Core.Database;

namespace ElteFen.Core.Models.SessionDataSet;

/// <summary>One item graphed in a combined graph (from Responses.CombinedItem).</summary>
public class CombinedGraphMappingModel : DatabaseEntity
{
    public int SessionId { get; set; }
    public int CombinedGraphId { get; set; }

    public int ItemId { get; set; }
    public string Name { get; set; }
}
