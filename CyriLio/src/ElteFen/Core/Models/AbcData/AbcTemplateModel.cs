using Bramenex.Api.Client.Enums;
using ElteFen.Core.Database;
using SQLite;

namespace ElteFen.Core.Models.AbcData;

/// <summary>
/// An ABC data template (mirrors Models.Abc.AbcTemplate). Shared by sessions, so it is kept once
/// per template Id.
/// </summary>
public class AbcTemplateModel : DatabaseEntity
{
    [Unique]
    public int Id { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public AbcDataFunctionType? Function { get; set; }
}
