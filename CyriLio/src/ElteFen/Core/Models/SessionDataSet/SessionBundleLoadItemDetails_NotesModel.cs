/*
 * Keeps one answered note field of a session item as a local row, matched to its item by SessionId
 * and ItemId like the other detail rows.
 */
using Bramenex.Api.Client.Enums;
using ElteFen.Core.Database;

namespace ElteFen.Core.Models.SessionDataSet;

/// <summary>One answered note field of a session item (mirrors Responses.SessionBundleLoadItemDetails_Notes).</summary>
public class SessionBundleLoadItemDetails_NotesModel : DatabaseEntity
{
    public int SessionId { get; set; }
    public int ItemId { get; set; }

    public string Name { get; set; }
    public string ParentName { get; set; }
    public string Description { get; set; }
    public string Answer { get; set; }
    public LearnItemNoteType Type { get; set; }
}
