using System.Collections.Generic;
using Bramenex.Api.Client.Enums;

namespace Bramenex.Api.Client.Models.Abc;

/// <summary>
/// Links a behaviour item of a session to the ABC template its data is collected with.
/// </summary>
public class AbcItemTemplate
{
    public int ItemId { get; set; }
    public int TemplateId { get; set; }
}

/// <summary>
/// An ABC (antecedent, behaviour, consequence) data template. Function is null when the template
/// names no behaviour function.
/// </summary>
public class AbcTemplate
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public AbcDataFunctionType? Function { get; set; }
}

/// <summary>
/// Which of the asked behaviour items have an ABC template in this session.
/// </summary>
public class AbcDataResult
{
    public int SessionId { get; set; }
    public IEnumerable<int> ItemIds { get; set; }
}
