using System.Collections.Generic;
using Bramenex.Api.Client.Models.Abc;

namespace Bramenex.Api.Client.Responses.Abc;

/// <summary>
/// The ABC templates of a session's behaviour items. Result is null when none of the asked items
/// has one; otherwise both lists are set (a template used by two items appears twice).
/// </summary>
public class SessionAbcDataResponse
{
    public AbcDataResult Result { get; set; }
    public IEnumerable<AbcItemTemplate> ItemTemplates { get; set; }
    public IEnumerable<AbcTemplate> Templates { get; set; }
}
