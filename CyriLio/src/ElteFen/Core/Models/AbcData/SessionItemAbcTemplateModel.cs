using ElteFen.Core.Database;

namespace ElteFen.Core.Models.AbcData;

/// <summary>Links a behaviour item of a session to its ABC template (mirrors Models.Abc.AbcItemTemplate).</summary>
public class SessionItemAbcTemplateModel : DatabaseEntity
{
    public int SessionId { get; set; }

    public int ItemId { get; set; }

    public int TemplateId { get; set; }
}
