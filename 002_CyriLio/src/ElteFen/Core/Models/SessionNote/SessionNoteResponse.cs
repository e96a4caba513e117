namespace ElteFen.Core.Models.SessionNote;

/// <summary>A saved answer to a note template for one billing segment of an appointment.</summary>
public class SessionNoteResponse
{
    public int SegmentId { get; set; }

    public string TemplateId { get; set; }
}
