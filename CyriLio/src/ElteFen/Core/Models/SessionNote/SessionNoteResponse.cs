using Bramenex.Api.Client.Models;

namespace ElteFen.Core.Models.SessionNote;

/// <summary>A saved answer to a note template for one billing segment of an appointment.</summary>
public class SessionNoteResponse
{
    public int SegmentId { get; set; }

    public string TemplateId { get; set; }

    /// <summary>UTC start of the time range the note covers.</summary>
    public DateTime? StartTime { get; set; }

    /// <summary>UTC end of the time range the note covers.</summary>
    public DateTime? EndTime { get; set; }

    public string Notes { get; set; }

    public List<NoteSignature> Signatures { get; set; } = new List<NoteSignature>();
}
