using System.Collections.Generic;

namespace Bramenex.Api.Client.Responses;

/// <summary>
/// For each asked combined-graph item, the items it graphs together.
/// </summary>
public class SessionDataCombinedResponse
{
    public IEnumerable<SessionDataCombinedDataSet> Results { get; set; }
}

public class SessionDataCombinedDataSet
{
    public int CombinedItemId { get; set; }
    public IEnumerable<CombinedItem> Items { get; set; }
}

public class CombinedItem
{
    public int ItemId { get; set; }
    public string Name { get; set; }
}
